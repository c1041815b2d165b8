// Stand-in for the game's HUD: RoR2.UI.HUD, SkillIcon and the On.RoR2.UI.HUD hooks.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2.UI
{
    /// <summary>
    /// The HUD builds its container and four skill icons in code when it wakes, with any Awake
    /// hooks wrapped around that build, and each frame it points every icon at the matching skill
    /// of the target master's body.
    /// </summary>
    public class HUD : MonoBehaviour
    {
        private static readonly List<HUD> instancesList = new List<HUD>();
        public static IReadOnlyList<HUD> readOnlyInstanceList => instancesList;

        public GameObject mainContainer;
        public CharacterMaster targetMaster;
        public SkillIcon[] skillIcons = new SkillIcon[0];

        public GameObject targetBodyObject => targetMaster ? targetMaster.GetBodyObject() : null;

        private void Awake() => global::On.RoR2.UI.HUD.Run(this, self => self.OrigAwake());

        // The game's own Awake: the container and one icon per skill slot, each with its image and two texts.
        private void OrigAwake()
        {
            // The game's HUD gets these children from its prefab rather than creating them in
            // Awake.
            instancesList.Add(this);
            mainContainer = Child(transform, "MainContainer");
            var icons = new List<SkillIcon>();
            for (var slot = SkillSlot.Primary; slot <= SkillSlot.Special; slot++)
            {
                var icon = Child(mainContainer.transform, "Skill" + ((int)slot + 1)).AddComponent<SkillIcon>();
                icon.targetSkillSlot = slot;
                icon.iconImage = icon.gameObject.AddComponent<Image>();
                icon.cooldownText = Child(icon.transform, "CooldownText").AddComponent<Text>();
                icon.stockText = Child(icon.transform, "StockText").AddComponent<Text>();
                icons.Add(icon);
            }
            skillIcons = icons.ToArray();
        }

        private static GameObject Child(Transform parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        private void OnDestroy() => instancesList.Remove(this);

        private void Update()
        {
            var bodyObject = targetBodyObject;
            var locator = bodyObject ? bodyObject.GetComponent<SkillLocator>() : null;
            foreach (var icon in skillIcons) icon.targetSkill = locator ? locator.GetSkill(icon.targetSkillSlot) : null;
        }
    }

    public class SkillIcon : MonoBehaviour
    {
        public GenericSkill targetSkill;
        public SkillSlot targetSkillSlot;
        public Image iconImage;
        public Text cooldownText, stockText;

        // The stock shows only for skills that hold more than one; the cooldown only while it is empty.
        private void Update()
        {
            if (!targetSkill) return;
            iconImage.sprite = targetSkill.icon;
            stockText.text = targetSkill.maxStock > 1 ? targetSkill.stock.ToString() : "";
            bool cooling = targetSkill.stock < 1 && targetSkill.cooldownRemaining > 0f && !targetSkill.skillDef.hideCooldown;
            cooldownText.text = cooling ? ((int)System.Math.Ceiling(targetSkill.cooldownRemaining)).ToString() : "";
        }
    }
}

namespace On.RoR2.UI
{
    public static class HUD
    {
        public delegate void orig_Awake(global::RoR2.UI.HUD self);
        public delegate void hook_Awake(orig_Awake orig, global::RoR2.UI.HUD self);

        public static event hook_Awake Awake;

        // Each hook wraps the ones added before it, so the last added runs first.
        internal static void Run(global::RoR2.UI.HUD self, orig_Awake original)
        {
            var call = original;
            foreach (hook_Awake hook in Awake?.GetInvocationList() ?? new System.Delegate[0])
            {
                var inner = call;
                call = s => hook(inner, s);
            }
            call(self);
        }
    }
}
