/*
 * Registers each entity state this survivor uses with the content module: two shared ninja states
 * from the framework, then thirteen states of its own.
 */
using RockLeeMod.Modules;
using RockLeeMod.Survivors.Lee.SkillStates;
using SurvivorFramework.Ninja;

namespace RockLeeMod.Survivors.Lee
{
    public static class LeeStates
    {
        public static void Init()
        {
            Content.AddEntityState(typeof(NinjaMain));
            Content.AddEntityState(typeof(NinjaSpawnSmoke));
            Content.AddEntityState(typeof(LeeCombo));
            // LeeComboSkillDef pushes this state as an interrupt when a press made while sprinting
            // on a surface starts the dashing kick.
            Content.AddEntityState(typeof(LeeDashAttack));
            Content.AddEntityState(typeof(LeeAirChase));
            Content.AddEntityState(typeof(LeeDeath));
            Content.AddEntityState(typeof(LeeDodge));
            Content.AddEntityState(typeof(LeeFrontLotus));
            Content.AddEntityState(typeof(LeeReverseLotus));
            Content.AddEntityState(typeof(LeeMorningPeacock));
            Content.AddEntityState(typeof(LeeDaytimeTiger));
            Content.AddEntityState(typeof(LeeNightMoth));
            Content.AddEntityState(typeof(LeeHurricane));
            Content.AddEntityState(typeof(LeeDancingLeaf));
            Content.AddEntityState(typeof(LeeDynamicEntry));
        }
    }
}
