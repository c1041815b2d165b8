/*
 * Supplies Lee's item display rules; the override adds none, so the given rule list is left
 * unchanged.
 */
using RockLeeMod.Modules.Characters;
using RoR2;
using UnityEngine;

namespace RockLeeMod.Survivors.Lee
{
    public class LeeItemDisplays : ItemDisplaysBase
    {
        protected override void SetItemDisplayRules(System.Collections.Generic.List<ItemDisplayRuleSet.KeyAssetRuleGroup> itemDisplayRules)
        {
        }
    }
}
