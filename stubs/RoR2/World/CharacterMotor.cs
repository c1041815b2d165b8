// Stand-in for the game's movement: CharacterMotor with its kinematic motor, CharacterDirection and InputBankTest.
using System;
using KinematicCharacterController;
using UnityEngine;

namespace RoR2
{
    public class CharacterMotor : MonoBehaviour
    {
        public const float Gravity = -30f;
        // Landing faster than this hurts, unless the body ignores fall damage.
        public const float SafeFallSpeed = 38f;

        public Vector3 velocity, rootMotion, moveDirection;
        public float mass = 100f, airControl = 0.25f;
        public bool useGravity = true;
        public int jumpCount;
        public Run.FixedTimeStamp lastGroundedTime;

        private KinematicCharacterMotor motor;
        public KinematicCharacterMotor Motor => motor ?? (motor = new KinematicCharacterMotor(this));
        public bool isGrounded => Motor.grounded;
        public CharacterBody body => GetComponent<CharacterBody>();
        public float walkSpeed => body.moveSpeed * (body.isSprinting ? body.sprintingSpeedMultiplier : 1f);

        public void ApplyForce(Vector3 force, bool alwaysApply)
        {
            if (mass <= 0f) return;
            velocity += force * (1f / mass);
            if (velocity.y > 0f) Motor.ForceUnground(0.1f);
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            bool grounded = isGrounded;
            // Walking pulls the horizontal velocity toward the wanted speed; in the air only partly.
            float accel = body.acceleration * (grounded ? 1f : airControl);
            Vector3 flat = new Vector3(velocity.x, 0f, velocity.z);
            Vector3 want = new Vector3(moveDirection.x, 0f, moveDirection.z) * walkSpeed;
            Vector3 diff = want - flat;
            flat = diff.magnitude <= accel * dt ? want : flat + diff.normalized * (accel * dt);
            velocity = new Vector3(flat.x, velocity.y, flat.z);
            if (!grounded && useGravity) velocity.y += Gravity * dt;
            if (grounded && velocity.y < 0f) velocity.y = 0f;

            Vector3 fallVelocity = velocity;
            Motor.Move(velocity * dt + rootMotion);
            rootMotion = Vector3.zero;

            if (isGrounded)
            {
                lastGroundedTime = Run.FixedTimeStamp.now;
                if (!grounded) Landed(fallVelocity);
            }
        }

        private void Landed(Vector3 impact)
        {
            jumpCount = 0;
            CharacterBody b = body;
            float speed = -impact.y;
            if (speed <= SafeFallSpeed || (b.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) != 0) return;
            // The share of full health lost grows with the speed above the safe limit; a fall never kills.
            b.healthComponent.TakeDamage(new DamageInfo
            {
                damage = b.healthComponent.fullHealth * Mathf.Min(0.9f, (speed - SafeFallSpeed) / 40f), position = b.footPosition,
                damageType = DamageType.FallDamage | DamageType.NonLethal | DamageType.BypassArmor
            });
        }
    }

    // Facing is a yaw that turns toward the move vector and is applied to the model base.
    public class CharacterDirection : MonoBehaviour
    {
        private const float Deg = MathF.PI / 180f, TurnSpeed = 720f;
        public Vector3 moveVector;
        private float yaw;

        public Vector3 forward
        {
            get => new Vector3(MathF.Sin(yaw * Deg), 0f, MathF.Cos(yaw * Deg));
            set
            {
                if (value.x * value.x + value.z * value.z > 1e-8f) yaw = MathF.Atan2(value.x, value.z) / Deg;
                Apply();
            }
        }

        private void Update()
        {
            Vector3 v = moveVector;
            if (v.x * v.x + v.z * v.z > 1e-6f)
            {
                float delta = ((MathF.Atan2(v.x, v.z) / Deg - yaw) % 360f + 540f) % 360f - 180f;
                float step = TurnSpeed * Time.deltaTime;
                yaw += Mathf.Abs(delta) <= step ? delta : Math.Sign(delta) * step;
            }
            Apply();
        }

        private void Apply() => GetComponent<ModelLocator>().modelBaseTransform.rotation = Quaternion.AngleAxis(yaw, Vector3.up);
    }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down, wasDown;
            public bool justPressed => down && !wasDown;
            public void PushState(bool newState) { wasDown = down; down = newState; }
        }

        public Vector3 moveVector;
        public ButtonState skill1, skill2, skill3, skill4, jump, sprint;
        private Vector3 _aimDirection = Vector3.forward;

        public Vector3 aimDirection { get => _aimDirection; set => _aimDirection = value.normalized; }
        public Vector3 aimOrigin => GetComponent<CharacterBody>() ? GetComponent<CharacterBody>().corePosition : transform.position;

        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }
}

namespace KinematicCharacterController
{
    // The body's shape is taken as the box around its capsule. It moves axis by axis against the world
    // layer, so it stops on the ground and against walls.
    public class KinematicCharacterMotor
    {
        private const float Skin = 0.01f, Probe = 0.06f;
        private readonly RoR2.CharacterMotor owner;
        private float ungroundUntil;
        internal bool grounded;

        public KinematicCharacterMotor(RoR2.CharacterMotor owner) { this.owner = owner; }

        private Transform transform => owner.transform;
        public void SetPosition(Vector3 position, bool bypassInterpolation = true) => transform.position = position;

        public void ForceUnground(float time = 0.1f)
        {
            ungroundUntil = Time.time + time;
            grounded = false;
        }

        // With bodies, other characters' capsules (layer 0) block too, as the game's bodies do not
        // pass through each other.
        private bool Blocked(Vector3 position, bool bodies = false)
        {
            CapsuleCollider c = owner.GetComponent<CapsuleCollider>();
            float r = c.radius, h = Mathf.Max(c.height, 2f * r);
            var half = new Vector3(r - Skin, h * 0.5f - Skin, r - Skin);
            foreach (Collider hit in Physics.OverlapBox(position + c.center, half, Quaternion.identity, RoR2.LayerIndex.world.mask | (bodies ? 1 : 0), QueryTriggerInteraction.Ignore))
                if (hit.gameObject.layer != 0 || (hit.gameObject != owner.gameObject && hit.GetComponent<RoR2.CharacterBody>())) return true;
            return false;
        }

        // Moves by delta, first lifting the body out of any world box it was put into. Each blocked axis
        // stops at the contact and loses its velocity.
        internal void Move(Vector3 delta)
        {
            Vector3 p = transform.position;
            for (int i = 0; i < 40 && Blocked(p); i++) p.y += 0.1f;
            int steps = Math.Max(1, (int)MathF.Ceiling(delta.magnitude / 0.3f));
            Vector3 part = delta * (1f / steps);
            for (int s = 0; s < steps; s++)
            {
                p = Axis(p, new Vector3(part.x, 0f, 0f), 0);
                p = Axis(p, new Vector3(0f, 0f, part.z), 2);
                p = Axis(p, new Vector3(0f, part.y, 0f), 1);
            }
            transform.position = p;
            grounded = Time.time >= ungroundUntil && owner.velocity.y <= 0.01f && Blocked(p + Vector3.down * Probe);
        }

        private Vector3 Axis(Vector3 p, Vector3 step, int axis)
        {
            // Bodies block sideways moves only, and not one that starts inside a body already.
            bool bodies = axis != 1 && !Blocked(p, true);
            if (step.sqrMagnitude < 1e-12f || !Blocked(p + step, bodies)) return p + step;
            float lo = 0f, hi = 1f;
            for (int i = 0; i < 8; i++)
            {
                float m = (lo + hi) * 0.5f;
                if (Blocked(p + step * m, bodies)) hi = m;
                else lo = m;
            }
            Vector3 v = owner.velocity;
            if (axis == 0) v.x = 0f;
            else if (axis == 2) v.z = 0f;
            else if (v.y * step.y > 0f) v.y = 0f;
            owner.velocity = v;
            return p + step * lo;
        }
    }
}
