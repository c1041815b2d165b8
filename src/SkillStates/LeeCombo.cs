using EntityStates;
using RockLeeMod.Modules;
using RockLeeMod.Modules.BaseStates;
using RockLeeMod.Survivors.Lee;
using RoR2;
using RoR2.Skills;
using SurvivorFramework.Movement;
using UnityEngine;
using UnityEngine.Networking;

namespace RockLeeMod.Survivors.Lee.SkillStates
{
    // Primary: a four-hit ground string plus a three-swing air string.
    // Each ground hit drives a short step forward; the fourth hit launches.
    public class LeeCombo : BaseMeleeAttack
    {
        /// <summary>
        /// Serves two roles: the fraction of a ground swing that carries the step, and the seconds
        /// off the ground before OnEnter treats a swing as aerial.
        /// </summary>
        private const float StepPortion = 0.3f;
        /// <summary>
        /// Indexed by Step (0 to 3). AirDurations below is indexed by AirStep (0 to 2), so each
        /// array must keep its length.
        /// </summary>
        private static readonly float[] Durations = { 0.55f, 0.6f, 0.8f, 0.95f };
        private static readonly float[] AirDurations = { 0.65f, 0.9f, 0.85f };
        private static readonly float[] Damage = { 2.0f, 2.0f, 2.6f, 3.6f };
        /// <summary>
        /// Metres carried over the drive window. The second hit moves 1.2 m over 0.3 of a 0.6 s
        /// swing, about 6.7 m/s.
        /// </summary>
        private static readonly float[] StepDist = { 1f, 1.2f, 1.4f, 1.8f };

        // The opener steps up to a target ahead within openerRange, at most openerMax.
        public static float openerRange = 6f;

        /// <summary>
        /// A 6 m gap to a body of radius 0.5 gives 6 - 0.5 - 1.2 = 4.3 m, cut to 3.5 m.
        /// </summary>
        public static float openerMax = 3.5f;

        /// <summary>
        /// A target within lungeRange and 30 degrees, but beyond meleeReach plus its radius, is
        /// lunged at for at most maxLungeTime at lungeSpeed, so 7.2 m at most.
        /// </summary>
        public static float lungeRange = 9f;
        public static float lungeSpeed = 40f;
        public static float meleeReach = 3f;
        public static float maxLungeTime = 0.18f;

        public static float airTravel = 1.5f;
        public static float airFallSpeed = 2.5f;

        // air string: drift toward a foe ahead that isn't above Lee.
        public static float airTrackRange = 8f;

        public static float airTrackAngle = 70f;
        public static float airTrackSpeed = 14f;
        /// <summary>
        /// A candidate whose core sits more than this above Lee's core is skipped.
        /// </summary>
        public static float airTrackLevel = 0.5f;

        /// <summary>
        /// Swings past the fourth reuse the fourth's values, and a negative index reads the first.
        /// </summary>
        private int Step => Mathf.Clamp(this.swingIndex, 0, 3);

        // air swings cycle through three animations.
        private int AirStep
        {
            // Cycles 0, 1, 2, 0, so swingIndex 4 maps to 1.
            get { return Mathf.Max(0, this.swingIndex) % 3; }
        }

        // whether the body stands on ground or clings to a wall.
        public static bool OnSurface(GameObject go)
        {
            var motor = go ? go.GetComponent<CharacterMotor>() : null;
            if (motor && motor.isGrounded)
            {
                return true;
            }

            var walker = go ? go.GetComponent<SurfaceWalker>() : null;
            return walker && walker.onWall;
        }

        private HurtBox airTarget;
        private bool air;
        private HurtBox lungeTarget;
        private float lungeTimer;
        private bool redirected;

        public bool InStrike
        {
            // Stays true 0.05 s past the active window. A 0.55 s swing ending at 0.45 reads true
            // until about 0.30 s.
            get { return this.stopwatch < (this.duration * this.attackEndPercentTime + 0.05f); }
        }

        public override void OnEnter()
        {
            // A knocked-up foe nearby turns this swing into an air chase instead.
            if (this.isAuthority)
            {
                // This runs on authority only and before any setup. When it redirects,
                // base.OnEnter never runs for this state.
                var knocked = LeeSkillUtil.FindKnocked(this, 18f);
                if (knocked)
                {
                    // FixedUpdate returns at once on this flag, skipping base.FixedUpdate as well.
                    redirected = true;
                    this.outer.SetNextState(new LeeAirChase { target = knocked });
                    return;
                }
            }

            // Needs more than StepPortion (0.3 s) since Lee was last grounded, so a swing right
            // after a jump or a ledge still uses the ground string.
            this.air = this.characterMotor && !OnSurface(this.gameObject) && Run.FixedTimeStamp.now - this.characterMotor.lastGroundedTime > StepPortion;

            this.hitboxGroupName = "MeleeGroup";
            this.damageType = DamageTypeCombo.GenericPrimary;
            // Damage and force follow the clamped Step even in the air.
            this.damageCoefficient = Damage[Step];
            this.procCoefficient = 1f;
            this.pushForce = Step == 3 ? 900f : 300f;
            // Only the fourth hit launches. It adds 1200 along the full aim plus 600 upward on top
            // of the 900 push.
            this.bonusForce = Step == 3 ? GetAimRay().direction * 1200f + Vector3.up * 600f : Vector3.zero;
            this.baseDuration = air ? AirDurations[AirStep] : Durations[Step];

            // After the last air swing, rewind the primary's step so the next air string starts over.
            if (this.air && this.AirStep == 2 && this.isAuthority && this.skillLocator && this.skillLocator.primary)
            {
                // Any other skill def leaves the cast null and the step untouched.
                var idata = this.skillLocator.primary.skillInstanceData as SteppedSkillDef.InstanceData;
                if (idata != null) idata.step = 0;
            }
            this.attackStartPercentTime = 0.25f;
            // InStrike and air tracking also read this value, so the third hit's longer window
            // stretches both.
            this.attackEndPercentTime = Step == 2 ? 0.7f : 0.45f;
            this.earlyExitPercentTime = 0.6f;
            this.hitStopDuration = Step == 3 ? 0.05f : 0.015f;
            this.attackRecoil = 0f;
            this.hitHopVelocity = this.air ? 8f : 0f;
            this.muzzleString = "MeleeHitbox";
            this.playbackRateParam = "Slash.playbackRate";

            base.OnEnter();

            // face the move direction at the start of the swing
            FaceMoveDirection();

            if (this.air)
            {
                FindAirTarget();
            }
            else
            {
                StartLunge();

                // The first strike closes up to a target in front when there's no lunge.
                if (Step == 0 && !this.lungeTarget)
                {
                    FindOpener();
                }
            }
        }

        // While not locked onto a target, turn to wherever the player's moving.
        private void FaceMoveDirection()
        {
            if (!this.isAuthority || !this.inputBank || !this.characterDirection || this.lungeTarget) return;

            var move = this.inputBank.moveVector;
            move.y = 0f;
            if (move.sqrMagnitude < 0.04f) return; // dead stick: keep facing where they are

            // clear the aim timer so the move direction sets the facing
            if (this.characterBody) this.characterBody.SetAimTimer(0f);
            this.characterDirection.forward = move.normalized;
        }

        private void FindAirTarget()
        {
            if (!this.isAuthority)
            {
                return;
            }

            var origin = this.characterBody.corePosition;
            var dir = GetAimRay().direction;
            dir.y = 0f;
            if (dir.sqrMagnitude < 0.0001f)
            {
                dir = this.characterDirection.forward;
            }

            var search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(GetTeam()),
                filterByLoS = true,
                searchOrigin = origin,
                searchDirection = dir.normalized,
                sortMode = BullseyeSearch.SortMode.Distance,
                maxDistanceFilter = airTrackRange,
                maxAngleFilter = airTrackAngle,
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(this.gameObject);

            foreach (var candidate in search.GetResults())
            {
                // Results are sorted by distance, so this keeps the nearest foe that is not higher
                // than airTrackLevel above Lee.
                if (!candidate || LeeSkillUtil.Core(candidate).y > origin.y + airTrackLevel) continue;
                this.airTarget = candidate;
                break;
            }
        }

        /// <summary>
        /// Any value at or below zero means the StepDist table is used. Only the opener sets it.
        /// </summary>
        private float stepDist = -1f;

        // Opener: when the target ahead is farther than the first step, the step grows to
        // the gap (less a margin), capped at openerMax, and Lee turns to face them.
        private void FindOpener()
        {
            if (!this.isAuthority) return;

            var target = LeeSkillUtil.FindTarget(this, openerRange, 45f);
            if (!target) return;

            // A target 5 m away with radius 1 leaves a 2.8 m gap. A gap within the normal 1 m
            // first step keeps the table value, but Lee still turns to face the target.
            var gap = Vector3.Distance(this.transform.position, target.transform.position) - LeeSkillUtil.Radius(target) - 1.2f;
            if (gap > StepDist[0])
            {
                this.stepDist = Mathf.Min(gap, openerMax);
            }

            // face them now
            var toward = target.transform.position - this.transform.position;
            toward.y = 0f;
            if (this.characterDirection && toward.sqrMagnitude > 0.0001f)
            {
                this.characterDirection.forward = toward.normalized;
            }
        }

        private void StartLunge()
        {
            if (!this.isAuthority) return;

            var target = LeeSkillUtil.FindTarget(this, lungeRange, 30f);
            if (!target) return;

            var radius = target.healthComponent && target.healthComponent.body ? target.healthComponent.body.radius : 0f;
            if (Vector3.Distance(this.transform.position, target.transform.position) > meleeReach + radius)
            {
                this.lungeTarget = target;
                this.lungeTimer = maxLungeTime;
            }
        }

        public override void FixedUpdate()
        {
            // redirected into an air chase: nothing more to drive here
            if (redirected) return;

            if (this.isAuthority && this.characterMotor)
            {
                var dt = GetDeltaTime();
                // The lunge takes precedence. Once its timer runs out, the ordinary step below
                // still runs if its window hasn't passed.
                if (this.lungeTarget && this.lungeTimer > 0f)
                {
                    this.lungeTimer -= dt;
                    // Stop lunging once within melee reach or once the target is dead.
                    var to = this.lungeTarget.transform.position - this.transform.position;
                    var radius = this.lungeTarget.healthComponent && this.lungeTarget.healthComponent.body ? this.lungeTarget.healthComponent.body.radius : 0f;
                    if (to.magnitude <= meleeReach + radius || !this.lungeTarget.healthComponent || !this.lungeTarget.healthComponent.alive)
                    {
                        this.lungeTimer = 0f;
                    }
                    else
                    {
                        var dir = to.normalized;
                        // Zeroing velocity makes the lunge the only motion. At 40 m/s and a 0.02 s
                        // step, that is 0.8 m a frame.
                        this.characterMotor.velocity = Vector3.zero;
                        this.characterMotor.rootMotion += dir * lungeSpeed * dt;
                        if (this.characterDirection)
                        {
                            this.characterDirection.forward = new Vector3(dir.x, 0f, dir.z).normalized;
                        }
                    }
                }
                else
                {
                    if (this.air && this.airTarget && this.airTarget.healthComponent
                        && this.airTarget.healthComponent.alive
                        && this.stopwatch < this.attackEndPercentTime * this.duration)
                    {
                        var core = LeeSkillUtil.Core(this.airTarget);
                        var toTarget = core - this.characterBody.corePosition;
                        // Only an upward offset is dropped, so Lee follows a foe downward but
                        // never climbs toward one.
                        if (toTarget.y > 0f)
                        {
                            toTarget.y = 0f;
                        }

                        // stop just short of the body, staying in punch range.
                        var shortfall = toTarget.magnitude - (1.5f + LeeSkillUtil.Radius(this.airTarget));
                        // A foe of radius 1 at 4 m leaves 1.5 m to cover. The Min keeps each
                        // frame's drift from passing that stop point.
                        if (shortfall > 0f)
                        {
                            this.characterMotor.rootMotion += toTarget.normalized * Mathf.Min(airTrackSpeed * dt, shortfall);
                        }

                        var flat = new Vector3(toTarget.x, 0f, toTarget.z);
                        if (this.characterDirection && flat.sqrMagnitude > 0.0001f)
                        {
                            this.characterDirection.forward = flat.normalized;
                        }

                        // cap the fall speed
                        if (this.air && this.characterMotor.velocity.y < -airFallSpeed)
                        {
                            this.characterMotor.velocity = new Vector3(this.characterMotor.velocity.x, -airFallSpeed, this.characterMotor.velocity.z);
                        }

                        // and skip the ordinary forward drive below.
                        base.FixedUpdate();
                        return;
                    }

                    // Ordinary drive: the step distance is spread across the first portion of
                    // the swing - the active window in the air, StepPortion of it on the ground.
                    float distance = this.air ? airTravel : (this.stepDist > 0f ? this.stepDist : StepDist[Step]);
                    // The drive > 0 check guards the division below against a zero-length swing.
                    float drive = (this.air ? this.attackEndPercentTime : StepPortion) * this.duration;
                    if (this.stopwatch < drive && drive > 0f)
                    {
                        var forward = this.characterDirection ? this.characterDirection.forward : this.transform.forward;
                        forward.y = 0f;
                        forward.Normalize();
                        this.characterMotor.rootMotion += forward * (distance / drive) * dt;
                    }
                }

                // cap the fall speed in the air
                if (this.air && this.characterMotor.velocity.y < -airFallSpeed)
                {
                    this.characterMotor.velocity = new Vector3(this.characterMotor.velocity.x, -airFallSpeed, this.characterMotor.velocity.z);
                }
            }

            base.FixedUpdate();
        }

        protected override void PlayAttackAnimation()
        {
            // Clip names are 1-based: Combo1 to Combo4 and AirCombo1 to AirCombo3.
            var anim = this.air ? "AirCombo" + (AirStep + 1) : "Combo" + (Step + 1);
            PlayCrossfade("FullBody, Override", anim, this.playbackRateParam, this.duration, 0.05f);
        }
    }
}
