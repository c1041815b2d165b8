// Stand-in for the game's character body: stats, buffs and the body's component references.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public class CharacterBody : MonoBehaviour
    {
        [Flags]
        public enum BodyFlags { IgnoreFallDamage = 1, SprintAnyDirection = 2 }

        public static readonly List<CharacterBody> readOnlyInstancesList = new List<CharacterBody>();
        // Stand-in extra: lets the host print each buff stack gained or lost.
        public static event Action<CharacterBody, BuffDef, bool> onBuffChanged;

        public string baseNameToken, subtitleNameToken;
        public Texture portraitIcon;
        public Color bodyColor = Color.white;
        public GameObject _defaultCrosshairPrefab, preferredPodPrefab;
        public EntityStates.SerializableEntityStateType preferredInitialStateType;
        public BodyFlags bodyFlags;
        public GameObject masterObject;
        public float level = 1f;
        public float baseMaxHealth = 100f, levelMaxHealth = 30f, baseRegen = 1f, levelRegen = 0.2f;
        public float baseDamage = 12f, levelDamage = 2.4f, baseMoveSpeed = 7f, baseAttackSpeed = 1f, baseArmor, baseCrit = 1f;
        public float baseJumpPower = 15f, baseAcceleration = 80f, sprintingSpeedMultiplier = 1.45f;
        public int baseJumpCount = 1;
        public bool isSprinting;

        // Computed by RecalculateStats.
        public float maxHealth, regen, damage, moveSpeed, attackSpeed, armor, crit, jumpPower, acceleration, aimTimer;
        public int maxJumpCount;

        public bool isPlayerControlled => masterObject && masterObject.GetComponent<PlayerCharacterMasterController>();
        /// <summary>
        /// Fixed at true here, so every body acts as if this process owns it; in the game this
        /// depends on network authority.
        /// </summary>
        public bool hasEffectiveAuthority => true;
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public Rigidbody rigidbody => GetComponent<Rigidbody>();
        public HurtBoxGroup hurtBoxGroup => modelLocator && modelLocator.modelTransform ? modelLocator.modelTransform.GetComponent<HurtBoxGroup>() : null;
        public HurtBox mainHurtBox => hurtBoxGroup ? hurtBoxGroup.mainHurtBox : null;

        // The body's transform sits at the centre of its capsule, as in the game.
        private CapsuleCollider Capsule => GetComponent<CapsuleCollider>();
        public float radius => Capsule.radius;
        public Vector3 corePosition => transform.position;
        public Vector3 footPosition => transform.position + Capsule.center + Vector3.down * (Capsule.height * 0.5f);

        // One entry per buff stack; each timed stack keeps its own clock.
        private readonly List<BuffDef> buffStacks = new List<BuffDef>();
        private sealed class TimedBuff { public BuffDef buff; public float left; }
        private readonly List<TimedBuff> timedBuffs = new List<TimedBuff>();
        private bool statsDirty = true, started;

        private void OnEnable() => readOnlyInstancesList.Add(this);
        private void OnDisable() => readOnlyInstancesList.Remove(this);

        private void Start()
        {
            RecalculateStats();
            started = true;
            if (healthComponent) healthComponent.health = maxHealth;
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            aimTimer = Mathf.Max(0f, aimTimer - dt);
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                if ((timedBuffs[i].left -= dt) > 0f) continue;
                BuffDef b = timedBuffs[i].buff;
                timedBuffs.RemoveAt(i);
                RemoveBuff(b);
            }
            if (statsDirty) RecalculateStats();
        }

        public void SetAimTimer(float duration) => aimTimer = duration;
        public bool HasBuff(BuffDef buffDef) => buffDef && buffStacks.Contains(buffDef);
        public int GetBuffCount(BuffDef buffDef) => buffStacks.Count(b => b == buffDef);

        // A non-stacking buff holds one stack at most.
        public void AddBuff(BuffDef buffDef)
        {
            if (!buffDef || (!buffDef.canStack && HasBuff(buffDef))) return;
            buffStacks.Add(buffDef);
            statsDirty = true;
            onBuffChanged?.Invoke(this, buffDef, true);
        }

        public void RemoveBuff(BuffDef buffDef)
        {
            if (!buffStacks.Remove(buffDef)) return;
            statsDirty = true;
            onBuffChanged?.Invoke(this, buffDef, false);
        }

        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            if (!buffDef) return;
            // A non-stacking buff only has its clock raised to the longer duration.
            TimedBuff held = buffDef.canStack ? null : timedBuffs.Find(t => t.buff == buffDef);
            if (held != null) held.left = Mathf.Max(held.left, duration);
            if (held != null || (!buffDef.canStack && HasBuff(buffDef))) return;
            timedBuffs.Add(new TimedBuff { buff = buffDef, left = duration });
            AddBuff(buffDef);
        }

        public void RecalculateStats()
        {
            statsDirty = false;
            // Only four of the hook's values are read below; whatever handlers add to health,
            // regen, armor, crit, jump power or acceleration is dropped, while R2API applies those
            // as well.
            var args = new R2API.RecalculateStatsAPI.StatHookEventArgs();
            R2API.RecalculateStatsAPI.Raise(this, args);
            float l = level - 1f;
            float oldMax = maxHealth;
            maxHealth = baseMaxHealth + levelMaxHealth * l;
            regen = baseRegen + levelRegen * l;
            damage = (baseDamage + levelDamage * l) * (1f + args.damageMultAdd);
            moveSpeed = baseMoveSpeed * (1f + args.moveSpeedMultAdd) / (1f + args.moveSpeedReductionMultAdd);
            attackSpeed = baseAttackSpeed * (1f + args.attackSpeedMultAdd);
            armor = baseArmor;
            crit = baseCrit;
            jumpPower = baseJumpPower;
            maxJumpCount = baseJumpCount;
            acceleration = baseAcceleration;
            // A raised maximum is added to the current health, as in the game.
            HealthComponent hc = healthComponent;
            if (started && hc && hc.alive) hc.health = Mathf.Min(maxHealth, hc.health + Mathf.Max(0f, maxHealth - oldMax));
        }
    }

    public class BuffDef : ScriptableObject
    {
        public Color buffColor = Color.white;
        public bool canStack, isDebuff, isHidden;
        public Sprite iconSprite;
    }

    public class RoR2Content
    {
        public static class Buffs
        {
            public static BuffDef HiddenInvincibility = Make("bdHiddenInvincibility", false);
            /// <summary>
            /// Buffs change no stat in this stub's RecalculateStats, so Slow50 does not slow a body
            /// as it does in the game; only HiddenInvincibility is read, by HealthComponent.
            /// </summary>
            public static BuffDef Slow50 = Make("bdSlow50", true);
            public static BuffDef OnFire = Make("bdOnFire", true);

            private static BuffDef Make(string name, bool isDebuff)
            {
                BuffDef b = ScriptableObject.CreateInstance<BuffDef>();
                b.name = name;
                b.isDebuff = isDebuff;
                return b;
            }
        }
    }
}
