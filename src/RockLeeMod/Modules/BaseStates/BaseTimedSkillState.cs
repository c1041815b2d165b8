/*
 * Base state for skills whose effect runs over a window of the state's duration. OnEnter scales
 * the base duration by attack speed and turns the start and end percentages into seconds.
 * FixedUpdate then calls OnCastEnter once, OnCastFixedUpdate on every tick inside the window, and
 * OnCastExit once at the window's end, and it returns to the main state once fixedAge passes the
 * duration. Update calls OnCastUpdate on frames where the last tick was firing. The two empty
 * example subclasses show a windowed setup and a delayed one.
 */
using EntityStates;

namespace RockLeeMod.Modules.BaseStates
{
    /// <summary>Timed skill: fires over a window of its duration instead of one fixed moment,
    /// with optional per-frame hooks while inside it.</summary>
    public abstract class BaseTimedSkillState : BaseSkillState
    {
        public abstract float TimedBaseDuration { get; }
        public abstract float TimedBaseCastStartPercentTime { get; }
        public virtual float TimedBaseCastEndPercentTime => 1f;

        protected float duration;
        protected float castStartTime;
        protected float castEndTime;

        protected bool hasFired = false;
        protected bool isFiring = false;
        protected bool hasExited = false;

        public override void OnEnter()
        {
            InitDurationValues();

            base.OnEnter();
        }

        /// <summary>
        /// Example: a base duration of 1.5 at attack speed 1.5 gives a duration of 1.0 s, and
        /// percentages of 0.2 and 0.9 give a window from 0.2 s to 0.9 s.
        /// </summary>
        protected virtual void InitDurationValues()
        {
            this.duration = TimedBaseDuration / this.attackSpeedStat;
            this.castStartTime = TimedBaseCastStartPercentTime * this.duration;
            this.castEndTime = TimedBaseCastEndPercentTime * this.duration;
        }

        protected virtual void OnCastEnter()
        {

        }

        protected virtual void OnCastFixedUpdate()
        {

        }

        protected virtual void OnCastUpdate()
        {

        }

        protected virtual void OnCastExit()
        {

        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            bool hasReachedCastStart = base.fixedAge >= castStartTime;
            bool hasReachedCastEnd = base.fixedAge >= castEndTime;


            isFiring = false;

            // The second clause still fires once when start and end are both passed on the same
            // tick, as happens when the start equals the end or the window is shorter than one
            // tick. On that first tick, OnCastFixedUpdate runs before OnCastEnter.
            if ((hasReachedCastStart && !hasReachedCastEnd) || (hasReachedCastStart && hasReachedCastEnd && !hasFired))
            {
                isFiring = true;
                OnCastFixedUpdate();

                if (!hasFired)
                {
                    OnCastEnter();
                    hasFired = true;
                }
            }

            if (hasReachedCastEnd && !hasExited)
            {
                hasExited = true;
                OnCastExit();
            }

            if (base.fixedAge > duration)
            {
                outer.SetNextStateToMain();
                return;
            }
        }

        public override void Update()
        {
            base.Update();

            if (isFiring)
            {
                OnCastUpdate();
            }
        }
    }

    public class ExampleTimedSkillState : BaseTimedSkillState
    {
        public override float TimedBaseDuration => 1.5f;
        public override float TimedBaseCastStartPercentTime => .2f;
        public override float TimedBaseCastEndPercentTime => .9f;

        protected override void OnCastEnter()
        {

        }

        protected override void OnCastFixedUpdate()
        {

        }

        protected override void OnCastExit()
        {

        }
    }

    public class ExampleDelayedSkillState : BaseTimedSkillState
    {
        public override float TimedBaseDuration => 1.5f;
        public override float TimedBaseCastStartPercentTime => .2f;

        protected override void OnCastEnter()
        {

        }
    }
}
