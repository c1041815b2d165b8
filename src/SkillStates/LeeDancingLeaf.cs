using EntityStates;
using RockLeeMod.Modules;
using RockLeeMod.Survivors.Lee;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using SurvivorFramework.Movement;

namespace RockLeeMod.Survivors.Lee.SkillStates
{
    // Dancing Leaf - blink next to the target ahead and kick it upward with a stunning
    // blast, marking whatever the kick catches. Without a target the charge is refunded.
    public class LeeDancingLeaf : BaseSkillState
    {
        public static float range = 25f;
        public static float angle = 25f;
        public static float dashSpeed = 60f;
        /// <summary>
        /// With a target, the dash kicks wherever the foe is after this many seconds at most.
        /// </summary>
        public static float maxDash = 0.45f;
        // no target: the dash lasts freeDash / dashSpeed seconds.
        public static float freeDash = 4f;
        public static float kickDuration = 0.55f;
        public static float coef = 3f;
        public static float kickRadius = 6f;
        public static float launchSpeed = 22f;
        public static float followSpeed = 16f;
        // how long the kicked foes stay marked.
        public static float markSeconds = 3f;

        private HurtBox target;
        private Vector3 freeDir;
        private bool kicked;
        private float kickAt;
        private bool kickPending;
        private Vector3 blinkDir;

        public override void OnEnter()
        {
            base.OnEnter();

            if (isAuthority)
            {
                // Only the authority looks up a target. Other peers keep it null and stop early in
                // FixedUpdate.
                target = LeeSkillUtil.FindTarget(this, range, angle);
                freeDir = GetAimRay().direction;
                freeDir.y = 0f;
                freeDir.Normalize();
            }

            // no target: refund the charge and leave
            if (isAuthority && !target)
            {
                if (skillLocator && skillLocator.utility) skillLocator.utility.AddOneStock();
                outer.SetNextStateToMain();
                return;
            }

            // Blink to just in front of the target and face them.
            if (isAuthority && target)
            {
                var targetCore = LeeSkillUtil.Core(target);
                var toward = targetCore - this.characterBody.corePosition;
                toward.y = 0f;
                toward = toward.sqrMagnitude > 0.0001f ? toward.normalized : this.characterDirection.forward;
                // The blink point sits 1.2 m plus the target's radius short of its core, at core
                // height. A radius of 1 puts Lee 2.2 m in front.
                LeeSkillUtil.Blink(this, targetCore - toward * (1.2f + LeeSkillUtil.Radius(target)));
                if (this.characterDirection)
                {
                    this.characterDirection.forward = toward;
                }
                // the kick itself follows on the next fixed update
                blinkDir = toward;
                // The next FixedUpdate zeroes velocity and kicks. That sets kicked, and the state
                // ends kickDuration later.
                kickPending = true;
                return;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority || !characterMotor) return;

            if (kickPending)
            {
                kickPending = false;
                characterMotor.velocity = Vector3.zero;
                Kick(blinkDir);
                return;
            }

            var dt = GetDeltaTime();
            if (!kicked)
            {
                characterMotor.velocity = Vector3.zero;

                Vector3 dir;
                if (target && target.healthComponent && target.healthComponent.alive)
                {
                    var to = LeeSkillUtil.Core(target) - this.characterBody.corePosition;
                    // Close enough, or out of time: kick where the foe actually is.
                    if (to.magnitude <= 1.5f + LeeSkillUtil.Radius(target) || fixedAge >= maxDash)
                    {
                        Kick(to);
                        return;
                    }
                    dir = to.normalized;
                }
                else
                {
                    // no lock: head off along aim and kick at the end of the step.
                    if (fixedAge >= freeDash / dashSpeed)
                    {
                        Kick(freeDir);
                        return;
                    }
                    dir = freeDir;
                }
                characterMotor.rootMotion += dir * dashSpeed * dt;
                if (this.characterDirection)
                {
                    this.characterDirection.forward = new Vector3(dir.x, 0f, dir.z).normalized;
                }
            }
            else if (fixedAge - kickAt >= kickDuration)
            {
                outer.SetNextStateToMain();
            }
        }

        private void Kick(Vector3 dir)
        {
            kicked = true;
            kickAt = fixedAge;
            var flat = new Vector3(dir.x, 0f, dir.z);
            // A purely vertical direction falls back to the current facing.
            flat = flat.sqrMagnitude > 0.0001f ? flat.normalized : this.characterDirection.forward;
            PlayCrossfade("FullBody, Override", "DancingLeaf", "Slash.playbackRate", kickDuration, 0.05f);

            var hasTarget = target && target.healthComponent && target.healthComponent.alive;
            // With no living target, the blast centres 1.5 m ahead of the body.
            var center = hasTarget ? LeeSkillUtil.Core(target) : characterBody.corePosition + flat * 1.5f;
            var combo = LeeSkillUtil.Stun(DamageTypeCombo.GenericUtility);
            // The launch is mostly upward: 22 m/s up and 2 m/s along the kick.
            var launch = Vector3.up * launchSpeed + flat * 2f;
            var hit = LeeSkillUtil.Launch(this, center, kickRadius, coef, launch, combo);
            // make sure the locked target is hit even when the sphere missed it
            if (hasTarget && !hit.Contains(target.healthComponent))
            {
                LeeSkillUtil.HitOne(this, target, coef, launch, combo);
                hit.Add(target.healthComponent);
            }
            // mark everything the kick caught
            foreach (var victim in hit)
            {
                LeeSkillUtil.Mark(victim, markSeconds);
            }
            // Ungrounding for 0.1 s stops ground snapping from cancelling the 16 m/s follow, which
            // is slower than the 22 m/s launch.
            this.characterMotor.Motor.ForceUnground(0.1f);
            this.characterMotor.velocity = Vector3.up * followSpeed;
        }

        /// <summary>
        /// Only death can interrupt, so the blink and kick always play out.
        /// </summary>
        public override EntityStates.InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.Death; }
    }
}
