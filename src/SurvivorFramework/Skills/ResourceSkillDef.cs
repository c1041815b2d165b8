using JetBrains.Annotations;
using RoR2;
using SurvivorFramework.Resources;

namespace SurvivorFramework.Skills
{
    // A skill that also costs resource from the body's pool: it is ready only while the pool can
    // pay resourceCost, and firing it pays. Without a pool only the stock rules apply.
    public class ResourceSkillDef : RoR2.Skills.SkillDef
    {
        public float resourceCost;

        private static ResourcePool Pool(GenericSkill skillSlot) => skillSlot.characterBody ? skillSlot.characterBody.GetComponent<ResourcePool>() : null;

        public override bool IsReady([NotNull] GenericSkill skillSlot)
        {
            var pool = Pool(skillSlot);
            return base.IsReady(skillSlot) && (!pool || pool.CanAfford(resourceCost));
        }

        public override void OnExecute([NotNull] GenericSkill skillSlot)
        {
            base.OnExecute(skillSlot);
            var pool = Pool(skillSlot);
            if (pool) pool.TrySpend(resourceCost);
        }
    }
}
