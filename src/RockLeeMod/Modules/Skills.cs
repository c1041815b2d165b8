/*
 * Builds a body's skill slots and fills them. Each GenericSkill gets its own empty SkillFamily,
 * which AddGenericSkill creates and registers in the content pack. Slot skills are also set on the
 * SkillLocator, while named ones are found by skillName. CreateSkillDef copies a SkillDefInfo onto
 * a new registered def, and the Add*Skills methods append defs to a family's variants, so a slot
 * must be created before its skills are added. ClearGenericSkills removes only the components and
 * leaves the SkillLocator's slots pointing at them until they are reassigned.
 */
using System.Linq;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace RockLeeMod.Modules
{
    public static class Skills
    {
        public static void ClearGenericSkills(GameObject bodyPrefab)
        {
            foreach (GenericSkill skill in bodyPrefab.GetComponents<GenericSkill>())
                Object.Destroy(skill);
        }

        public static void CreateGenericSkillWithSkillFamily(GameObject prefab, SkillSlot skillSlot)
        {
            // The family is named from the enum value: a prefab "RockLeeBody" with
            // SkillSlot.Primary gets "RockLeeBodyPrimaryFamily".
            GenericSkill skill = AddGenericSkill(prefab, skillSlot.ToString(), false);
            SkillLocator skillLocator = prefab.GetComponent<SkillLocator>();
            // Any slot value outside these four still gets its skill and family but fills no
            // SkillLocator slot.
            switch (skillSlot)
            {
                case SkillSlot.Primary: skillLocator.primary = skill; break;
                case SkillSlot.Secondary: skillLocator.secondary = skill; break;
                case SkillSlot.Utility: skillLocator.utility = skill; break;
                case SkillSlot.Special: skillLocator.special = skill; break;
            }
        }

        // A named skill fills no SkillLocator slot; its owner finds it by skillName and drives it.
        public static GenericSkill CreateGenericSkillWithSkillFamily(GameObject prefab, string familyName, bool hidden)
        {
            GenericSkill skill = AddGenericSkill(prefab, familyName, hidden);
            skill.skillName = familyName;
            return skill;
        }

        private static GenericSkill AddGenericSkill(GameObject prefab, string familyName, bool hidden)
        {
            // A new family for every skill, so no two skills share one. It goes into the pack so
            // it loads with the mod.
            SkillFamily skillFamily = ScriptableObject.CreateInstance<SkillFamily>();
            skillFamily.name = prefab.name + familyName + "Family";
            // Starts with no variants. AddSkillsToFamily concatenates onto this array, and Concat
            // would throw on null.
            skillFamily.variants = new SkillFamily.Variant[0];
            Content.contentPack.skillFamilies.Add(new[] { skillFamily });

            GenericSkill skill = prefab.AddComponent<GenericSkill>();
            skill._skillFamily = skillFamily;
            // When hidden is true, the skill is left off the character select screen.
            skill.hideInCharacterSelect = hidden;
            return skill;
        }

        public static SkillDef CreateSkillDef(SkillDefInfo info)
        {
            return CreateSkillDef<SkillDef>(info);
        }

        // CreateInstance runs the def type's field initialisers, so a subclass keeps its own
        // values for the fields SkillDefInfo does not carry.
        public static T CreateSkillDef<T>(SkillDefInfo info) where T : SkillDef
        {
            T skillDef = ScriptableObject.CreateInstance<T>();
            // Both the asset name and skillName come from info.skillName, so two infos with the
            // same skillName give two distinct defs with one name.
            skillDef.name = info.skillName;
            skillDef.skillName = info.skillName;
            skillDef.skillNameToken = info.skillNameToken;
            skillDef.skillDescriptionToken = info.skillDescriptionToken;
            skillDef.icon = info.skillIcon;
            // The state runs on the machine whose customName equals activationStateMachineName, as
            // set by the Prefabs machine methods.
            skillDef.activationState = info.activationState;
            skillDef.activationStateMachineName = info.activationStateMachineName;
            skillDef.interruptPriority = info.interruptPriority;
            skillDef.baseRechargeInterval = info.baseRechargeInterval;
            // With the defaults (max 1, required 1, consume 1, recharge 1), one use spends the
            // only stock and one recharge restores it. With baseMaxStock 3 and the rest left at 1,
            // three uses can run back to back.
            skillDef.baseMaxStock = info.baseMaxStock;
            skillDef.rechargeStock = info.rechargeStock;
            skillDef.requiredStock = info.requiredStock;
            skillDef.stockToConsume = info.stockToConsume;
            skillDef.isCombatSkill = info.isCombatSkill;
            skillDef.mustKeyPress = info.mustKeyPress;
            skillDef.canceledFromSprinting = info.canceledFromSprinting;
            skillDef.cancelSprintingOnActivation = info.cancelSprintingOnActivation;
            skillDef.fullRestockOnAssign = info.fullRestockOnAssign;
            skillDef.dontAllowPastMaxStocks = info.dontAllowPastMaxStocks;
            Content.contentPack.skillDefs.Add(new[] { skillDef });
            return skillDef;
        }

        public static void AddPrimarySkills(GameObject prefab, params SkillDef[] skillDefs)
        {
            // Needs the primary slot created first. Defs are added after any variants already
            // present, so the first def ever added is variant 0.
            AddSkillsToFamily(prefab.GetComponent<SkillLocator>().primary.skillFamily, skillDefs);
        }

        public static void AddSecondarySkills(GameObject prefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(prefab.GetComponent<SkillLocator>().secondary.skillFamily, skillDefs);
        }

        public static void AddUtilitySkills(GameObject prefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(prefab.GetComponent<SkillLocator>().utility.skillFamily, skillDefs);
        }

        public static void AddSpecialSkills(GameObject prefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(prefab.GetComponent<SkillLocator>().special.skillFamily, skillDefs);
        }

        public static void AddSkillsToFamily(SkillFamily skillFamily, params SkillDef[] skillDefs)
        {
            // For example, a family holding [A] given B and C ends as [A, B, C]. The same def
            // passed twice appears twice.
            skillFamily.variants = skillFamily.variants
                .Concat(skillDefs.Select(skillDef => new SkillFamily.Variant { skillDef = skillDef }))
                .ToArray();
        }
    }

    // A class, not a struct, so that a def built with an object initialiser still starts from
    // these defaults: one stock, interruptible by anything, refilled when assigned.
    public class SkillDefInfo
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public Sprite skillIcon;

        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        /// <summary>
        /// Any is the lowest priority, so any other request may interrupt this skill's state.
        /// </summary>
        public InterruptPriority interruptPriority = InterruptPriority.Any;

        public float baseRechargeInterval;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;

        public bool isCombatSkill = true;
        public bool mustKeyPress;
        public bool canceledFromSprinting;
        public bool cancelSprintingOnActivation = true;
        public bool fullRestockOnAssign = true;
        public bool dontAllowPastMaxStocks;

        public SkillDefInfo()
        {
        }

        // The short form for a primary-style skill: no cooldown, held to repeat. An agile skill
        // can be used while sprinting without stopping the sprint.
        public SkillDefInfo(string skillName, string skillNameToken, string skillDescriptionToken, Sprite skillIcon,
            SerializableEntityStateType activationState, string activationStateMachineName, bool agile)
        {
            this.skillName = skillName;
            this.skillNameToken = skillNameToken;
            this.skillDescriptionToken = skillDescriptionToken;
            this.skillIcon = skillIcon;
            this.activationState = activationState;
            this.activationStateMachineName = activationStateMachineName;
            // Only the sprint flag is derived: agile true gives false. Every other field keeps its
            // initialiser, including baseRechargeInterval 0 and mustKeyPress false.
            this.cancelSprintingOnActivation = !agile;
        }
    }
}
