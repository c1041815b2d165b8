using EntityStates;
using RoR2;
using SurvivorFramework.Movement;
using UnityEngine;

namespace SurvivorFramework.Ninja
{
    // The Body machine's main state: the game's main state plus sprinting in any direction,
    // wall-running, a charged ground jump and the fall pose.
    public class NinjaMain : GenericCharacterMain
    {
        // Holding jump 0.5 s on the ground gives the full charge, which jumps with
        // 60% more upward speed; a primary strike keeps 40% of the movement; a wall jump pushes
        // 10 m/s away from the wall.
        private const float ChargeJumpSeconds = 0.5f;
        private const float ChargeJumpBonus = 0.6f;
        private const float PrimarySlow = 0.4f;
        private const float WallJumpPush = 10f;

        private NinjaBody ninja;
        private SurfaceWalker walker;
        private EntityStateMachine weapon;
        private float jumpHeld = -1f;   // below zero while no ground jump is being charged
        private float jumpBonus;
        private bool wasOnWall;

        private EntityState WeaponState => weapon ? weapon.state : null;

        private bool OwnsFullBody => ninja.settings.ownsFullBody(WeaponState);

        public override void OnEnter()
        {
            base.OnEnter();
            ninja = GetComponent<NinjaBody>();
            walker = GetComponent<SurfaceWalker>();
            weapon = EntityStateMachine.FindByCustomName(gameObject, "Weapon");
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!ninja.fallPoseRequested) return;
            ninja.fallPoseRequested = false;
            if (!OwnsFullBody && characterMotor && !characterMotor.isGrounded) PlayCrossfade("Body", "Fall", 0.1f);
        }

        public override void GatherInputs()
        {
            base.GatherInputs();
            if (ninja.settings.primarySlowActive(WeaponState)) moveVector *= PrimarySlow;
            if (!isAuthority || !inputBank || !characterMotor) return;
            // On the ground the jump waits for the release, so the longer it is held the higher
            // it goes. In the air (and on walls) it fires on the press as usual.
            if (characterMotor.isGrounded && !walker.onWall)
            {
                if (inputBank.jump.down)
                {
                    if (jumpHeld < 0f)
                    {
                        jumpHeld = 0f;
                        if (!OwnsFullBody) PlayCrossfade("Body", "JumpCharge", 0.1f);
                    }
                    jumpHeld += GetDeltaTime();
                    jumpInputReceived = false;
                    return;
                }
                if (jumpHeld >= 0f)
                {
                    jumpInputReceived = true;
                    jumpBonus = ChargeJumpBonus * Mathf.Clamp01(jumpHeld / ChargeJumpSeconds);
                }
            }
            jumpHeld = -1f;
        }

        public override void HandleMovements()
        {
            base.HandleMovements();
            if (!isAuthority || !characterMotor || !characterBody) return;
            // Sprint follows the sprint input in any direction the body moves, and not during a
            // primary attack.
            bool attacking = ninja.settings.isPrimaryAttack(WeaponState);
            characterBody.isSprinting = sprintInputReceived && moveVector.sqrMagnitude > 0.01f && !attacking;
            walker.Run(moveVector, characterMotor.walkSpeed);
            if (walker.onWall)
            {
                // The motor aims at the same run along the wall instead of into it.
                characterMotor.moveDirection = walker.SurfaceVelocity(moveVector, 1f);
                if (!wasOnWall && !OwnsFullBody) PlayCrossfade("Body", "WallRun", 0.1f);
            }
            wasOnWall = walker.onWall;
        }

        public override void ProcessJump()
        {
            if (!jumpInputReceived || !characterMotor || !characterBody)
            {
                base.ProcessJump();
                return;
            }
            // A jump from a wall pushes off it and leaves the air jumps.
            if (walker.onWall)
            {
                walker.Release(walker.surfaceNormal * WallJumpPush + Vector3.up * characterBody.jumpPower);
                characterMotor.jumpCount = 1;
                jumpInputReceived = false;
                return;
            }
            int before = characterMotor.jumpCount;
            base.ProcessJump();
            if (characterMotor.jumpCount > before && jumpBonus > 0f)
            {
                var v = characterMotor.velocity;
                characterMotor.velocity = new Vector3(v.x, v.y * (1f + jumpBonus), v.z);
            }
            jumpBonus = 0f;
        }

        public override void UpdateAnimationParameters()
        {
            // A weapon state that owns the full body animates it alone.
            if (!OwnsFullBody) base.UpdateAnimationParameters();
        }
    }

    // The Body machine's spawn state: the body arrives in a puff of smoke, then takes control.
    public class NinjaSpawnSmoke : BaseState
    {
        // Half a second in the puff before the main state.
        private const float Duration = 0.5f;

        public override void OnEnter()
        {
            base.OnEnter();
            var smoke = GetComponent<NinjaBody>().settings.spawnSmoke;
            // Played on this peer only, so no peer sees it twice. The smoke is missing without its
            // material.
            if (smoke)
            {
                EffectManager.SpawnEffect(smoke, new EffectData { origin = characterBody.corePosition, scale = 1f }, false);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= Duration && isAuthority) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
