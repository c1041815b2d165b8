using JetBrains.Annotations;
using RoR2;
using SurvivorFramework.Resources;

namespace SurvivorFramework.Skills
{
    // A skill that also costs resource from the body's pool: it is ready only while the pool can
    // pay resourceCost, and firing it pays.
    public class ResourceSkillDef : RoR2.Skills.SkillDef
    {
        public float resourceCost;

        private static ResourcePool Pool(GenericSkill skillSlot) => skillSlot.characterBody.GetComponent<ResourcePool>();

        public override bool IsReady([NotNull] GenericSkill skillSlot)
        {
            return base.IsReady(skillSlot) && Pool(skillSlot).CanAfford(resourceCost);
        }

        public override void OnExecute([NotNull] GenericSkill skillSlot)
        {
            base.OnExecute(skillSlot);
            Pool(skillSlot).TrySpend(resourceCost);
        }
    }
}
