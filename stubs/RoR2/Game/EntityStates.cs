// Stand-in for the game's entity states: the state base classes, the character main, death and spawn states.
using System;
using RoR2;
using UnityEngine;

namespace EntityStates
{
    /// <summary>
    /// Entity states read their components fresh from the machine's object on every access, and the
    /// character main state reads inputs, moves, jumps and fires skills on every fixed step.
    /// </summary>
    public enum InterruptPriority { Any, Skill, PrioritySkill, Stun, Frozen, Death }

    public struct SerializableEntityStateType
    {
        // A public field, so the type survives prefab cloning.
        public Type stateType;
        public SerializableEntityStateType(Type stateType) { this.stateType = stateType; }
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge;

        // One host peer: every body has authority.
        public bool isAuthority => true;
        public GameObject gameObject => outer.gameObject;
        public Transform transform => outer.transform;
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public T GetComponent<T>() where T : Component => outer ? outer.GetComponent<T>() : null;

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() { fixedAge += Time.fixedDeltaTime; }
        public virtual void Update() { }
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
        public float GetDeltaTime() => Time.deltaTime;

        public Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;
        public Animator GetModelAnimator() => GetModelTransform() ? GetModelTransform().GetComponent<Animator>() : null;

        public void PlayCrossfade(string layerName, string animationStateName, float crossfadeDuration)
        {
            var animator = GetModelAnimator();
            if (animator) animator.CrossFadeInFixedTime(animationStateName, crossfadeDuration, animator.GetLayerIndex(layerName));
        }

        // No clip lengths exist here, so the rate parameter makes a one-second clip span the duration.
        public void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration)
        {
            var animator = GetModelAnimator();
            if (animator) animator.SetFloat(playbackRateParam, duration > 0f ? 1f / duration : 1f);
            PlayCrossfade(layerName, animationStateName, crossfadeDuration);
        }
    }

    public class BaseState : EntityState
    {
        public float damageStat, attackSpeedStat = 1f, critStat;
        public bool isGrounded => characterMotor && characterMotor.isGrounded;

        public override void OnEnter()
        {
            var body = characterBody;
            if (!body) return;
            damageStat = body.damage;
            attackSpeedStat = body.attackSpeed;
            critStat = body.crit;
        }

        /// <summary>
        /// If the body has no input bank this throws, whereas the game's BaseState falls back to a
        /// ray from the transform along its forward.
        /// </summary>
        public Ray GetAimRay() => inputBank.GetAimRay();
        public TeamIndex GetTeam() => teamComponent ? teamComponent.teamIndex : TeamIndex.None;
        /// <summary>
        /// The roll here ignores the master's luck, which the game's RollCrit passes into its crit
        /// check.
        /// </summary>
        public bool RollCrit() => UnityEngine.Random.Range(0f, 100f) < critStat;

        // The body keeps facing the aim for the duration.
        public void StartAimMode(float duration, bool snap)
        {
            // The snap argument is ignored here, while the game uses it to turn the model's aim at
            // once.
            if (characterBody) characterBody.SetAimTimer(duration);
        }
    }

    public class BaseSkillState : BaseState { }

    public class Idle : EntityState { }

    public class GenericCharacterMain : BaseState
    {
        // Without SprintAnyDirection, sprint needs the move input within this cosine of the aim.
        public static float sprintMinAimMoveDot = 0.7f;

        public Vector3 moveVector, aimDirection;
        public bool jumpInputReceived, sprintInputReceived;
        public bool hasCharacterMotor, hasCharacterBody, hasInputBank;
        public Animator modelAnimator;

        public override void OnEnter()
        {
            base.OnEnter();
            modelAnimator = GetModelAnimator();
            hasCharacterMotor = characterMotor;
            hasCharacterBody = characterBody;
            hasInputBank = inputBank;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority) return;
            GatherInputs();
            HandleMovements();
            PerformInputs();
        }

        public override void Update() { base.Update(); UpdateAnimationParameters(); }

        public virtual void GatherInputs()
        {
            if (!hasInputBank) return;
            var bank = inputBank;
            moveVector = bank.moveVector;
            aimDirection = bank.aimDirection;
            jumpInputReceived = bank.jump.justPressed;
            sprintInputReceived = bank.sprint.down;
        }

        // The body turns toward its move, or toward the aim while a skill keeps it aiming.
        public virtual void HandleMovements()
        {
            var flatAim = aimDirection;
            flatAim.y = 0f;
            if (hasCharacterMotor) characterMotor.moveDirection = moveVector;
            if (characterDirection) characterDirection.moveVector = hasCharacterBody && characterBody.aimTimer > 0f ? flatAim : moveVector;
            if (!hasCharacterBody) return;
            bool anyDirection = (characterBody.bodyFlags & CharacterBody.BodyFlags.SprintAnyDirection) != 0;
            bool forward = anyDirection || Vector3.Dot(flatAim.normalized, moveVector.normalized) >= sprintMinAimMoveDot;
            characterBody.isSprinting = sprintInputReceived && moveVector.sqrMagnitude > 0.01f && forward;
        }

        public virtual void PerformInputs()
        {
            ProcessJump();
            if (!skillLocator || !hasInputBank) return;
            var bank = inputBank;
            HandleSkill(skillLocator.primary, bank.skill1);
            HandleSkill(skillLocator.secondary, bank.skill2);
            HandleSkill(skillLocator.utility, bank.skill3);
            HandleSkill(skillLocator.special, bank.skill4);
        }

        public virtual void HandleSkill(GenericSkill skill, InputBankTest.ButtonState button)
        {
            if (skill && skill.skillDef && (skill.skillDef.mustKeyPress ? button.justPressed : button.down)) skill.ExecuteIfReady();
        }

        // A jump from the ground, or an air jump while the body has some left.
        public virtual void ProcessJump()
        {
            if (!jumpInputReceived || !hasCharacterMotor || !hasCharacterBody) return;
            var motor = characterMotor;
            if (!motor.isGrounded && motor.jumpCount >= characterBody.maxJumpCount) return;
            // Only the vertical speed is set here; the game's jump also adds horizontal speed and
            // plays its jump effects.
            motor.velocity.y = characterBody.jumpPower;
            motor.Motor.ForceUnground();
            motor.jumpCount++;
        }

        public virtual void UpdateAnimationParameters()
        {
            if (!modelAnimator) return;
            modelAnimator.SetBool("isMoving", moveVector.sqrMagnitude > 0.01f);
            modelAnimator.SetBool("isSprinting", hasCharacterBody && characterBody.isSprinting);
            modelAnimator.SetBool("isGrounded", isGrounded);
        }
    }

    public class GenericCharacterDeath : BaseState
    {
        public virtual bool shouldAutoDestroy => true;

        public override void OnEnter()
        {
            base.OnEnter();
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
            PlayDeathAnimation();
        }

        public virtual void PlayDeathAnimation(float crossfadeDuration = 0.1f) => PlayCrossfade("Body", "Death", crossfadeDuration);

        // The corpse goes a few seconds after death unless the state keeps it.
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (shouldAutoDestroy && fixedAge > 4f) UnityEngine.Object.Destroy(gameObject);
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    public class SpawnTeleporterState : BaseState { }
}
