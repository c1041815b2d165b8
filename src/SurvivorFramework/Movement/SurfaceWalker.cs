using RoR2;
using UnityEngine;

namespace SurvivorFramework.Movement
{
    // Lets a body cling to and run along walls. The main state feeds it the move input each step;
    // a dash along the wall takes over the velocity until it ends or the wall gives out.
    public class SurfaceWalker : MonoBehaviour
    {
        // A wall within 0.6 m of the body's side holds it, a surface tilted more
        // than about 17 degrees from vertical is not a wall, and after a release the body needs
        // 0.3 s before it can stick again.
        private const float Reach = 0.6f;
        private const float MaxNormalY = 0.3f;
        private const float RegrabDelay = 0.3f;

        public bool onWall { get; private set; }
        public Vector3 surfaceNormal { get; private set; }

        private CharacterBody body;
        private CharacterMotor motor;
        private Vector3 dashVelocity;
        private float dashLeft;
        private float freeAt;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            motor = GetComponent<CharacterMotor>();
        }

        // Sticks to a wall ahead of or beside the moving body while airborne, then runs along it
        // at speed. Pushing away from the wall lets go.
        public void Run(Vector3 move, float speed)
        {
            move.y = 0f;
            if (!onWall)
            {
                if (motor.isGrounded || Time.time < freeAt || move.sqrMagnitude < 0.01f) return;
                var ahead = move.normalized;
                var side = Vector3.Cross(Vector3.up, ahead);
                if (!Probe(ahead, out var hit) && !Probe(side, out hit) && !Probe(-side, out hit)) return;
                Stick(hit.normal);
            }
            if (dashLeft > 0f) return;
            if (Vector3.Dot(move, surfaceNormal) > 0.5f)
            {
                Release(motor.velocity);
                return;
            }
            motor.velocity = SurfaceVelocity(move, speed);
        }

        // The input's part along the wall at the given speed; zero when it has next to no part
        // along it (pushing straight in) or there is no input.
        public Vector3 SurfaceVelocity(Vector3 move, float speed)
        {
            move.y = 0f;
            var along = Vector3.ProjectOnPlane(move, surfaceNormal);
            along.y = 0f;
            return move.sqrMagnitude > 0.0001f && along.sqrMagnitude > 0.04f * move.sqrMagnitude ? along.normalized * speed : Vector3.zero;
        }

        public void Dash(Vector3 velocity, float duration)
        {
            dashVelocity = velocity;
            dashLeft = duration;
        }

        public void Tick(float dt)
        {
            if (!onWall || dashLeft <= 0f) return;
            motor.velocity = dashVelocity;
            dashLeft -= dt;
        }

        public void EndDash() => dashLeft = 0f;

        // Lets go of the wall with the given velocity.
        public void Release(Vector3 velocity)
        {
            Drop();
            freeAt = Time.time + RegrabDelay;
            motor.velocity = velocity;
        }

        private void FixedUpdate()
        {
            if (!onWall) return;
            // Landing, or the wall ending beside the body, ends the hold.
            if (motor.isGrounded || !Probe(-surfaceNormal, out var hit)) Drop();
            else surfaceNormal = hit.normal;
        }

        private bool Probe(Vector3 dir, out RaycastHit hit)
        {
            return Physics.Raycast(body.corePosition, dir, out hit, body.radius + Reach, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                && Mathf.Abs(hit.normal.y) < MaxNormalY;
        }

        // Gravity is off while clinging, so the body holds its height on the wall.
        private void Stick(Vector3 normal)
        {
            onWall = true;
            surfaceNormal = normal;
            dashLeft = 0f;
            motor.useGravity = false;
            motor.velocity = Vector3.zero;
        }

        private void Drop()
        {
            onWall = false;
            dashLeft = 0f;
            motor.useGravity = true;
        }
    }
}
