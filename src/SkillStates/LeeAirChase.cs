/*
 * Skill state that places Lee above and behind a target and holds him there with smoothed root
 * motion. On a fixed timeline it lands two lifting strikes and then a downward slam. Timing uses
 * age, the fraction of slamDuration elapsed since slamStart. The state ends at FollowThroughEnd,
 * or once Lee lands after the final strike. Spot, Follow and Face share the filtered target
 * position, the fixed horizontal facing and the SmoothDamp velocity. Movement and hits run only on
 * the authority.
 */
using EntityStates;
using RoR2;
using SurvivorFramework.Ninja;
using UnityEngine;
using UnityEngine.Networking;

namespace RockLeeMod.Survivors.Lee.SkillStates
{
    /// <summary>
    /// Short-range overhead air close. Chases its target until it is directly
    /// above it, falls there, and pounds.
    /// </summary>
    public class LeeAirChase : BaseSkillState
    {
        public static float dashSpeed = 55f;
        public static float maxDash = 0.35f;
        public static float slamDuration = 1.4f;
        public static float above = 0.4f;    // hang point, just above the crown
        public static float dropSpeed = 14f; // downward velocity after the final strike
        public static float strikeWindow = 0.08f;
        public static float tightTime = 0.1f;
        public static float looseTime = 0.35f;
        public static float dashTime = 0.08f; // first ride-in, before the slam timing
        public static float maxFollow = 30f;
        public static float targetFilter = 6f;
        /// <summary>
        /// Strike times are fractions of slamDuration; at 1.4 s they fall about 0.16 s and 0.33 s
        /// after slamStart. A time at or past FinalAt would never fire, because the finished branch
        /// returns first.
        /// </summary>
        private static readonly float[] HitTimes = { 0.11764706f, 0.23529412f };
        public static float hitRadius = 4.5f;
        public static float hitCoef = 1.5f;
        public static float finalCoef = 3f;  // the closing slam
        public static float holdUp = 7f;     // lifts anyone off the ground
        public static float slamDown = 35f;  // and the slam throws them down

        private bool slamming;
        /// <summary>
        /// This is the fixedAge at which the timeline starts. It stays 0 when OnEnter blinks
        /// straight into the slam.
        /// </summary>
        private float slamStart;
        private int nextHit;
        private bool finished;

        public HurtBox target;
        /// <summary>
        /// Holds the SmoothDamp velocity between Follow calls.
        /// </summary>
        private Vector3 springVel;
        /// <summary>
        /// The target's core position, eased toward the live target on each tick.
        /// </summary>
        private Vector3 filtered;
        /// <summary>
        /// Horizontal unit direction fixed at entry. Spot keeps Lee behind the target along it.
        /// </summary>
        private Vector3 facing;
        /// <summary>
        /// At a slamDuration of 1.4 s, the final strike lands at about 0.55 s and the
        /// follow-through ends at about 0.93 s.
        /// </summary>
        private const float FinalAt = 0.39215687f;
        private const float FollowThroughEnd = 0.6666667f;
        private bool endedNormally;
        /// <summary>
        /// The fixedAge of the final strike, used to wait 0.1 s before a landing can end the state.
        /// </summary>
        private float finishedAt;

        public override void OnEnter()
        {
            base.OnEnter();
            if (isAuthority && characterMotor) characterMotor.Motor.ForceUnground();
            if (target) LeeSkillUtil.Unmark(target.healthComponent);
            // Without a target, facing and filtered fall back to Lee's own forward and core.
            // slamming then stays false, so the first FixedUpdate finds no live target and returns
            // to main.
            facing = target ? LeeSkillUtil.Core(target) - characterBody.corePosition : characterDirection.forward;
            facing.y = 0f;
            // A target straight above or below leaves a near-zero horizontal vector, so the
            // current forward is used instead.
            facing = facing.sqrMagnitude > 0.0001f ? facing.normalized : characterDirection.forward;
            filtered = target ? LeeSkillUtil.Core(target) : characterBody.corePosition;
            // With a target, the authority teleports straight to Spot and starts the timeline at
            // age zero, skipping the dash phase.
            if (isAuthority && target)
            {
                LeeSkillUtil.Blink(this, Spot());
                slamming = true;
                slamStart = 0f;
                LeeSkillUtil.PlayFitted(this, "FullBody, Override", "AirChase", 1.7f, slamDuration, 0.05f);
            }
        }

        /// <summary>
        /// The point is raised by above plus half the target radius and pulled back along facing by
        /// one plus the radius. For a radius of 2 it sits 1.4 up and 3 back from filtered.
        /// </summary>
        private Vector3 Spot()
        {
            return filtered + Vector3.up * (above + LeeSkillUtil.Radius(target) * 0.5f) - facing * (1f + LeeSkillUtil.Radius(target));
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority || !characterMotor) return;

            float dt = GetDeltaTime();
            // After the final strike this method no longer zeroes velocity or moves Lee, so the
            // downward dropSpeed carries him down. The state ends on ground contact at least 0.1 s
            // after the strike, or at FollowThroughEnd.
            if (finished)
            {
                if (characterMotor.isGrounded && fixedAge - finishedAt > 0.1f)
                {
                    endedNormally = true;
                    outer.SetNextStateToMain();
                    return;
                }
                float t = (fixedAge - slamStart) / slamDuration;
                if (t >= FollowThroughEnd)
                {
                    endedNormally = true;
                    outer.SetNextStateToMain();
                }
                return;
            }
            // Before the final strike, velocity is cleared on every tick so that only root motion
            // from Follow moves Lee.
            characterMotor.velocity = Vector3.zero;

            bool targetAlive = target && target.healthComponent && target.healthComponent.alive;
            // This is frame-rate independent smoothing; with dt 0.02 the blend factor is 1 −
            // e^(−0.12), about 0.11.
            if (targetAlive)
                filtered = Vector3.Lerp(filtered, LeeSkillUtil.Core(target),
                    1f - Mathf.Exp(-targetFilter * dt));

            if (!slamming)
            {
                if (!targetAlive)
                {
                    outer.SetNextStateToMain();
                    return;
                }
                // The dash ends within 1.2 units of Spot or after maxDash seconds, and this tick
                // still follows.
                if ((Spot() - characterBody.corePosition).magnitude < 1.2f || fixedAge >= maxDash)
                {
                    slamming = true;
                    slamStart = fixedAge;
                    LeeSkillUtil.PlayFitted(this, "FullBody, Override", "AirChase", 1.7f, slamDuration, 0.08f);
                }
                Follow(dashTime, dashSpeed, dt);
                Face(facing);
                return;
            }

            float age = (fixedAge - slamStart) / slamDuration;

            // If the target dies mid-timeline, following, strikes and the final slam all stop, and
            // the state ends at FollowThroughEnd.
            if (targetAlive)
            {
                if (!finished)
                {
                    // Tight near each strike so the sphere meets the body.
                    float distance = Mathf.Abs(age - FinalAt);
                    foreach (float window in HitTimes) distance = Mathf.Min(distance, Mathf.Abs(age - window));
                    // For example, at age 0.2 the nearest strike time is 0.235, so distance is
                    // 0.035, near is 0.44 and the smooth time is 0.1 + 0.44 × 0.25 ≈ 0.21.
                    float near = Mathf.Clamp01(distance / strikeWindow);
                    Follow(Mathf.Lerp(tightTime, looseTime, near), maxFollow, dt);
                }
                Face(facing);

                // At most one strike fires per tick; a time passed in the same tick fires on the
                // next one.
                if (nextHit < HitTimes.Length && age >= HitTimes[nextHit])
                {
                    nextHit++;
                    foreach (var hit in LeeSkillUtil.Launch(this, LeeSkillUtil.Core(target),
                        hitRadius, hitCoef, Vector3.up * holdUp, LeeSkillUtil.Stun(DamageTypeCombo.GenericPrimary)))
                        LeeSkillUtil.Unmark(hit);
                }
                if (!finished && age >= FinalAt)
                {
                    finished = true;
                    finishedAt = fixedAge;
                    // The closing slam uses twice the earlier coefficient and a downward force
                    // instead of the upward lift.
                    LeeSkillUtil.Launch(this, LeeSkillUtil.Core(target),
                        hitRadius, finalCoef, Vector3.down * slamDown, LeeSkillUtil.Stun(DamageTypeCombo.GenericPrimary));
                    characterMotor.velocity = Vector3.down * dropSpeed;
                }
            }

            if (age >= FollowThroughEnd)
            {
                endedNormally = true;
                outer.SetNextStateToMain();
            }
        }

        /// <summary>
        /// SmoothDamp eases Lee toward Spot at no more than maxSpeed, and the resulting step is
        /// added to rootMotion rather than velocity.
        /// </summary>
        private void Follow(float smoothTime, float maxSpeed, float dt)
        {
            Vector3 position = characterBody.corePosition;
            Vector3 next = Vector3.SmoothDamp(position, Spot(), ref springVel, smoothTime, maxSpeed, dt);
            characterMotor.rootMotion += next - position;
        }

        /// <summary>
        /// This runs on every exit, including the early return when there is no live target.
        /// </summary>
        public override void OnExit()
        {
            if (isAuthority)
            {
                var body = GetComponent<NinjaBody>();
                if (body) body.fallPoseRequested = true;
            }
            base.OnExit();
        }

        private void Face(Vector3 d)
        {
            d.y = 0f;
            if (characterDirection && d.sqrMagnitude > 0.0001f)
                characterDirection.forward = d.normalized;
        }

        /// <summary>
        /// Only PrioritySkill or a higher priority can interrupt this state.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
