/*
 * Makes a skill ready only while an enemy sits in a cone around the aim ray, on top of the base
 * readiness checks. OnAssigned gives each slot its own Data, which caches the last answer. IsReady
 * reruns the search at most once per 0.1 s and returns the cached answer in between.
 */
using JetBrains.Annotations;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace RockLeeMod.Survivors.Lee
{
    // Only usable (and cast) while a target sits in the set cone, the SkillDef-level IsReady gating.
    public class LeeTargetedSkillDef : SkillDef
    {
        /// <summary>
        /// These are the cone limits for the search: the maximum distance from the aim origin, and
        /// the maximum angle off the aim direction.
        /// </summary>
        public float range = 25f;
        public float angle = 25f;

        private class Data : BaseSkillInstanceData
        {
            public float nextCheck;
            public bool hasTarget;
        }

        public override BaseSkillInstanceData OnAssigned([NotNull] GenericSkill skillSlot)
        {
            return new Data();
        }

        public override bool IsReady([NotNull] GenericSkill skillSlot)
        {
            if (!base.IsReady(skillSlot))
            {
                return false;
            }
            var data = skillSlot.skillInstanceData as Data;
            var body = skillSlot.characterBody;
            // With no instance data, body or input bank, no search can run, so base readiness
            // alone decides.
            if (data is null || !body || !body.inputBank)
            {
                return true;
            }
            if (Time.time >= data.nextCheck)
            {
                data.nextCheck = Time.time + 0.1f;
                var aim = body.inputBank.GetAimRay();
                var search = new BullseyeSearch
                {
                    teamMaskFilter = TeamMask.GetEnemyTeams(body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player),
                    filterByLoS = true,
                    searchOrigin = aim.origin,
                    searchDirection = aim.direction,
                    sortMode = BullseyeSearch.SortMode.None,
                    maxDistanceFilter = range,
                    maxAngleFilter = angle,
                };
                search.RefreshCandidates();
                search.FilterOutGameObject(body.gameObject);
                data.hasTarget = false;
                // Only whether any result exists matters, so the loop stops at the first one.
                foreach (var hurtBox in search.GetResults())
                {
                    data.hasTarget = true;
                    break;
                }
            }
            return data.hasTarget;
        }
    }
}
