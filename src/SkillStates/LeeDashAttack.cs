/*
 * Sets the melee fields before base.OnEnter, then ends the sprint and fixes a flat dash direction
 * once. Each fixed update on the authority adds root motion along that direction until the hit
 * window closes, so the full dashDistance is covered by then. Base.FixedUpdate runs afterwards on
 * every tick.
 */
using EntityStates;
using RockLeeMod.Modules;
using RockLeeMod.Modules.BaseStates;
using RockLeeMod.Survivors.Lee;
using RockLeeMod.Survivors.Lee.Components;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace RockLeeMod.Survivors.Lee.SkillStates
{
    // Dash attack - a running strike that stops the sprint and drives dashDistance
    // along the aim during the active part of the swing.
    public class LeeDashAttack : BaseMeleeAttack
    {
        /// <summary>
        /// Base values: damage coefficient, distance covered during the dash, and unscaled swing
        /// length.
        /// </summary>
        public static float damage = 5f;
        public static float dashDistance = 6f;
        public static float baseDur = 0.75f;

        private const float HitStart = 0.15f;
        private const float HitEnd = 0.45f;

        private Vector3 dashDir;

        public bool InStrike
        {
            // Stays true until 0.05 s after the hit window ends; for a 0.75 s swing that is 0.75 ×
            // 0.45 + 0.05 = 0.3875 s.
            get { return this.stopwatch < (this.duration * HitEnd + 0.05f); }
        }

        public override void OnEnter()
        {
            this.hitboxGroupName = "MeleeGroup";
            this.damageType = DamageTypeCombo.GenericPrimary;
            this.damageCoefficient = damage;
            this.procCoefficient = 1f;
            this.pushForce = 900f;
            this.bonusForce = Vector3.zero;
            this.baseDuration = baseDur;
            this.attackStartPercentTime = HitStart;
            this.attackEndPercentTime = HitEnd;
            this.earlyExitPercentTime = 0.6f;
            this.hitStopDuration = 0.05f;
            this.attackRecoil = 0f;
            this.hitHopVelocity = 4f;
            this.muzzleString = "MeleeHitbox";
            this.playbackRateParam = "Slash.playbackRate";

            base.OnEnter();

            if (this.isAuthority && this.characterBody)
            {
                this.characterBody.isSprinting = false;
            }

            var fwd = this.characterDirection ? this.characterDirection.forward : this.transform.forward;
            var aim = GetAimRay().direction;
            aim.y = 0f;
            // Aim pointing almost straight up or down flattens to near zero length (under 0.01
            // squared), so the body's facing is used instead.
            this.dashDir = (aim.sqrMagnitude > 0.01f ? aim : new Vector3(fwd.x, 0f, fwd.z)).normalized;
            if (this.characterDirection)
            {
                this.characterDirection.forward = this.dashDir;
            }
        }

        protected override void PlayAttackAnimation()
        {
            PlayCrossfade("FullBody, Override", "DashAttack", this.playbackRateParam, this.duration, 0.06f);
        }

        public override void FixedUpdate()
        {
            // Floored at 0.05 s so the speed below never divides by zero or near zero. For a 0.75
            // s swing the portion is 0.3375 s, giving 6 / 0.3375 ≈ 17.8 m/s.
            var dashPortion = Mathf.Max(0.05f, HitEnd * this.duration);
            if (this.isAuthority && this.characterMotor && this.stopwatch < dashPortion)
            {
                // Speed times this tick's time step, so the ticks inside the portion add up to
                // about dashDistance.
                this.characterMotor.rootMotion += this.dashDir * (dashDistance / dashPortion) * GetDeltaTime();
                if (this.characterDirection)
                {
                    this.characterDirection.forward = this.dashDir;
                    this.characterDirection.moveVector = this.dashDir;
                }
            }

            base.FixedUpdate();
        }
    }
}
