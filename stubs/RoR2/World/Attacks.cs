// Stand-in for the game's hit finding: LayerIndex, BlastAttack, OverlapAttack, BullseyeSearch and SphereSearch.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => new LayerMask { value = 1 << intVal };

        public static readonly LayerIndex projectile = new LayerIndex { intVal = 8 };
        public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 14 };
    }

    public enum AttackerFiltering { NeverHitSelf }

    public class BlastAttack
    {
        /// <summary>
        /// Only None exists here, so every body in the radius takes the full baseDamage; the game
        /// also offers falloff models that lower damage toward the edge of the blast.
        /// </summary>
        public enum FalloffModel { None }

        public GameObject attacker, inflictor;
        public TeamIndex teamIndex;
        public Vector3 position, bonusForce;
        public float radius, baseDamage, baseForce, procCoefficient = 1f;
        public bool crit, canRejectForce = true;
        public FalloffModel falloffModel;
        public DamageTypeCombo damageType;
        /// <summary>
        /// This field is never read in this stub, and CanHit always leaves the attacker out; in the
        /// game the attacker filtering decides whether the blast may hit its own attacker.
        /// </summary>
        public AttackerFiltering attackerFiltering;

        // Living bodies of other teams are hit; an attacker never hits itself.
        internal static bool CanHit(TeamIndex attackerTeam, GameObject attacker, HurtBox victim)
        {
            return victim && victim.healthComponent && victim.healthComponent.alive && victim.healthComponent.gameObject != attacker
                && (attackerTeam == TeamIndex.None || victim.teamIndex != attackerTeam);
        }

        // Each body inside the radius is hit once, pushed away from the centre by baseForce plus bonusForce.
        public void Fire()
        {
            var hurtBoxes = new SphereSearch { origin = position, radius = radius, mask = LayerIndex.entityPrecise.mask }
                .RefreshCandidates().FilterCandidatesByDistinctHurtBoxEntities().GetHurtBoxes();
            foreach (HurtBox hb in hurtBoxes)
            {
                if (!CanHit(teamIndex, attacker, hb)) continue;
                Vector3 away = hb.healthComponent.transform.position - position;
                hb.healthComponent.TakeDamage(new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = baseDamage, crit = crit, position = hb.transform.position,
                    force = (away.sqrMagnitude > 1e-6f ? away.normalized * baseForce : Vector3.zero) + bonusForce,
                    procCoefficient = procCoefficient, damageType = damageType, canRejectForce = canRejectForce
                });
            }
        }
    }

    public class OverlapAttack
    {
        public GameObject attacker, inflictor;
        public TeamIndex teamIndex;
        public Vector3 forceVector;
        public float pushAwayForce, damage = 1f, procCoefficient = 1f;
        public bool isCrit;
        public HitBoxGroup hitBoxGroup;
        public DamageTypeCombo damageType;
        private readonly List<HealthComponent> ignoredHealthComponentList = new List<HealthComponent>();

        // Each hit box's transform is a box; an enemy found in any of them is hit once per attack.
        public bool Fire()
        {
            if (!hitBoxGroup) return false;
            var hits = new List<HurtBox>();
            foreach (HitBox box in hitBoxGroup.hitBoxes)
            {
                if (!box || !box.gameObject.activeInHierarchy) continue;
                Transform t = box.transform;
                foreach (Collider c in Physics.OverlapBox(t.position, t.lossyScale * 0.5f, t.rotation, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.UseGlobal))
                {
                    HurtBox hb = c ? c.GetComponent<HurtBox>() : null;
                    if (!BlastAttack.CanHit(teamIndex, attacker, hb) || ignoredHealthComponentList.Contains(hb.healthComponent)) continue;
                    ignoredHealthComponentList.Add(hb.healthComponent);
                    hits.Add(hb);
                }
            }
            foreach (HurtBox hb in hits)
            {
                Vector3 away = attacker ? hb.healthComponent.transform.position - attacker.transform.position : Vector3.zero;
                hb.healthComponent.TakeDamage(new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = damage, crit = isCrit, position = hb.transform.position,
                    force = forceVector + (away.sqrMagnitude > 1e-6f ? away.normalized * pushAwayForce : Vector3.zero),
                    procCoefficient = procCoefficient, damageType = damageType
                });
            }
            return hits.Count > 0;
        }
    }

    public class BullseyeSearch
    {
        /// <summary>
        /// Fewer modes than the game, which can also sort by angle alone.
        /// </summary>
        public enum SortMode { None, Distance, DistanceAndAngle }

        public TeamMask teamMaskFilter = TeamMask.all;
        public bool filterByLoS = true;
        public Vector3 searchOrigin, searchDirection;
        public SortMode sortMode = SortMode.Distance;
        public float maxDistanceFilter = float.PositiveInfinity, maxAngleFilter = 180f;
        private readonly List<GameObject> excluded = new List<GameObject>();
        private List<KeyValuePair<HurtBox, float>> candidates = new List<KeyValuePair<HurtBox, float>>();

        // Candidates are the main hurt boxes of living bodies of the wanted teams whose cores are inside
        // the distance and the cone, and in sight when filterByLoS; each carries its sort key.
        public void RefreshCandidates()
        {
            candidates.Clear();
            Vector3 dir = searchDirection.sqrMagnitude > 1e-8f ? searchDirection.normalized : Vector3.zero;
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                HurtBox hb = body.mainHurtBox;
                if (!hb || !hb.healthComponent || !hb.healthComponent.alive || !teamMaskFilter.HasTeam(TeamComponent.GetObjectTeam(body.gameObject))) continue;
                Vector3 to = body.corePosition - searchOrigin;
                float dist = to.magnitude;
                if (dist > maxDistanceFilter) continue;
                float dot = dist > 1e-4f && dir.sqrMagnitude > 0f ? Vector3.Dot(dir, to * (1f / dist)) : 1f;
                if (MathF.Acos(Mathf.Clamp(dot, -1f, 1f)) * 180f / MathF.PI > maxAngleFilter) continue;
                if (filterByLoS && dist > 1e-4f && Physics.Raycast(searchOrigin, to * (1f / dist), out RaycastHit _, dist, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) continue;
                // Straight ahead counts at its distance, sideways twice it, behind three times.
                float key = sortMode == SortMode.Distance ? dist : sortMode == SortMode.DistanceAndAngle ? dist * (2f - dot) : 0f;
                candidates.Add(new KeyValuePair<HurtBox, float>(hb, key));
            }
            candidates = candidates.OrderBy(c => c.Value).ToList();
        }

        public void FilterOutGameObject(GameObject gameObject) => excluded.Add(gameObject);
        public IEnumerable<HurtBox> GetResults() => candidates.Select(c => c.Key).Where(h => h && !excluded.Contains(h.healthComponent.gameObject));
    }

    public class SphereSearch
    {
        public Vector3 origin;
        public float radius;
        public LayerMask mask;
        public QueryTriggerInteraction queryTriggerInteraction;
        private List<HurtBox> candidates = new List<HurtBox>();

        public SphereSearch RefreshCandidates()
        {
            candidates = Physics.OverlapSphere(origin, radius, mask, queryTriggerInteraction)
                .Select(c => c ? c.GetComponent<HurtBox>() : null).Where(h => h).ToList();
            return this;
        }

        public SphereSearch FilterCandidatesByHurtBoxTeam(TeamMask mask)
        {
            candidates = candidates.Where(h => mask.HasTeam(h.teamIndex)).ToList();
            return this;
        }

        public SphereSearch FilterCandidatesByDistinctHurtBoxEntities()
        {
            candidates = candidates.Where(h => h.healthComponent).GroupBy(h => h.healthComponent).Select(g => g.First()).ToList();
            return this;
        }

        public HurtBox[] GetHurtBoxes() => candidates.ToArray();
    }
}
