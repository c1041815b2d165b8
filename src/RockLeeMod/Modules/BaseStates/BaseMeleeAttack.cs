using System;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace RockLeeMod.Modules.BaseStates
{
    // A melee swing: an overlap attack on a hit box group of the model, fired over a window of
    // the swing. A subclass sets the fields below before it calls base.OnEnter.
    public class BaseMeleeAttack : BaseSkillState, SteppedSkillDef.IStepSetter
    {
        protected int swingIndex;

        protected string hitboxGroupName;
        protected DamageTypeCombo damageType;
        protected float damageCoefficient;
        protected float procCoefficient;
        protected float pushForce;
        protected Vector3 bonusForce;

        // The window and the early exit are shares of the duration, so they scale with it.
        protected float baseDuration;
        protected float attackStartPercentTime;
        protected float attackEndPercentTime;
        protected float earlyExitPercentTime;

        protected float hitStopDuration;
        protected float hitHopVelocity;
        // Camera kick and swing effect; nothing here applies them.
        protected float attackRecoil;
        protected string muzzleString;
        protected string playbackRateParam;

        // Seconds into the swing. It stands still during hit stop, and the window waits with it.
        protected float stopwatch;
        protected float duration;

        private OverlapAttack attack;
        private Animator animator;
        private bool hasFired;
        private bool hasHopped;
        private bool inHitPause;
        private float hitPauseTimer;
        private Vector3 storedVelocity;
        private float storedPlaybackRate;

        public void SetStep(int i)
        {
            swingIndex = i;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            animator = GetModelAnimator();
            StartAimMode(0.5f + duration, false);

            // The animation is fitted to the duration, so it plays once that is known.
            PlayAttackAnimation();

            attack = new OverlapAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = damageCoefficient * damageStat,
                damageType = damageType,
                procCoefficient = procCoefficient,
                pushAwayForce = pushForce,
                forceVector = bonusForce,
                isCrit = RollCrit(),
                hitBoxGroup = Array.Find(GetModelTransform().GetComponents<HitBoxGroup>(), group => group.groupName == hitboxGroupName)
            };
        }

        protected virtual void PlayAttackAnimation()
        {
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (inHitPause)
            {
                hitPauseTimer -= GetDeltaTime();
                if (hitPauseTimer <= 0f) RemoveHitStop();
                else if (characterMotor) characterMotor.velocity = Vector3.zero;
            }
            if (!inHitPause) stopwatch += GetDeltaTime();

            // A window shorter than a step still fires once, on the step that passes it. The
            // overlap remembers whom it hit, so firing it every step hits each foe once.
            bool started = stopwatch >= duration * attackStartPercentTime;
            bool ended = stopwatch >= duration * attackEndPercentTime;
            if (started && (!ended || !hasFired))
            {
                hasFired = true;
                if (isAuthority && attack.Fire()) OnHitEnemyAuthority();
            }

            if (isAuthority && stopwatch >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        private void OnHitEnemyAuthority()
        {
            // An airborne hit bounces the body up once per swing, which keeps an air string up.
            if (!hasHopped && characterMotor && !isGrounded && hitHopVelocity > 0f)
            {
                characterMotor.Motor.ForceUnground();
                Vector3 velocity = characterMotor.velocity;
                characterMotor.velocity = new Vector3(velocity.x, Mathf.Max(velocity.y, hitHopVelocity), velocity.z);
                hasHopped = true;
            }

            // Hit stop freezes the body and the swing's animation for a moment on impact.
            if (!inHitPause && hitStopDuration > 0f)
            {
                if (characterMotor) storedVelocity = characterMotor.velocity;
                if (animator)
                {
                    storedPlaybackRate = animator.GetFloat(playbackRateParam);
                    animator.SetFloat(playbackRateParam, 0f);
                }
                hitPauseTimer = hitStopDuration / attackSpeedStat;
                inHitPause = true;
            }
        }

        private void RemoveHitStop()
        {
            if (characterMotor) characterMotor.velocity = storedVelocity;
            if (animator) animator.SetFloat(playbackRateParam, storedPlaybackRate);
            inHitPause = false;
        }

        // A state not yet entered reads 0 >= 0 and gives Any, so a skill def may replace a swing
        // it has just queued.
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return stopwatch >= duration * earlyExitPercentTime ? InterruptPriority.Any : InterruptPriority.Skill;
        }

        // Also runs for a swing whose OnEnter handed over before setting anything up; only a
        // running hit stop needs undoing.
        public override void OnExit()
        {
            if (inHitPause) RemoveHitStop();
            base.OnExit();
        }
    }
}
