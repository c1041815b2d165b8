using EntityStates;
using RockLeeMod.Modules;
using RockLeeMod.Survivors.Lee.Components;
using RoR2;
using SurvivorFramework.Ninja;
using SurvivorFramework.Movement;
using UnityEngine;
using UnityEngine.Networking;
using KinematicCharacterController;

namespace RockLeeMod.Survivors.Lee.SkillStates
{
    // Dodge - a short invulnerable slide (30 m/s for 0.4 s) along the move input, or
    // straight back without input, while the body keeps facing the aim direction.
    // A directional dodge animation (DodgeF/B/L/R) plays along the slide; on a wall
    // the slide runs along the surface instead.
    public class LeeDodge : BaseSkillState
    {
        /// <summary>
        /// 30 m/s for 0.4 s covers 12 m. With carry at 0.2, 6 m/s remains on exit.
        /// </summary>
        public static float speed = 30f;
        public static float duration = 0.4f;
        public static float hop = 4.5f;
        public static float carry = 0.2f;

        private Vector3 dir;
        private Vector3 face;
        private bool onSurface;
        private SurfaceWalker walker;

        public override void OnEnter()
        {
            base.OnEnter();

            var aim = GetAimRay().direction;
            aim.y = 0f;
            // A near-vertical aim falls back to the transform's forward.
            aim = aim.sqrMagnitude > 0.001f ? aim.normalized : transform.forward;
            var move = inputBank ? inputBank.moveVector : Vector3.zero;
            move.y = 0f;
            // no input: straight back out the way the body faces
            dir = move.sqrMagnitude > 0.01f ? move.normalized : -aim;
            // The facing is fixed at entry and reapplied each frame.
            face = aim;

            if (characterDirection)
            {
                characterDirection.forward = face;
            }

            // Pick the clip by the slide direction relative to the facing: whichever of the
            // forward-back or left-right axes is stronger wins.
            var forwardDot = Vector3.Dot(dir, aim);
            // Cross(up, aim) points to the right of the aim in Unity's axes, so a positive sideDot
            // is a rightward slide. Ties go to the forward and back clips.
            var sideDot = Vector3.Dot(dir, Vector3.Cross(Vector3.up, aim));
            if (Mathf.Abs(forwardDot) >= Mathf.Abs(sideDot))
            {
                if (forwardDot >= 0f)
                {
                    LeeSkillUtil.PlayFitted(this, "FullBody, Override", "DodgeF", 0.6f, duration, 0.05f);
                }
                else
                {
                    LeeSkillUtil.PlayFitted(this, "FullBody, Override", "DodgeB", 0.8f, duration, 0.05f);
                }
            }
            else
            {
                LeeSkillUtil.PlayFitted(this, "FullBody, Override", sideDot > 0f ? "DodgeR" : "DodgeL", 0.6666667f, duration, 0.05f);
            }

            walker = GetComponent<SurfaceWalker>();
            if (isAuthority && walker && walker.onWall)
            {
                // on a wall: slide along the surface at the same speed,
                // or push off it when there's no slide along it.
                var surface = walker.SurfaceVelocity(move, speed);
                // A slide with almost no part along the wall pushes off instead, using speed along
                // the normal plus hop upward.
                if (surface.sqrMagnitude > 0.01f)
                {
                    onSurface = true;
                    walker.Dash(surface, duration);
                    dir = surface.normalized;
                }
                else
                {
                    walker.Release(walker.surfaceNormal * speed + Vector3.up * hop);
                    dir = walker.surfaceNormal;
                }
            }
            else if (isAuthority && characterMotor)
            {
                // Ungrounding keeps the hop from being snapped back to the ground.
                this.characterMotor.Motor.ForceUnground(0.1f);

                // full speed from the first frame
                characterMotor.velocity = dir * speed + Vector3.up * hop;
            }

            // The buff is added on the server only, and the invincibility lasts exactly the dodge.
            if (NetworkServer.active)
            {
                // timed invulnerability for the length of the dodge
                characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, duration);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority) return;

            if (onSurface && walker)
            {
                // the wall dash owns the velocity until the surface gives out
                if (walker.onWall)
                {
                    walker.Tick(GetDeltaTime());
                }
                else
                {
                    onSurface = false;
                }
            }
            else if (characterMotor)
            {
                // hold the horizontal slide speed; only the upward part of the vertical
                // speed is kept, halved each frame.
                var v = characterMotor.velocity;
                var d = dir * speed;
                // Falling speed is clamped to zero. A rising 4.5 m/s drops to 2.25, then 1.125.
                characterMotor.velocity = new Vector3(d.x, Mathf.Max(0f, v.y * 0.5f), d.z);
                if (characterDirection)
                {
                    characterDirection.forward = face;
                }
            }

            if (fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            if (onSurface && walker)
            {
                walker.EndDash();
            }
            if (isAuthority && characterMotor)
            {
                // This is skipped while still on a wall, where the surface walker handles the
                // motion.
                if (!walker || !walker.onWall)
                {
                    // keep a share of the slide's momentum on the way out
                    var d = dir * speed * carry;
                    var v = characterMotor.velocity;
                    // Vertical speed is kept; only the horizontal part is replaced.
                    characterMotor.velocity = new Vector3(d.x, v.y, d.z);
                    if (!characterMotor.isGrounded)
                    {
                        var ninja = GetComponent<NinjaBody>();
                        if (ninja)
                        {
                            ninja.fallPoseRequested = true;
                        }
                    }
                    else
                    {
                        this.characterMotor.Motor.ForceUnground(0.1f);
                    }
                }
            }
            base.OnExit();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority() { return EntityStates.InterruptPriority.PrioritySkill; }
    }
}
