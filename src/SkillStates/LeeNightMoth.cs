using EntityStates;
using RockLeeMod.Survivors.Lee.Components;
using SurvivorFramework.Forms;
using System.Collections.Generic;
using RoR2;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.Networking;

namespace RockLeeMod.Survivors.Lee.SkillStates
{
    // Night Moth: Lee crouches invulnerable, then surges along the aimed direction, passing
    // through and cutting every enemy in his path, and closes his gates when it ends.
    public class LeeNightMoth : BaseSkillState, ILeeTechnique
    {
        /// <summary>
        /// The 3.8 s clip is fitted into 1.6 s. The surge runs from 0.21 × 1.6 ≈ 0.34 s to 0.81 ×
        /// 1.6 ≈ 1.29 s, so it lasts about 0.95 s and covers roughly 42 × 0.95 ≈ 40 units.
        /// </summary>
        public static float duration = 1.6f;
        public static float speed = 42f;                  // travel speed during the surge
        public static float radius = 3.5f;                // radius of the sweep along the path
        public static float coef = 150f;
        public static float push = 40f;                   // knockback along the travel direction
        public static float maxHealthBonus = 0.4f;        // extra damage as a share of the target's full health
        private const float ClipSeconds = 3.8f;
        private const float LaunchAt = 0.21052632f;       // normalized time the surge starts
        private const float KickEnd = 0.80701756f;        // normalized time the surge ends
        private Vector3 dir;
        private bool launched;
        private bool spent;
        private readonly HashSet<HealthComponent> hit = new HashSet<HealthComponent>();

        public override void OnEnter()
        {
            base.OnEnter();
            dir = GetAimRay().direction;
            LeeSkillUtil.PlayFitted(this, "FullBody, Override", "NightGuy", ClipSeconds, duration, 0.05f);
            // The buff is granted only on the server and lasts 0.2 s past the move, so it does not
            // lapse just before the state ends.
            if (NetworkServer.active) characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, duration + 0.2f);
            LeeGuard.Of(gameObject).invulnerable = true;   // invulnerable for the whole move
            LeeNightGuyFx.Spawn(characterBody, duration, duration * LaunchAt);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            float t = fixedAge / duration;
            // This runs before the authority check, so the launch impact effect plays on every
            // copy, not only the owner's.
            if (!launched && t >= LaunchAt) { launched = true; LeeFx.Impact(characterBody.footPosition, 4f); }
            if (!isAuthority || !characterMotor) return;
            // Velocity is zeroed every tick until the surge ends, so all travel comes from root motion
            // and the carry-through set after it is kept.
            if (!spent) characterMotor.velocity = Vector3.zero;
            if (characterDirection) characterDirection.forward = new Vector3(dir.x, 0f, dir.z).normalized;
            // Until launch the direction keeps following the aim; from launch on it is locked.
            if (!launched) { dir = GetAimRay().direction; return; }

            if (t < KickEnd)
            {
                // Level or downward aims are ungrounded, so the surge is not held to the floor.
                if (characterMotor.isGrounded && dir.y < 0.05f) characterMotor.Motor.ForceUnground();
                characterMotor.rootMotion += dir * speed * GetDeltaTime();
                // Each enemy he passes through is hit once.
                var s = new SphereSearch { origin = characterBody.corePosition + dir, radius = radius, mask = LayerIndex.entityPrecise.mask, queryTriggerInteraction = QueryTriggerInteraction.UseGlobal };
                // Distinct-entity filtering stops several hurtboxes of one enemy from counting
                // twice in a tick. The hit set limits each enemy to one hit for the whole move.
                s.RefreshCandidates().FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(GetTeam())).FilterCandidatesByDistinctHurtBoxEntities();
                foreach (var h in s.GetHurtBoxes())
                    if (h && h.healthComponent && hit.Add(h.healthComponent))
                    {
                        // The bonus is passed as a flat amount: a target with 2000 full health
                        // takes 0.4 × 2000 = 800 extra.
                        LeeSkillUtil.HitOne(this, h, coef, dir * push + Vector3.up * 8f, LeeSkillUtil.Stun(DamageTypeCombo.GenericSpecial), h.healthComponent.fullCombinedHealth * maxHealthBonus);
                        LeeFx.Impact(h.transform.position, 5f);
                    }
            }
            else
            {
                if (!spent)
                {
                    // This block runs only on the first tick after the surge.
                    spent = true;
                    // 42 × 0.25 = 10.5 units per second of carry.
                    characterMotor.velocity = dir * speed * 0.25f;   // a short carry-through after the surge
                    var forms = GetComponent<FormController>();      // the move closes the gates
                    if (forms) forms.Request(LeeGateTechnique.None);
                }
                if (t >= 1f) outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            // The guard flag is cleared on every exit, including interrupts.
            LeeGuard.Of(gameObject).invulnerable = false;
            // Interrupted before the end: still close the gates.
            if (!spent && isAuthority)
            {
                var forms = GetComponent<FormController>();
                if (forms) forms.Request(LeeGateTechnique.None);
            }
            base.OnExit();
        }

        /// <summary>
        /// Only death can interrupt the move, so a normal run always reaches the gate-closing
        /// branch.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
