using UnityEngine;

namespace SurvivorFramework.UI
{
    public static class NinjaKeyHints
    {
        // A short label for a key as players read it: "F", "3", "M2", "LShift".
        public static string KeyLabel(KeyCode key)
        {
            if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9) return (key - KeyCode.Alpha0).ToString();
            if (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse0 + 6) return "M" + (key - KeyCode.Mouse0 + 1);
            return key.ToString().Replace("Left", "L").Replace("Right", "R").Replace("Control", "Ctrl");
        }
    }

    // Lines the framework adds to the HUD of the body they belong to.
    internal static class HudLines
    {
        // A new child of the main container of the HUD that follows the body, or null while no
        // HUD does.
        public static GameObject Add(GameObject body, string name)
        {
            foreach (var hud in RoR2.UI.HUD.readOnlyInstanceList)
            {
                if (hud.targetBodyObject != body) continue;
                var line = new GameObject(name);
                line.transform.SetParent(hud.mainContainer.transform, false);
                return line;
            }
            return null;
        }
    }
}
