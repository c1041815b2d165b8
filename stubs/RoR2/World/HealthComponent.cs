// Stand-in for the game's damage: HealthComponent, DamageInfo and its types, death, and the stun and freeze states.
using System;
using EntityStates;
using UnityEngine;

namespace RoR2
{
    [Flags]
    public enum DamageType : ulong
    {
        /// <summary>
        /// BypassBlock, FallDamage and DoT are carried but never read in this stub, which has no
        /// block chance for BypassBlock to get past as the game does.
        /// </summary>
        Generic = 0, NonLethal = 1, BypassArmor = 2, Stun1s = 4, Freeze2s = 8, IgniteOnHit = 16, FallDamage = 32, DoT = 64, BypassBlock = 128
    }

    public struct DamageTypeCombo
    {
        public DamageType damageType;

        // In the game these four differ only in the skill slot they name as the source, which nothing here reads.
        public static DamageTypeCombo GenericPrimary => DamageType.Generic;
        public static DamageTypeCombo GenericSecondary => DamageType.Generic;
        public static DamageTypeCombo GenericUtility => DamageType.Generic;
        public static DamageTypeCombo GenericSpecial => DamageType.Generic;
        public static implicit operator DamageTypeCombo(DamageType t) => new DamageTypeCombo { damageType = t };
        public static DamageTypeCombo operator |(DamageTypeCombo c, DamageType t) => c.damageType | t;
    }

    public class DamageInfo
    {
        public float damage, procCoefficient = 1f;
        public bool crit, rejected, canRejectForce = true;
        public GameObject attacker, inflictor;
        public Vector3 position, force;
        public DamageTypeCombo damageType;
    }

    public class DamageReport
    {
        public CharacterBody attackerBody, victimBody;
        public HealthComponent victim;
        public float damageDealt;
        public DamageInfo damageInfo;
    }

    public class GlobalEventManager : MonoBehaviour
    {
        public static event Action<DamageReport> onServerDamageDealt;

        internal static void ServerDamageDealt(DamageReport report) => onServerDamageDealt?.Invoke(report);
    }

    public class HealthComponent : MonoBehaviour
    {
        public const float BurnSeconds = 4f, BurnTick = 0.5f;

        public float health;
        private bool wasAlive;
        private float burnLeft, burnTimer, burnDps;
        private GameObject burnAttacker;

        public CharacterBody body => GetComponent<CharacterBody>();
        public bool alive => health > 0f;
        public float fullHealth => body.maxHealth;
        /// <summary>
        /// There is no shield in this stub, so this equals full health; in the game it also adds
        /// the full shield.
        /// </summary>
        public float fullCombinedHealth => fullHealth;

        public void TakeDamage(DamageInfo damageInfo) => On.RoR2.HealthComponent.Invoke(TakeDamageProcess, this, damageInfo);

        private void TakeDamageProcess(HealthComponent self, DamageInfo info)
        {
            CharacterBody b = body;
            if (b.HasBuff(RoR2Content.Buffs.HiddenInvincibility)) info.rejected = true;
            if (!alive || info.rejected) return;
            DamageType type = info.damageType.damageType;
            float amount = info.damage * (info.crit ? 2f : 1f);
            // Armor as in the game: 100 armor halves the damage, negative armor raises it.
            float armor = (type & DamageType.BypassArmor) == 0 ? b.armor : 0f;
            amount *= armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
            if ((type & DamageType.NonLethal) != 0 && amount >= health) amount = Mathf.Max(0f, health - 1f);
            health = Mathf.Max(0f, health - amount);

            b.characterMotor.ApplyForce(info.force, !info.canRejectForce);
            SetStateOnHurt s = GetComponent<SetStateOnHurt>();
            if (alive && s && (type & DamageType.Freeze2s) != 0) s.SetFrozen(2f);
            else if (alive && s && (type & DamageType.Stun1s) != 0) s.SetStun(1f);
            if (alive && (type & DamageType.IgniteOnHit) != 0)
            {
                // The burn deals half the hit's damage again over its duration.
                burnDps = Mathf.Max(burnLeft > 0f ? burnDps : 0f, 0.5f * amount / BurnSeconds);
                burnLeft = BurnSeconds;
                burnAttacker = info.attacker;
                b.AddTimedBuff(RoR2Content.Buffs.OnFire, BurnSeconds);
            }
            GlobalEventManager.ServerDamageDealt(new DamageReport
            {
                attackerBody = info.attacker ? info.attacker.GetComponent<CharacterBody>() : null,
                victim = this, victimBody = b, damageDealt = amount, damageInfo = info
            });
            CheckDeath();
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            if (alive) health = Mathf.Min(fullHealth, health + body.regen * dt);
            if (alive && burnLeft > 0f)
            {
                burnLeft -= dt;
                burnTimer += dt;
                if (burnTimer >= BurnTick)
                {
                    burnTimer -= BurnTick;
                    TakeDamage(new DamageInfo
                    {
                        damage = burnDps * BurnTick, attacker = burnAttacker, position = transform.position,
                        procCoefficient = 0f, damageType = DamageType.DoT
                    });
                }
            }
            CheckDeath();
        }

        // Death is noticed once, however health reached zero.
        private void CheckDeath()
        {
            if (alive) wasAlive = true;
            else if (wasAlive)
            {
                wasAlive = false;
                burnLeft = 0f;
                CharacterDeathBehavior death = GetComponent<CharacterDeathBehavior>();
                if (death) death.OnDeath();
            }
        }
    }

    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public SerializableEntityStateType deathState;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];

        // The death state goes on the death machine ("Body" when unset), the idle machines idle, and the
        // hurt boxes stop taking hits.
        public void OnDeath()
        {
            EntityStateMachine main = deathStateMachine ? deathStateMachine : EntityStateMachine.FindByCustomName(gameObject, "Body");
            foreach (EntityStateMachine m in idleStateMachine)
            {
                if (m) m.SetNextState(new Idle());
            }
            // Set at once, so no state queued later this step can take its place.
            EntityState state = EntityStateCatalog.InstantiateState(deathState);
            if (main && state != null) main.SetState(state);
            foreach (HurtBox hb in GetComponentsInChildren<HurtBox>())
            {
                Collider c = hb.GetComponent<Collider>();
                if (c) c.enabled = false;
            }
        }
    }

    public class SetStateOnHurt : MonoBehaviour
    {
        /// <summary>
        /// The game's class has canBeStunned and canBeFrozen switches that can refuse these states;
        /// here any body with this component can be stunned or frozen.
        /// </summary>
        public EntityStateMachine targetStateMachine;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];

        public void SetStun(float duration) => Enter(new StunState { stunDuration = duration }, InterruptPriority.Stun);
        public void SetFrozen(float duration) => Enter(new FrozenState { stunDuration = duration }, InterruptPriority.Frozen);

        // Only a state that this priority may interrupt is replaced ("Body" when unset); the idle
        // machines idle then.
        private void Enter(EntityState state, InterruptPriority priority)
        {
            EntityStateMachine target = targetStateMachine ? targetStateMachine : EntityStateMachine.FindByCustomName(gameObject, "Body");
            if (!target || !target.SetInterruptState(state, priority)) return;
            foreach (EntityStateMachine m in idleStateMachine)
            {
                if (m) m.SetNextState(new Idle());
            }
        }
    }
}

namespace EntityStates
{
    public class StunState : BaseState
    {
        public float stunDuration = 1f;

        // The body stands still: no sprint, no walking.
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (characterBody) characterBody.isSprinting = false;
            if (characterMotor) characterMotor.moveDirection = UnityEngine.Vector3.zero;
            if (fixedAge >= stunDuration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }

    // A stun that also holds the model's animation still.
    public class FrozenState : StunState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            if (GetModelAnimator()) GetModelAnimator().speed = 0f;
        }

        public override void OnExit()
        {
            if (GetModelAnimator()) GetModelAnimator().speed = 1f;
            base.OnExit();
        }
    }
}
