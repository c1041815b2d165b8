using EntityStates;
using RockLeeMod.Modules;
using RockLeeMod.Survivors.Lee;
using RockLeeMod.Survivors.Lee.Components;
using RoR2;
using SurvivorFramework.Ninja;
using SurvivorFramework.Movement;
using UnityEngine;
using UnityEngine.Networking;
using KinematicCharacterController;

namespace RockLeeMod.Survivors.Lee.SkillStates
{
    // Hurricane - a spinning kick over one window scaled by attack speed. Two wind rings
    // are spawned around the body, and two stunning blasts land: a high one, then a wider
    // low one that throws foes upward.
    public class LeeHurricane : BaseSkillState
    {
        public static float baseDuration = 1.6f;

        // radius of the blasts and the wind rings.
        public static float radius = 5.5f;
        public static float coefHigh = 3f;
        public static float coefLow = 3.5f;

        // blast and ring timings, as fractions of the duration.
        public static float highAt = 0.20408164f;
        public static float lowAt = 0.5102041f;
        public static float ringHighStart = 0.14285715f, ringHighLen = 0.14285715f;
        public static float ringLowStart = 0.4489796f, ringLowLen = 0.1632653f;

        public static float ringHighHeight = 1.1f;
        public static float ringLowHeight = 0.2f;

        private float duration;
        private bool high, low;
        private bool ringHigh, ringLow;

        public override void OnEnter()
        {
            base.OnEnter();
            // Attack speed 2 gives 0.8 s. All timings are fractions of this, so they scale with
            // it.
            this.duration = baseDuration / attackSpeedStat;
            LeeSkillUtil.PlayFitted(this, "FullBody, Override", "HurricaneSpin", 1.6333333f, this.duration, 0.05f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // the wind rings are visual and spawn on every peer.
            if (!ringHigh && fixedAge >= this.duration * ringHighStart)
            {
                ringHigh = true;
                LeeWindRing.Spawn(this.characterBody, radius, this.duration * ringHighLen, ringHighHeight);
            }
            if (!ringLow && fixedAge >= this.duration * ringLowStart)
            {
                ringLow = true;
                LeeWindRing.Spawn(this.characterBody, radius, this.duration * ringLowLen, ringLowHeight);
            }
            // the blasts are authority only.
            if (this.isAuthority)
            {
                if (!this.high && fixedAge >= this.duration * highAt)
                {
                    this.high = true;
                    LeeSkillUtil.Launch(this, this.characterBody.corePosition, radius, coefHigh, Vector3.zero, LeeSkillUtil.Stun(DamageTypeCombo.GenericSecondary));
                }
                if (!this.low && fixedAge >= this.duration * lowAt)
                {
                    this.low = true;
                    // The low blast sits 0.3 m lower, reaches 0.5 m wider and throws foes 12 m/s
                    // upward.
                    LeeSkillUtil.Launch(this, this.characterBody.corePosition + Vector3.down * 0.3f, radius + 0.5f, coefLow, Vector3.up * 12f, LeeSkillUtil.Stun(DamageTypeCombo.GenericSecondary));
                }
                // Only the authority leaves the state.
                if (fixedAge >= this.duration)
                {
                    outer.SetNextStateToMain();
                }
            }
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority() { return EntityStates.InterruptPriority.Skill; }
    }
}
