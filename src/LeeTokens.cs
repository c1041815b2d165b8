/*
 * Registers the display text for this survivor with the language module: name, subtitle,
 * description, lore, outro lines, skin name, the passive, the four base skills, the alternate
 * dodge utility, and one name and description pair for each gate technique. Two local helpers wrap
 * text in the game's style tags. K prints the bound main key of a config entry, and dmg turns a
 * damage coefficient into a percentage. Strings are built once when Init runs, so key labels show
 * whatever bindings the config held at that moment.
 */
using BepInEx.Configuration;
using RockLeeMod.Modules;
using SurvivorFramework.UI;
using UnityEngine;

namespace RockLeeMod.Survivors.Lee
{
    public static class LeeTokens
    {
        public static void Init()
        {
            // Highlighted key labels, e.g. "<style=cIsUtility>F</style>".
            string K(ConfigEntry<KeyboardShortcut> e) => $"<style=cIsUtility>{NinjaKeyHints.KeyLabel(e.Value.MainKey)}</style>";
            // Multiplies by 100 and formats with no decimals, so a coefficient of 3.6 becomes
            // "360% damage" and 2 becomes "200% damage".
            string dmg(float coef) => $"<style=cIsDamage>{(coef * 100f):0}% damage</style>";

            // Every token below except LEE_DEFAULT_SKIN is keyed as this prefix plus a suffix such
            // as NAME or PRIMARY_DESCRIPTION, so lookups have to use the same prefixed keys.
            string prefix = LeeSurvivor.LEE_PREFIX;
            Language.Add(prefix + "NAME", "Rock Lee");
            Language.Add(prefix + "SUBTITLE", "Handsome Devil of the Leaf");
            // Tips are separated by \r\n\r\n. The whole tip list sits inside one color tag that
            // opens after the first paragraph and closes at the end of the last string. The K
            // calls insert the current keys for the gate, technique and chakra charge bindings.
            Language.Add(prefix + "DESCRIPTION",
$"Rock Lee can't use ninjutsu or genjutsu, so he trained his taijutsu until his body alone was a weapon. Open the Eight Inner Gates to trade health for overwhelming power.<color=#CCD3E0>\r\n\r\n" +
$"< ! > Strong Fist steps you into enemies; sprint into it for a dashing kick. Hit a launched enemy to chase it into the air.\r\n\r\n" +
$"< ! > Shadow of the Dancing Leaf needs a target under your crosshair: kick it skyward, then press Strong Fist to follow it up.\r\n\r\n" +
$"< ! > Leaf Hurricane stuns everything around you twice: use it to get breathing room.\r\n\r\n" +
$"< ! > Dynamic Entry homes in on enemies near your aim and keeps your momentum when it misses.\r\n\r\n" +
$"< ! > Hold {K(LeeConfig.GateKey)} to open the next gate, double-tap it to close them. Each gate costs chakra, drains health and unlocks a stronger technique on {K(LeeConfig.TechniqueKey)}.\r\n\r\n" +
$"< ! > Hold {K(LeeConfig.ChakraChargeKey)} to charge chakra. Wall-run, charge-jump and sprint in any direction like any ninja.</color>");
            // The flavor line goes with a completed run, and the failure line goes with a lost
            // one.
            Language.Add(prefix + "OUTRO_FLAVOR", "..and so he left, still training, his springtime of youth burning brighter than ever.");
            Language.Add(prefix + "OUTRO_FAILURE", "..and so he vanished, his springtime of youth cut short.");
            // The lore uses plain \n\n breaks rather than the \r\n\r\n used in the description.
            Language.Add(prefix + "LORE",
$"\"A dropout who can't use ninjutsu or genjutsu can still become a splendid ninja. I will prove it.\"\n\n" +
$"Rock Lee of the Hidden Leaf was told, as a child, that a ninja without ninjutsu was no ninja at all. He answered with a thousand kicks a day, then a thousand more. Under Might Guy he learned the forbidden art of the Eight Inner Gates: limiters on the flow of chakra, opened one by one by sheer will. Each gate makes him faster and stronger. Each one tears at his body.\n\n" +
$"Guy taught him one more rule: a ninja may only open the gates to protect what is precious to him. Lee has never broken it. On this planet, with nothing left but enemies and the people who sent him, he has decided that everything here counts.");
            Language.Add(prefix + "DEFAULT_SKIN_NAME", "Default");
            // Registered under a fixed key with no prefix, alongside the prefixed
            // DEFAULT_SKIN_NAME, so both keys resolve to the same text.
            Language.Add("LEE_DEFAULT_SKIN", "Default");

            Language.Add(prefix + "PASSIVE_NAME", "Eight Inner Gates");
            Language.Add(prefix + "PASSIVE_DESCRIPTION",
                $"Hold {K(LeeConfig.GateKey)} to open the next gate (chakra cost), double-tap to close them. Open gates grant <style=cIsDamage>damage</style>, <style=cIsUtility>move</style> and <style=cIsDamage>attack speed</style> but <style=cIsHealth>drain health</style>; the 8th, the Gate of Death, can kill you. Each gate unlocks a technique on {K(LeeConfig.TechniqueKey)}. Mastering gates lets you open deeper ones.");
            Language.Add(prefix + "PRIMARY_NAME", "Strong Fist");
            // The percentages come from literal coefficients passed to dmg, where 2 and 3.6 give
            // 200% and 360%. They are text only and do not read the skill's own values.
            Language.Add(prefix + "PRIMARY_DESCRIPTION",
$"A four-hit taijutsu combo for {dmg(2f)} - {dmg(3.6f)}, three hits in the air. Sprint into it for a dashing kick. Near a <style=cIsUtility>launched</style> enemy it becomes an air chase that <style=cIsUtility>stuns</style> and slams it down.");
            Language.Add(prefix + "SECONDARY_NAME", "Leaf Hurricane");
            Language.Add(prefix + "SECONDARY_DESCRIPTION",
$"<style=cIsDamage>Stunning</style>. A high spin kick then a low sweep around you for {dmg(3f)} and {dmg(3.5f)}. The sweep launches enemies.");
            Language.Add(prefix + "UTILITY_NAME", "Shadow of the Dancing Leaf");
            Language.Add(prefix + "UTILITY_DESCRIPTION",
                $"<style=cIsDamage>Stunning</style>. Appear in front of the enemy under your crosshair and kick everything there skyward for {dmg(3f)}. Needs a target.");
            // This is the alternate utility. Its 20 chakra cost is written here as plain text
            // rather than read from a value.
            Language.Add(prefix + "UTILITY_DODGE_NAME", "Flip Dodge");
            Language.Add(prefix + "UTILITY_DODGE_DESCRIPTION",
                "Costs <style=cIsUtility>20 chakra</style>. Flip the way you're moving (back with no input), <style=cIsUtility>invulnerable</style> mid-flip. On walls, dash along them.");
            Language.Add(prefix + "SPECIAL_NAME", "Dynamic Entry");
            Language.Add(prefix + "SPECIAL_DESCRIPTION",
                $"Leap into a homing flying kick for {dmg(6f)}, knocking enemies back. Keeps your momentum if it misses.");

            // A placeholder pair whose text tells the player to open a gate. Each pair after it
            // prints its gate range in its description, from 1-2 up to 8.
            Language.Add(prefix + "TECH_NONE_NAME", "Gate Technique");
            Language.Add(prefix + "TECH_NONE_DESCRIPTION", "Open a gate to use its technique.");
            Language.Add(prefix + "TECH_FRONTLOTUS_NAME", "Front Lotus");
            Language.Add(prefix + "TECH_FRONTLOTUS_DESCRIPTION",
                $"Gates 1-2. Kick an enemy skyward, follow it up and piledrive it into the ground for {dmg(12f)}. Needs a target.");
            Language.Add(prefix + "TECH_REVERSELOTUS_NAME", "Reverse Lotus");
            Language.Add(prefix + "TECH_REVERSELOTUS_DESCRIPTION",
                $"Gates 3-5. Launch an enemy, strike it from every side in mid-air, then slam it down for {dmg(16f)}. Needs a target.");
            Language.Add(prefix + "TECH_PEACOCK_NAME", "Morning Peacock");
            Language.Add(prefix + "TECH_PEACOCK_DESCRIPTION",
                "Gate 6. A barrage of punches so fast they catch fire: two <style=cIsDamage>igniting</style> fireballs per punch, then a heavy final blow. Projectiles from the front burn up.");
            Language.Add(prefix + "TECH_TIGER_NAME", "Daytime Tiger");
            Language.Add(prefix + "TECH_TIGER_DESCRIPTION",
                $"Gate 7. One punch fires a huge air cannon through everything ahead for {dmg(20f)}.");
            // The key suffix is NIGHTMOTH while the displayed name differs, so lookups go by the
            // suffix and not by the name.
            Language.Add(prefix + "TECH_NIGHTMOTH_NAME", "Night Guy");
            Language.Add(prefix + "TECH_NIGHTMOTH_DESCRIPTION",
                $"Gate 8. Become a blood-red dragon and kick through everything in a line for {dmg(150f)} plus <style=cIsDamage>40% of its max health</style>. <style=cIsUtility>Invulnerable</style>. Closes the gates.");
        }
    }
}
