// Stand-in for the game's skills: SkillDef, SteppedSkillDef, SkillFamily, GenericSkill and SkillLocator.
using System;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.Skills
{
    /// <summary>
    /// A skill slot takes its definition from its family when it wakes and recharges stock on each
    /// fixed step through that definition. When it executes, it pushes the definition's activation
    /// state into the named state machine and spends stock, and stepped definitions also track
    /// which step of a string comes next.
    /// </summary>
    public class SkillDef : ScriptableObject
    {
        public class BaseSkillInstanceData { }

        public string skillName, skillNameToken, skillDescriptionToken, activationStateMachineName;
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public bool fullRestockOnAssign = true, dontAllowPastMaxStocks;
        public bool cancelSprintingOnActivation = true, canceledFromSprinting, isCombatSkill = true, mustKeyPress, hideCooldown;

        public virtual BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => null;
        public virtual bool IsReady(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;

        // Ready, and its machine takes a new state of this priority now.
        public virtual bool CanExecute(GenericSkill skillSlot)
        {
            var machine = skillSlot.stateMachine;
            return IsReady(skillSlot) && machine && !machine.HasPendingState() && machine.CanInterruptState(interruptPriority);
        }

        public virtual EntityState InstantiateNextState(GenericSkill skillSlot) => EntityStateCatalog.InstantiateState(activationState);

        public virtual void OnExecute(GenericSkill skillSlot)
        {
            skillSlot.stateMachine.SetInterruptState(InstantiateNextState(skillSlot), interruptPriority);
            // The game's OnExecute also tells the body that a skill was activated, which drives
            // on-skill item effects; this one does not.
            if (cancelSprintingOnActivation && skillSlot.characterBody) skillSlot.characterBody.isSprinting = false;
            skillSlot.stock -= stockToConsume;
        }

        public virtual void OnFixedUpdate(GenericSkill skillSlot) => skillSlot.RunRecharge(Time.fixedDeltaTime);
    }

    public class SteppedSkillDef : SkillDef
    {
        public interface IStepSetter { void SetStep(int i); }

        public class InstanceData : BaseSkillInstanceData { public int step; public float stepResetTimer; }

        public int stepCount = 2;
        public float stepGraceDuration = 0.1f;

        public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => new InstanceData();

        public override EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            var state = base.InstantiateNextState(skillSlot);
            if (state is IStepSetter setter && skillSlot.skillInstanceData is InstanceData data) setter.SetStep(data.step);
            return state;
        }

        public override void OnExecute(GenericSkill skillSlot)
        {
            base.OnExecute(skillSlot);
            if (skillSlot.skillInstanceData is InstanceData data) data.step = (data.step + 1) % stepCount;
        }

        // The string starts over once the skill has sat ready and unused for longer than the grace.
        public override void OnFixedUpdate(GenericSkill skillSlot)
        {
            base.OnFixedUpdate(skillSlot);
            if (!(skillSlot.skillInstanceData is InstanceData data)) return;
            data.stepResetTimer = skillSlot.CanExecute() ? data.stepResetTimer + Time.fixedDeltaTime : 0f;
            if (data.stepResetTimer > stepGraceDuration) data.step = 0;
        }
    }

    public class SkillFamily : ScriptableObject
    {
        [Serializable]
        public struct Variant { public SkillDef skillDef; }

        public Variant[] variants = new Variant[0];
        public SkillDef defaultSkillDef => variants.Length > 0 ? variants[0].skillDef : null;
    }
}

namespace RoR2
{
    public enum SkillSlot { None = -1, Primary, Secondary, Utility, Special }

    public class GenericSkill : MonoBehaviour
    {
        public string skillName;
        public SkillFamily _skillFamily;
        public bool hideInCharacterSelect;
        public int stock, maxStock;
        public float rechargeStopwatch;

        public SkillFamily skillFamily => _skillFamily;
        public SkillDef skillDef { get; private set; }
        public SkillDef.BaseSkillInstanceData skillInstanceData { get; private set; }
        public CharacterBody characterBody { get; private set; }
        public EntityStateMachine stateMachine { get; private set; }
        /// <summary>
        /// Only the base interval counts here; the game's GenericSkill scales it by the body's
        /// cooldown modifiers and flat reductions.
        /// </summary>
        public float finalRechargeInterval => skillDef ? skillDef.baseRechargeInterval : 0f;
        public float cooldownRemaining => stock >= maxStock ? 0f : Mathf.Max(0f, finalRechargeInterval - rechargeStopwatch);
        public Sprite icon => skillDef ? skillDef.icon : null;

        private void Awake()
        {
            characterBody = GetComponent<CharacterBody>();
            if (skillFamily && !skillDef) SetBaseSkill(skillFamily.defaultSkillDef);
        }

        private void FixedUpdate() { if (skillDef) skillDef.OnFixedUpdate(this); }

        public void SetBaseSkill(SkillDef newSkillDef)
        {
            skillDef = newSkillDef;
            skillInstanceData = null;
            stateMachine = null;
            if (!skillDef) return;
            stateMachine = EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName);
            skillInstanceData = skillDef.OnAssigned(this);
            maxStock = skillDef.baseMaxStock;
            if (skillDef.fullRestockOnAssign) stock = maxStock;
            if (skillDef.dontAllowPastMaxStocks) stock = Mathf.Min(stock, maxStock);
        }

        public void RunRecharge(float dt)
        {
            if (stock >= maxStock || (rechargeStopwatch += dt) < finalRechargeInterval) return;
            stock = Mathf.Min(maxStock, stock + skillDef.rechargeStock);
            rechargeStopwatch = 0f;
        }

        public void AddOneStock() => stock++;
        public bool IsReady() => skillDef && skillDef.IsReady(this);
        public bool CanExecute() => skillDef && skillDef.CanExecute(this);

        public bool ExecuteIfReady()
        {
            if (!CanExecute()) return false;
            skillDef.OnExecute(this);
            return true;
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        [Serializable]
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken, skillDescriptionToken;
            public Sprite icon;
        }

        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;
        /// <summary>
        /// This reads the components again on every access, whereas the game's SkillLocator fills
        /// the array once when it wakes.
        /// </summary>
        public GenericSkill[] allSkills => GetComponents<GenericSkill>();

        public GenericSkill GetSkill(SkillSlot slot) =>
            slot == SkillSlot.Primary ? primary : slot == SkillSlot.Secondary ? secondary : slot == SkillSlot.Utility ? utility : slot == SkillSlot.Special ? special : null;
    }
}
