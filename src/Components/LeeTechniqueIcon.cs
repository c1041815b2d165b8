using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace RockLeeMod.Survivors.Lee.Components
{
    // Adds the gate technique's skill icon to every HUD. The technique's GenericSkill is in no
    // SkillLocator slot, so the HUD would not show it otherwise. The HUD gets its body only after
    // Awake, and the skill exists only once LeeGateTechnique has started, so the binding is checked
    // every frame; the icon is hidden while the HUD's body has no technique.
    internal class LeeTechniqueIcon : MonoBehaviour
    {
        private static bool installed;
        private HUD hud;
        private SkillIcon icon;
        private GameObject bodyObject;
        private LeeGateTechnique technique;

        internal static void InstallHooks()
        {
            if (installed)
            {
                return;
            }
            installed = true;
            On.RoR2.UI.HUD.Awake += (orig, self) =>
            {
                orig(self);
                Create(self);
            };
        }

        private static void Create(HUD hud)
        {
            GameObject root = new GameObject("LeeTechniqueIcon");
            root.transform.SetParent(hud.mainContainer.transform, false);
            LeeTechniqueIcon binder = root.AddComponent<LeeTechniqueIcon>();
            binder.hud = hud;
            // The icon sits on a child so that hiding it leaves this binder running.
            GameObject iconObject = Part(root, "TechniqueSkillIcon");
            binder.icon = iconObject.AddComponent<SkillIcon>();
            binder.icon.iconImage = iconObject.AddComponent<Image>();
            binder.icon.cooldownText = Part(iconObject, "CooldownText").AddComponent<Text>();
            binder.icon.stockText = Part(iconObject, "StockText").AddComponent<Text>();
            iconObject.SetActive(false);
        }

        // Each text needs its own object, as Unity allows one graphic per object.
        private static GameObject Part(GameObject parent, string name)
        {
            GameObject g = new GameObject(name);
            g.transform.SetParent(parent.transform, false);
            return g;
        }

        private void Update()
        {
            GameObject target = hud.targetBodyObject;
            if (target != bodyObject)
            {
                bodyObject = target;
                technique = target ? target.GetComponent<LeeGateTechnique>() : null;
            }
            GenericSkill skill = technique ? technique.Skill : null;
            icon.targetSkill = skill;
            icon.gameObject.SetActive(skill);
        }
    }
}
