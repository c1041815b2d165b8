/*
 * Implements a martial-arts survivor's special techniques as entity states: two lotus combos
 * (dash, launch, aerial spring, optional barrage, dive and landing shockwave), a long fan of
 * punches and fire bolts, and a charged shockwave sent along the aim ray. A shared static helper
 * class finds enemies with sphere or cone searches and delivers each hit as its own BlastAttack,
 * turning a wanted velocity change into force by multiplying it by the target's mass. The helper
 * also keeps a static table of knocked enemies, keyed by HealthComponent and holding expiry times.
 * The states run their movement on the authority through characterMotor.rootMotion while they zero
 * velocity, and each one returns to the main state on its own timers.
 */
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RockLeeMod.Survivors.Lee.Components;
using RoR2;
using RoR2.Networking;
using UnityEngine;
using UnityEngine.Networking;

namespace RockLeeMod.Survivors.Lee
{
    /// <summary>
    /// Its members are static, so the marks table below is one table for every caster in the
    /// process.
    /// </summary>
    static class LeeSkillUtil
    {
        /// <summary>
        /// Deals damageStat × coef to everything in the sphere, with no falloff and one crit roll
        /// for the whole blast; base force is a fixed 600 plus bonusForce.
        /// </summary>
        public static void Blast(BaseState s, Vector3 pos, float radius, float coef, Vector3 bonusForce,
                                 DamageTypeCombo type)
        {
            new BlastAttack
            {
                attacker = s.gameObject, inflictor = s.gameObject, teamIndex = s.GetTeam(),
                position = pos, radius = radius, baseDamage = s.damageStat * coef, baseForce = 600f,
                bonusForce = bonusForce, crit = s.RollCrit(), procCoefficient = 1f,
                falloffModel = BlastAttack.FalloffModel.None, damageType = type,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();
        }

        /// <summary>
        /// ORs Stun1s into the flags and keeps any flags already set, so GenericSpecial stays in
        /// place alongside the stun.
        /// </summary>
        public static DamageTypeCombo Stun(DamageTypeCombo t)
        {
            t.damageType |= DamageType.Stun1s;
            return t;
        }

        /// <summary>
        /// Tries the character motor's mass first, then the rigidbody's, then falls back to 100,
        /// which also covers a null or bodiless HealthComponent. HitOne multiplies a velocity
        /// change by this value: 26 m/s up on a motor of mass 100 becomes a force of 2600.
        /// </summary>
        public static float Mass(HealthComponent hc)
        {
            CharacterBody body = hc ? hc.body : null;
            if (body && body.characterMotor) return body.characterMotor.mass;
            if (body && body.rigidbody) return body.rigidbody.mass;
            return 100f;
        }

        /// <summary>
        /// Holds the Time.time at which each enemy stops counting as knocked. Mark overwrites
        /// entries, Unmark removes them, and FindKnocked prunes dead or expired ones lazily.
        /// </summary>
        static readonly Dictionary<HealthComponent, float> marks = new Dictionary<HealthComponent, float>();

        // hit every enemy in the sphere, hand back who was hit
        public static List<HealthComponent> Launch(BaseState s, Vector3 center, float radius, float coef,
                                                   Vector3 velocityChange, DamageTypeCombo type)
        {
            // The filter chain already keeps one hurtbox per entity; the Contains check also skips
            // repeats and dead targets. Only the health components that were actually struck go
            // into the returned list.
            List<HealthComponent> hit = new List<HealthComponent>();
            SphereSearch search = new SphereSearch
            {
                origin = center, radius = radius,
                mask = LayerIndex.entityPrecise.mask,
                queryTriggerInteraction = QueryTriggerInteraction.UseGlobal
            };
            // Refreshes the candidates, keeps only hurtboxes on the caster's enemy teams, then
            // keeps one hurtbox per entity.
            search.RefreshCandidates()
                .FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(s.GetTeam()))
                .FilterCandidatesByDistinctHurtBoxEntities();
            foreach (HurtBox hurt in search.GetHurtBoxes())
            {
                HealthComponent hc = hurt ? hurt.healthComponent : null;
                // Each target gets its own BlastAttack through HitOne, so crit is rolled per
                // target and damage is a flat coef with no distance falloff.
                if (!hc || !hc.alive || hit.Contains(hc)) continue;
                hit.Add(hc);
                // each one is aimed and landed by hand like a one-target move
                HitOne(s, hurt, coef, velocityChange, type, 0f);
            }
            return hit;
        }

        /// <summary>
        /// Fires a 0.5 m blast at the hurtbox with damage damageStat × coef + bonusDamage, no base
        /// force, and bonus force equal to the velocity change times the target's mass.
        /// canRejectForce is false so the push is not refused. For example, a barrage hit with coef
        /// 1.4 at damageStat 15 deals 21. A null hurtbox or health component does nothing.
        /// </summary>
        public static void HitOne(BaseState s, HurtBox hb, float coef, Vector3 velocityChange,
                                  DamageTypeCombo type, float bonusDamage = 0f)
        {
            if (!hb || !hb.healthComponent) return;
            new BlastAttack
            {
                attacker = s.gameObject, inflictor = s.gameObject, teamIndex = s.GetTeam(),
                position = hb.transform.position, radius = 0.5f, baseDamage = s.damageStat * coef + bonusDamage,
                baseForce = 0f, bonusForce = velocityChange * Mass(hb.healthComponent),
                canRejectForce = false, crit = s.RollCrit(), procCoefficient = 1f,
                falloffModel = BlastAttack.FalloffModel.None, damageType = type,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();
        }

        /// <summary>
        /// Sets the expiry to now plus seconds and replaces any earlier mark, so a shorter re-mark
        /// can end a longer one early. Null is ignored.
        /// </summary>
        public static void Mark(HealthComponent hc, float seconds)
        {
            if (hc) marks[hc] = Time.time + seconds;
        }

        public static void Unmark(HealthComponent hc)
        {
            if (hc) marks.Remove(hc);
        }

        /// <summary>
        /// True only while the target is alive and its expiry lies in the future; this check
        /// removes nothing.
        /// </summary>
        public static bool IsKnocked(HealthComponent hc)
        {
            return hc && hc.alive && marks.TryGetValue(hc, out float t) && Time.time < t;
        }

        // the knocked enemy nearest the caster, within range
        public static HurtBox FindKnocked(BaseState s, float range)
        {
            // bestDist starts at range, so only enemies strictly closer than range can win.
            HurtBox best = null;
            float bestDist = range;
            // Measures from the body's core, or from the transform when there is no body.
            Vector3 from = s.characterBody ? s.characterBody.corePosition : s.transform.position;
            List<HealthComponent> expired = new List<HealthComponent>();
            foreach (KeyValuePair<HealthComponent, float> kv in marks)
            {
                HealthComponent hc = kv.Key;
                // Destroyed, dead and timed-out entries are gathered for removal. Entries with no
                // body or main hurtbox stay in the table but are skipped.
                if (!hc || !hc.alive || Time.time >= kv.Value)
                {
                    expired.Add(hc);
                    continue;
                }
                if (!hc.body || !hc.body.mainHurtBox) continue;
                float d = Vector3.Distance(from, hc.body.corePosition);
                if (d < bestDist)
                {
                    bestDist = d;
                    best = hc.body.mainHurtBox;
                }
            }
            // Removal waits until after the loop because changing a Dictionary while enumerating
            // it throws.
            foreach (HealthComponent hc in expired) marks.Remove(hc);
            return best;
        }

        // best enemy inside a cone ahead of the camera
        public static HurtBox FindTarget(BaseState s, float range, float angle)
        {
            // Searches a cone along the aim ray for enemies in line of sight, sorted by distance
            // and angle. It excludes the caster and returns null when nothing qualifies.
            Ray aim = s.GetAimRay();
            BullseyeSearch search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(s.GetTeam()),
                filterByLoS = true,
                searchOrigin = aim.origin,
                searchDirection = aim.direction,
                sortMode = BullseyeSearch.SortMode.DistanceAndAngle,
                maxDistanceFilter = range,
                maxAngleFilter = angle
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(s.gameObject);
            return search.GetResults().FirstOrDefault();
        }

        // play a clip's hit over a set time instead of its own length
        public static void PlayFitted(BaseState s, string layer, string state, float clipSeconds,
                                      float duration, float fade)
        {
            // Does nothing when there is no animator or the layer is unknown.
            Animator anim = s.GetModelAnimator();
            if (!anim) return;
            int layerIndex = anim.GetLayerIndex(layer);
            if (layerIndex < 0) return;
            // Sets the rate so a clip of clipSeconds spans duration: the 6.43 s peacock clip over
            // 3.2 s plays at about 2.01×. The 0.05 s floor keeps a zero duration from dividing by
            // zero.
            anim.SetFloat("Slash.playbackRate", clipSeconds / Mathf.Max(0.05f, duration));
            anim.CrossFadeInFixedTime(state, fade, layerIndex, 0f);
        }

        // lands at the target's chest with the speed lines alongside
        public static void Blink(BaseState s, Vector3 core)
        {
            // Needs both a body and a motor, or nothing happens.
            CharacterBody body = s.characterBody;
            CharacterMotor motor = s.characterMotor;
            if (!body || !motor) return;
            Vector3 from = body.corePosition;
            // Moves the transform by the gap between the current core and the goal, so the core,
            // not the feet, ends on `core`. If the core sits 1 m above the transform, the
            // transform lands 1 m below `core`. The true flag skips interpolation.
            motor.Motor.SetPosition(body.transform.position + (core - from), true);
            motor.velocity = Vector3.zero;
            SurvivorFramework.Ninja.NinjaSpeedLines.Spawn(LeeSurvivor.SpeedLines, from, core, true);
        }

        /// <summary>
        /// Returns 0 when anything is missing, which shrinks the lotus stand-off distance to 1 m.
        /// </summary>
        public static float Radius(HurtBox h)
        {
            return h && h.healthComponent && h.healthComponent.body ? h.healthComponent.body.radius : 0f;
        }

        /// <summary>
        /// Falls back to the hurtbox's own position, then to the world origin when the hurtbox is
        /// null.
        /// </summary>
        public static Vector3 Core(HurtBox h)
        {
            return h && h.healthComponent && h.healthComponent.body
                ? h.healthComponent.body.corePosition
                : (h ? h.transform.position : Vector3.zero);
        }
    }
}

namespace RockLeeMod.Survivors.Lee.SkillStates
{

    /// <summary>
    /// Caches the explosion prefab on first use; while the load keeps failing it is retried each
    /// call and no effect spawns.
    /// </summary>
    static class LeeFx
    {
        static GameObject boom;

        public static void Impact(Vector3 at, float scale)
        {
            if (!boom) boom = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/OmniEffect/OmniExplosionVFXQuick");
            if (!boom) return;
            // Transmit is false, so the effect spawns only on the instance that calls this.
            EffectManager.SpawnEffect(boom, new EffectData { origin = at, scale = scale }, false);
        }
    }

    /// <summary>
    /// Runs Dash, Air, Dive and Landed in order from FixedUpdate on the authority. Subclasses
    /// supply the timings as fractions of an attack-speed-scaled duration. The public target must
    /// be set before entry; if it is missing or dead, the first Dash tick returns to main.
    /// </summary>
    public abstract class LeeLotusBase : BaseSkillState, ILeeTechnique
    {
        protected abstract float Duration { get; }
        protected abstract string Clip { get; }
        protected abstract float ClipSeconds { get; }
        /// <summary>
        /// Fraction of duration, counted from the start of Air, at which the barrage begins. The
        /// defaults of -1 and 0 hits leave the barrage off.
        /// </summary>
        protected virtual float BarrageFrom => -1f; // fraction; reverse only
        protected virtual int BarrageHits => 0;
        /// <summary>
        /// Also a fraction of duration counted from the start of Air, not from entering the state.
        /// </summary>
        protected abstract float DiveAt { get; }
        protected abstract float ImpactCoef { get; }
        protected abstract float ImpactRadius { get; }

        public HurtBox target;

        /// <summary>
        /// dashSpeed caps the dash step in m/s, maxDash is the fixedAge in seconds after which the
        /// launch is forced, launchUp and diveSpeed are velocity changes in m/s, and spinDegPerSec
        /// turns the body during the dive.
        /// </summary>
        public static float dashSpeed = 60f;
        public static float maxDash = 0.3f;
        public static float launchUp = 26f;
        public static float diveSpeed = 45f;
        public static float spinDegPerSec = 1080f;

        enum Phase { Dash, Air, Dive, Landed }

        /// <summary>
        /// Starts at Dash because that is the enum's default value. phaseStart marks the fixedAge
        /// when the current phase began, and airStart is the zero point for barrage and dive
        /// timing.
        /// </summary>
        Phase phase;
        float phaseStart;
        float airStart;
        float duration;
        Vector3 facing;
        /// <summary>
        /// Velocity state that SmoothDamp carries between ticks; the barrage resets it after each
        /// jump.
        /// </summary>
        Vector3 springVel;
        Vector3 filtered;   // target core smoothed toward where they really are
        int hitsDone;
        /// <summary>
        /// Keeps Land from running twice.
        /// </summary>
        bool impacted;

        public override void OnEnter()
        {
            base.OnEnter();
            // Divides by 0.5 × attackSpeed + 0.5, clamped to at least 1, so low attack speed never
            // lengthens the move. At attack speed 3 the divisor is 2 and Front Lotus takes 0.75 s.
            duration = Duration / Mathf.Max(1f, attackSpeedStat * 0.5f + 0.5f);
            facing = target ? LeeSkillUtil.Core(target) - characterBody.corePosition : characterDirection.forward;
            facing.y = 0f;
            // Facing is flattened to the horizontal; when the target is almost straight above or
            // below, the flattened vector is near zero and the body's forward is used instead.
            facing = facing.sqrMagnitude > 0.0001f ? facing.normalized : characterDirection.forward;
            // Seeds the smoothed target position so Spot is valid on the first tick.
            filtered = target ? LeeSkillUtil.Core(target) : characterBody.corePosition;

            PlayCrossfade("FullBody, Override", "DashStart", "Slash.playbackRate", 0.15f, 0.05f);
            // Keeps the motor from snapping him back to the ground while rootMotion moves him.
            if (isAuthority && characterMotor) characterMotor.Motor.ForceUnground();
            // He starts at the stand-off spot, so the dash check usually passes on the first
            // tick.
            if (isAuthority && target) LeeSkillUtil.Blink(this, Spot(0f));
            // brief invincibility while closing in
            if (NetworkServer.active) characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, 0.4f);
        }

        bool Alive => target && target.healthComponent && target.healthComponent.alive;

        /// <summary>
        /// Returns a point 1 m plus the target's radius behind the smoothed target along facing,
        /// raised by `up`. For a target of radius 0.5 the spot is 1.5 m away.
        /// </summary>
        Vector3 Spot(float up)
        {
            return filtered + Vector3.up * up - facing * (1f + LeeSkillUtil.Radius(target));
        }

        // position springs toward `to` instead of riding a direct line
        void Spring(Vector3 to, float smooth, float max, float dt)
        {
            // Adds the SmoothDamp step to rootMotion instead of setting the position, so the motor
            // still resolves collisions.
            Vector3 before = characterBody.corePosition;
            Vector3 next = Vector3.SmoothDamp(before, to, ref springVel, smooth, max, dt);
            characterMotor.rootMotion += next - before;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority || !characterMotor) return;
            float dt = GetDeltaTime();

            // Exponential smoothing: at dt 0.02 each tick closes about 14.8% of the gap (1 −
            // e^-0.16). Once the target dies, filtered stays at its last value.
            if (Alive) filtered = Vector3.Lerp(filtered, LeeSkillUtil.Core(target), 1f - Mathf.Exp(-8f * dt));

            // Movement comes only from rootMotion. Landed is exempt so the 6 m/s hop set in Land
            // survives.
            if (phase != Phase.Landed) characterMotor.velocity = Vector3.zero;
            if (characterDirection && phase != Phase.Dive) characterDirection.forward = facing;

            switch (phase)
            {
                case Phase.Dash:
                    // Offset from the body's core to the stand-off spot; it has no other use.
                    Vector3 to = Spot(0f) - characterBody.corePosition;
                    if (!Alive)
                    {
                        outer.SetNextStateToMain();
                        return;
                    }
                    // Launches when the core is within 1.5 m of the spot or once fixedAge reaches
                    // maxDash, which attack speed does not scale. The launch hits a 3 m sphere for
                    // coef 2 and throws enemies up at 26 m/s, stunned, and takes them off the
                    // knocked table.
                    if (to.magnitude < 1.5f || fixedAge >= maxDash)
                    {
                        foreach (HealthComponent hc in LeeSkillUtil.Launch(this,
                            LeeSkillUtil.Core(target), 3f, 2f, Vector3.up * launchUp,
                            LeeSkillUtil.Stun(DamageTypeCombo.GenericSpecial)))
                        {
                            LeeSkillUtil.Unmark(hc);
                        }
                        // Barrage and dive timing count from airStart, so dash time does not eat
                        // into the air phase.
                        phase = Phase.Air;
                        airStart = phaseStart = fixedAge;
                        LeeSkillUtil.PlayFitted(this, "FullBody, Override", Clip, ClipSeconds, duration, 0.05f);
                    }
                    else
                    {
                        // The step is capped at dashSpeed × dt (1.2 m at dt 0.02) and never
                        // overshoots the spot.
                        characterMotor.rootMotion += to.normalized * Mathf.Min(dashSpeed * dt, to.magnitude);
                    }
                    break;

                case Phase.Air:
                    {
                        float t = (fixedAge - airStart) / duration;
                        // Holds him 0.4 m above the spot with a 0.12 s smooth time and a 40 m/s
                        // cap.
                        Spring(Spot(0.4f), 0.12f, 40f, dt);

                        // reverse lotus only: the star-shaped barrage while up there
                        if (BarrageHits > 0 && t >= BarrageFrom && Alive)
                        {
                            float span = DiveAt - BarrageFrom;
                            // Hit k, counted from 0, falls at BarrageFrom + span × (k + 0.5) /
                            // BarrageHits. For the reverse lotus that is about 0.234 for the first
                            // hit and 0.716 for the eighth. The while loop fires every threshold
                            // passed in one tick, and the barrage stops early if the target dies.
                            while (hitsDone < BarrageHits && t >= BarrageFrom + span * (hitsDone + 0.5f) / BarrageHits)
                            {
                                hitsDone++;
                                // star, not a ring: every hit comes from a random direction around the body
                                Vector3 o = Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.up)
                                            * Vector3.forward * (1.6f + LeeSkillUtil.Radius(target));
                                // A random point on a ring of 1.6 m plus the target's radius
                                // around the smoothed target, between 0.6 m below and 0.8 m above
                                // it. The full offset goes into one tick's rootMotion, so he jumps
                                // there at once.
                                Vector3 toSpot = filtered + o
                                                 + Vector3.up * Random.Range(-0.6f, 0.8f) - characterBody.corePosition;
                                // flies to the spot from wherever the last hit left him
                                characterMotor.rootMotion += toSpot;
                                // Clears the spring's momentum so it does not carry on from before
                                // the jump.
                                springVel = Vector3.zero;
                                // Faces back toward the target from the side he appeared on.
                                facing = -new Vector3(o.x, 0f, o.z).normalized;
                                // Each barrage hit deals coef 1.4 with a small 4 m/s lift that
                                // keeps the target aloft.
                                LeeSkillUtil.HitOne(this, target, 1.4f, Vector3.up * 4f,
                                    LeeSkillUtil.Stun(DamageTypeCombo.GenericSpecial));
                            }
                        }
                        // At DiveAt the air phase ends even if barrage hits remain, because the
                        // dive takes over the phase.
                        if (t >= DiveAt)
                        {
                            phase = Phase.Dive;
                            phaseStart = fixedAge;
                            // The dive hit drives the target down at the speed he dives.
                            if (Alive) LeeSkillUtil.HitOne(this, target, 1f, Vector3.down * diveSpeed,
                                LeeSkillUtil.Stun(DamageTypeCombo.GenericSpecial));
                        }
                        break;
                    }

                case Phase.Dive:
                    {
                        // The step is capped at diveSpeed·dt (0.9 m at dt 0.02) and then forced to
                        // drop at least 60% of that (0.54 m), so he descends even when the target
                        // is above him.
                        Vector3 dive = Vector3.ClampMagnitude(Alive
                                ? filtered + Vector3.up * 0.8f - characterBody.corePosition
                                : Vector3.down,
                            diveSpeed * dt);
                        // always finishes downward
                        if (dive.y > -diveSpeed * dt * 0.6f) dive.y = -diveSpeed * dt * 0.6f;
                        // With a dead target the step points straight down.
                        characterMotor.rootMotion += dive;
                        // At 1080°/s the body turns 21.6° per tick at dt 0.02.
                        if (characterDirection) characterDirection.forward =
                            Quaternion.AngleAxis(spinDegPerSec * dt, Vector3.up) * characterDirection.forward;

                        // He lands on touching ground or after 1 s of diving, whichever comes
                        // first.
                        if (characterMotor.isGrounded || fixedAge - phaseStart > 1f) Land();
                        break;
                    }

                case Phase.Landed:
                    // Holds the landing for 0.35 s before returning to main.
                    if (fixedAge - phaseStart >= 0.35f) outer.SetNextStateToMain();
                    break;
            }

            // Timeout for any phase at duration + 2 s: 3.5 s for Front Lotus at attack speed 1.
            if (fixedAge > duration + 2f) outer.SetNextStateToMain();
        }

        /// <summary>
        /// Strikes a sphere of ImpactRadius centred 0.5 m above the feet for ImpactCoef (7 m and 12
        /// for Front, 8 m and 16 for Reverse). It throws enemies up at 6 m/s, stunned, spawns an
        /// effect scaled to the radius and sets his own velocity to 6 m/s up.
        /// </summary>
        void Land()
        {
            if (impacted) return;
            impacted = true;
            phase = Phase.Landed;
            phaseStart = fixedAge;

            Vector3 foot = characterBody.footPosition;
            LeeSkillUtil.Launch(this, foot + Vector3.up * 0.5f, ImpactRadius, ImpactCoef,
                Vector3.up * 6f, LeeSkillUtil.Stun(DamageTypeCombo.GenericSpecial));
            LeeFx.Impact(foot, ImpactRadius);
            characterMotor.velocity = Vector3.up * 6f;
            if (characterDirection) characterDirection.forward = facing;
        }

        public override void OnExit()
        {
            // leaving while airborne finishes in the falling pose
            if (isAuthority && characterMotor && !characterMotor.isGrounded)
            {
                // Set only on the authority and only when he is off the ground.
                SurvivorFramework.Ninja.NinjaBody n = GetComponent<SurvivorFramework.Ninja.NinjaBody>();
                if (n) n.fallPoseRequested = true;
            }
            base.OnExit();
        }

        /// <summary>
        /// Only death can interrupt the combo.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }
    }

    /// <summary>
    /// Has no barrage because it keeps the base defaults; at attack speed 1 the dive starts 0.825 s
    /// into the air phase.
    /// </summary>
    public class LeeFrontLotus : LeeLotusBase
    {
        protected override float Duration => 1.5f;
        protected override string Clip => "FrontLotus";
        protected override float ClipSeconds => 2.4f;       // plays once across the whole move
        protected override float DiveAt => 0.55f;
        protected override float ImpactCoef => 12f;
        protected override float ImpactRadius => 7f;
    }

    /// <summary>
    /// Eight barrage hits spread between 20% and 75% of the air phase, then a heavier and wider
    /// landing.
    /// </summary>
    public class LeeReverseLotus : LeeLotusBase
    {
        protected override float Duration => 2.4f;
        protected override string Clip => "ReverseLotus";
        /// <summary>
        /// The 4.03 s clip over the 2.4 s duration plays at about 1.68×.
        /// </summary>
        protected override float ClipSeconds => 4.0333333f;
        protected override float BarrageFrom => 0.2f;
        protected override int BarrageHits => 8;
        protected override float DiveAt => 0.75f;
        protected override float ImpactCoef => 16f;
        protected override float ImpactRadius => 8f;
    }

    // twenty punches fired outward through a fan, each one throwing fire bolts and hitting what's in front,
    // closed by one heavy push
    public class LeeMorningPeacock : BaseSkillState, ILeeTechnique
    {
        /// <summary>
        /// Duration is not scaled by attack speed, and neither is any timing derived from it.
        /// </summary>
        public static float duration = 3.2f;
        public static float reach = 4.5f;
        public static float radius = 4.5f;
        public static float coef = 1.1f;
        public static float fireCoef = 1.2f;
        public static float finalCoef = 8f;     // the open palm at the end
        public static float guardRadius = 3.5f;
        /// <summary>
        /// Punch k falls at fraction 0.13 + 0.8 × k / 19: the first at 0.416 s, the last at 2.976
        /// s, about 0.135 s apart.
        /// </summary>
        public static int hits = 20;

        // punches are spread evenly between these fractions of the move, then the final push
        public static float firstPunch = 0.13f;
        public static float lastPunch = 0.93f;
        /// <summary>
        /// The final push comes at 3.04 s, and the state ends at 3.2 s.
        /// </summary>
        public static float finalAt = 0.95f;
        // 12-slot fan offsets: X side to side, Y up and down
        static readonly float[] FanX = { -0.35f, 0.3f, -0.15f, 0.4f, -0.4f, 0.1f, 0.25f, -0.3f, 0.05f, -0.2f, 0.35f, -0.05f };
        /// <summary>
        /// Offsets along the aim-relative up axis, read with the same slot index as FanX.
        /// </summary>
        static readonly float[] FanY = {  0.10f, -0.05f, 0.2f, 0f, -0.1f, 0.15f, -0.15f, 0.05f, 0.22f, -0.08f, 0.12f, 0f };

        /// <summary>
        /// Number of punches already fired; each index is used once.
        /// </summary>
        int done;
        bool final;

        public override void OnEnter()
        {
            base.OnEnter();
            LeeSkillUtil.PlayFitted(this, "FullBody, Override", "MorningPeacock", 6.4333334f, duration, 0.05f);
            LeeTechFx.FireFists(characterBody, duration);
            // Set on entry and cleared in OnExit, so it lasts exactly as long as this state.
            LeeGuard.Of(gameObject).frontGuard = true;
        }

        public override void OnExit()
        {
            LeeGuard.Of(gameObject).frontGuard = false;
            base.OnExit();
        }

        Vector3 Front(float dist)
        {
            // Follows the full 3D aim, so the point can sit above or below the core.
            return characterBody.corePosition + GetAimRay().direction * dist;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            float t = fixedAge / duration;

            Vector3 fwd = GetAimRay().direction;
            // On the authority, stops movement and turns the body toward the flattened aim; an aim
            // near vertical leaves the facing unchanged.
            if (isAuthority && characterMotor)
            {
                characterMotor.velocity = Vector3.zero;
                Vector3 flat = new Vector3(fwd.x, 0f, fwd.z);
                if (characterDirection && flat.sqrMagnitude > 0.0001f) characterDirection.forward = flat.normalized;
            }

            ChildLocator loc = LeeTechFx.Locator(characterBody);
            // A side axis and an aim-relative up axis. With a vertical aim the cross product is
            // zero, so both become zero vectors and every punch goes straight along the aim.
            Vector3 e = Vector3.Cross(Vector3.up, fwd).normalized;
            Vector3 u = Vector3.Cross(fwd, e).normalized;

            // guard sweep out front for the whole press
            if (NetworkServer.active) LeeGuard.Of(gameObject).Sweep(guardRadius);

            // Runs on every instance so the bolts appear everywhere, while damage blasts stay on
            // the authority. Several punches can fire in one tick if a tick skips past several
            // thresholds.
            while (done < hits && t >= firstPunch + (lastPunch - firstPunch) * done / (hits - 1))
            {
                int o = done++;
                // starts from wherever the hand actually is at that instant
                Transform hand = loc ? loc.FindChild(o % 2 == 0 ? "HandR" : "HandL") : null;
                // Even punches start from HandR and odd ones from HandL; without a locator or
                // hand, the start is 1 m ahead of the core.
                Vector3 start = hand ? hand.position : characterBody.corePosition + fwd;
                // every punch drifts off a different amount, so it reads as a fan
                // The 12-slot fan repeats for punches 12 to 19.
                Vector3 a = (fwd + e * FanX[o % FanX.Length] + u * FanY[o % FanY.Length]).normalized;
                // each punch is a cluster of two shots out of the same hand
                foreach (float spread in new[] { -0.09f, 0.09f })
                {
                    // The two shots part by ±0.09 along the side axis and ±0.045 along the up
                    // axis.
                    Vector3 d = a + e * spread + u * (spread * 0.5f);
                    d = d.normalized;
                    // Each bolt spawns 0.4 m along its direction and deals damageStat × 1.2; crit
                    // is rolled only on the authority.
                    LeeFireball.Fire(start + d * 0.4f, d, gameObject, GetTeam(), damageStat * fireCoef,
                        isAuthority && RollCrit(), isAuthority);
                }
                // and the punch itself, aimed the same way so anything the fan passes through gets hit
                if (isAuthority)
                {
                    DamageTypeCombo punchType = DamageTypeCombo.GenericSpecial;
                    punchType.damageType |= DamageType.Freeze2s;
                    // Adds Freeze2s and hits a 4.5 m sphere centred 4.5 m ahead plus 0.5 m along
                    // the punch direction, for coef 1.1 and a 3 m/s push along the aim.
                    LeeSkillUtil.Launch(this, Front(reach) + a * 0.5f, radius, coef, fwd * 3f, punchType);
                }
            }

            if (!final && t >= finalAt)
            {
                final = true;
                // The final bolt deals three times the punch bolt's damage (3.6 × damageStat) and
                // flies straight along the aim.
                LeeFireball.Fire(characterBody.corePosition + fwd, fwd,
                    gameObject, GetTeam(), damageStat * fireCoef * 3, isAuthority && RollCrit(), isAuthority);
                if (isAuthority)
                {
                    DamageTypeCombo finalType = LeeSkillUtil.Stun(DamageTypeCombo.GenericSpecial);
                    finalType.damageType |= DamageType.Freeze2s;
                    // Stuns and freezes everything in a 5 m sphere for coef 8, throwing targets 22
                    // m/s forward and 5 m/s up.
                    LeeSkillUtil.Launch(this, Front(reach), radius + 0.5f, finalCoef, fwd * 22f + Vector3.up * 5f,
                        finalType);
                    LeeFx.Impact(Front(reach), 3f);
                }
            }

            if (isAuthority && t >= 1f)
            {
                // Only the authority ends the state, once the full duration has passed.
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }
    }

    // long-range charged shot: a shockwave out along the aim ray that stops at the first wall
    public class LeeDaytimeTiger : BaseSkillState, ILeeTechnique
    {
        public static float duration = 1.6f;
        /// <summary>
        /// Fires at 0.75 × 1.6 = 1.2 s; the ray reaches 40 m, and each sample hits a 4 m sphere for
        /// coef 20.
        /// </summary>
        public static float fireAt = 0.75f;
        public static float range = 40f;
        public static float radius = 4f;
        public static float coef = 20f;
        public static float push = 35f;

        /// <summary>
        /// fired guards the damage on the authority, and shown guards the visual, which runs on
        /// every instance.
        /// </summary>
        bool fired;
        bool shown;

        public override void OnEnter()
        {
            base.OnEnter();
            LeeSkillUtil.PlayFitted(this, "FullBody, Override", "DaytimeTiger", 4.0333333f, duration, 0.05f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // the visual plays on every client
            if (!shown && fixedAge >= duration * fireAt)
            {
                shown = true;
                // Starts 1 m ahead of the core, along the aim.
                LeeTechFx.AirCannon(characterBody.corePosition + GetAimRay().direction, GetAimRay().direction,
                    range, radius);
            }

            if (!isAuthority || !characterMotor) return;

            // From here on only the authority runs: it stops the body and faces the flattened aim,
            // and a near-vertical aim leaves the facing unchanged.
            characterMotor.velocity = Vector3.zero;
            Vector3 fwd = GetAimRay().direction;
            Vector3 flat = new Vector3(fwd.x, 0f, fwd.z);
            if (characterDirection && flat.sqrMagnitude > 0.0001f) characterDirection.forward = flat.normalized;

            if (!fired && fixedAge >= duration * fireAt)
            {
                fired = true;
                // Samples overlap, so this set keeps any enemy from being hit more than once.
                HashSet<HealthComponent> seen = new HashSet<HealthComponent>();
                Vector3 from = characterBody.corePosition + fwd;

                // Samples from 0 to 40 m in 2.4 m steps, 17 samples with no wall, each searching a
                // 4 m sphere.
                float d = 0f;
                while (d <= range)
                {
                    Vector3 at = from + fwd * d;
                    // A 0.5 m probe on the world layer, which ignores triggers. On contact it
                    // spawns an effect of scale 6 and stops, so nothing past the wall is searched.
                    if (Physics.CheckSphere(at, 0.5f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    {
                        LeeFx.Impact(at, radius * 1.5f);
                        break;
                    }

                    SphereSearch search = new SphereSearch
                    {
                        origin = at, radius = radius, mask = LayerIndex.entityPrecise.mask,
                        queryTriggerInteraction = QueryTriggerInteraction.UseGlobal
                    };
                    search.RefreshCandidates()
                        .FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(GetTeam()))
                        .FilterCandidatesByDistinctHurtBoxEntities();
                    foreach (HurtBox hurt in search.GetHurtBoxes())
                    {
                        if (!hurt || !hurt.healthComponent) continue;
                        if (!seen.Add(hurt.healthComponent)) continue;
                        // Pushes each enemy 35 m/s along the aim and 6 m/s up, stunned.
                        LeeSkillUtil.HitOne(this, hurt, coef, fwd * push + Vector3.up * 6f,
                            LeeSkillUtil.Stun(DamageTypeCombo.GenericSpecial));
                    }

                    // shockwave effects along the length
                    if (Mathf.Repeat(d, radius * 4.8f) < radius * 0.6f) LeeFx.Impact(at, radius * 0.7f);
                    // A trail effect shows on samples whose distance modulo 19.2 m falls below 2.4
                    // m, starting at d = 0, which is about one sample in eight.
                    d += radius * 0.6f;
                }

                characterMotor.velocity = -flat.normalized * 6f; // recoil off the shot
            }

            if (fixedAge >= duration)
            {
                // Returns to main after 1.6 s.
                outer.SetNextStateToMain();
            }
        }

        /// <summary>
        /// Only death can interrupt the charge.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }
    }
}
