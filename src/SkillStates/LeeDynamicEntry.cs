using EntityStates;
using RockLeeMod.Modules;
using RockLeeMod.Survivors.Lee;
using RoR2;
using UnityEngine;
using KinematicCharacterController;

namespace RockLeeMod.Survivors.Lee.SkillStates
{
    // Dynamic Entry - a homing flying kick. After a short windup Lee flies along the aim,
    // turning toward a target ahead (or following the aim without one), and blasts on
    // reaching a foe, running into a wall, or when the flight runs out. Part of the
    // flight speed carries on after an open-air finish.
    public class LeeDynamicEntry : BaseSkillState
    {
        public static float speed = 70f;
        public static float windup = 0.1f;
        /// <summary>
        /// At 70 m/s the flight covers about 31.5 m at most.
        /// </summary>
        public static float flight = 0.45f;
        /// <summary>
        /// The wall check waits 0.15 s (about 10.5 m) into the flight, so a wall right at the start
        /// does not end it at once.
        /// </summary>
        public static float minFlight = 0.15f;
        public static float radius = 4f;
        public static float coef = 6f;
        public static float knockback = 25f;
        /// <summary>
        /// An open-air finish leaves 38.5 m/s along the flight.
        /// </summary>
        public static float carry = 0.55f;
        public static float homingRange = 35f;
        public static float homingAngle = 25f;
        /// <summary>
        /// This is in radians per second. At a 0.02 s step, the heading turns at most 0.14 rad a
        /// frame.
        /// </summary>
        public static float turnRate = 7f;
        public static float aimTurnRate = 4f;

        private Vector3 dir;
        private HurtBox target;
        private bool hit;

        public override void OnEnter()
        {
            base.OnEnter();
            // The aim is not flattened, so the flight follows pitch as well.
            dir = GetAimRay().direction;

            if (isAuthority)
            {
                target = LeeSkillUtil.FindTarget(this, homingRange, homingAngle);
            }

            PlayCrossfade("FullBody, Override", "DynamicEntry", "Slash.playbackRate", windup + flight + 0.15f, 0.05f);
            // lift off the ground for the flight
            if (this.isAuthority && this.characterMotor)
            {
                this.characterMotor.Motor.ForceUnground(0.1f);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority || !characterMotor) return;

            var dt = GetDeltaTime();

            // every frame: turn toward the living target, or toward the aim without one,
            // at a capped rate.
            var seek = (target && target.healthComponent && target.healthComponent.alive)
                ? (LeeSkillUtil.Core(target) - characterBody.corePosition).normalized
                : GetAimRay().direction;
            // A maxMagnitudeDelta of 0 keeps dir at unit length.
            dir = Vector3.RotateTowards(dir, seek, (target ? turnRate : aimTurnRate) * dt, 0f).normalized;

            if (this.characterDirection)
            {
                this.characterDirection.forward = new Vector3(dir.x, 0f, dir.z).normalized;
            }

            if (fixedAge < windup)
            {
                // The windup bleeds 15% of the velocity each frame.
                characterMotor.velocity *= 0.85f;
                return;
            }

            characterMotor.velocity = Vector3.zero;
            characterMotor.rootMotion += dir * speed * dt;

            var flightAge = fixedAge - windup;
            // a foe right next to the body, or a wall just ahead, ends the flight early.
            var nearFoe = LeeSkillUtil.FindTarget(this, 3f, 180f) != null;
            var wall = flightAge >= minFlight
                && Physics.CheckSphere(this.characterBody.corePosition + dir * 1.2f, 0.6f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
            // The hit flag holds the blast to one.
            if (!hit && (nearFoe || wall || flightAge >= flight))
            {
                // blast just ahead of the body
                var burst = this.characterBody.corePosition + dir;
                hit = true;
                LeeSkillUtil.Launch(this, burst, radius, coef, dir * knockback + Vector3.up * 6f, DamageTypeCombo.GenericSpecial);
                // A foe bounces Lee back and up, a wall stops Lee dead, and otherwise part of the
                // speed carries on.
                characterMotor.velocity = nearFoe ? -dir * 8f + Vector3.up * 10f : (wall ? Vector3.zero : dir * speed * carry);
                outer.SetNextStateToMain();
            }
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority() { return EntityStates.InterruptPriority.Death; }
    }
}
