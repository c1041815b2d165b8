using JetBrains.Annotations;
using RockLeeMod.Survivors.Lee.SkillStates;
using RoR2;
using RoR2.Skills;

namespace RockLeeMod.Survivors.Lee
{
    // Sprinting into Strong Fist on a surface interrupts the combo with a dashing kick.
    public class LeeComboSkillDef : SteppedSkillDef
    {
        public override void OnExecute([NotNull] GenericSkill skillSlot)
        {
            var body = skillSlot.characterBody;
            // Without a body this is false, and the plain combo hit goes ahead.
            bool startsDash = body && body.isSprinting && LeeCombo.OnSurface(body.gameObject);

            base.OnExecute(skillSlot); // advances the combo step

            if (!startsDash)
            {
                return;
            }

            skillSlot.stateMachine.SetInterruptState(new LeeDashAttack(), EntityStates.InterruptPriority.Any);

            if (skillSlot.skillInstanceData is InstanceData data)
            {
                // The dash takes the place of the first hit, so the next press resumes the combo
                // at step 1.
                data.step = 1;
            }
        }
    }
}
