/*
 * Declares the config entries for this survivor's key bindings, its gate testing switch and its
 * body settings, and Init binds each of them through the module's BindAndOptions helper. Init must
 * run before LeeTokens.Init. That method reads the Value of GateKey, TechniqueKey and
 * ChakraChargeKey to print key labels, and those entries would still be null if Init had not run.
 */
using BepInEx.Configuration;
using RockLeeMod.Modules;
using UnityEngine;

namespace RockLeeMod.Survivors.Lee
{
    public static class LeeConfig
    {
        public static ConfigEntry<KeyboardShortcut> ChakraChargeKey;
        public static ConfigEntry<bool> NoFallDamage;
        public static ConfigEntry<float> MoveSpeed;
        public static ConfigEntry<KeyboardShortcut> GateKey;
        public static ConfigEntry<KeyboardShortcut> TechniqueKey;
        public static ConfigEntry<bool> UnlockAllGates;

        public static void Init()
        {
            GateKey = Config.BindAndOptions("Controls", "Gate Key", new KeyboardShortcut(KeyCode.F),
                "Hold (0.5 s): open the next gate. Double-tap: close all gates");
            TechniqueKey = Config.BindAndOptions("Controls", "Gate Technique Key", new KeyboardShortcut(KeyCode.V),
                "The technique of your highest open gate");
            UnlockAllGates = Config.BindAndOptions("Gates", "Unlock All Gates", false,
                "Testing: every gate can be opened without the mastery it normally needs (Gate 8 still needs Gate 7 held)");
            ChakraChargeKey = Config.BindAndOptions("Controls", "Chakra Charge Key", new KeyboardShortcut(KeyCode.C),
                "Hold to charge chakra");
            // The default is 8.5, and 4 and 16 are passed as the option's bounds. Like
            // NoFallDamage, this entry is bound with networked: true.
            MoveSpeed = Config.BindAndOptions("Body", "Move Speed", 8.5f,
                4f, 16f, "Base move speed (m/s). Naruto is 7 [host]", networked: true);
            NoFallDamage = Config.BindAndOptions("Body", "No Fall Damage", true,
                "Ninjas take no fall damage [host]", networked: true);
        }
    }
}
