using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace RockLeeMod.Modules.Characters
{
    // The rule set is built even when a survivor adds no rules, so the model always has one.
    public abstract class ItemDisplaysBase
    {
        public void SetItemDisplays(CharacterModel characterModel)
        {
            var itemDisplayRules = new List<ItemDisplayRuleSet.KeyAssetRuleGroup>();
            SetItemDisplayRules(itemDisplayRules);

            ItemDisplayRuleSet ruleSet = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            ruleSet.keyAssetRuleGroups = itemDisplayRules.ToArray();
            characterModel.itemDisplayRuleSet = ruleSet;
        }

        protected abstract void SetItemDisplayRules(List<ItemDisplayRuleSet.KeyAssetRuleGroup> itemDisplayRules);
    }
}
