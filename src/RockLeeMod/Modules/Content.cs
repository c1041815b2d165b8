/*
 * Gathers the mod's content into one static pack and hands it to the game's content loader. The
 * helpers here create buff and effect defs and record state types. ContentPacks adds itself to the
 * loader's providers in Initialize. When the loader asks, it copies the whole pack into the output
 * once, so anything added after GenerateContentPackAsync runs is not loaded.
 */
using System;
using System.Collections;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;

namespace RockLeeMod.Modules
{
    // Everything the mod creates is collected in this pack, which the game loads through
    // ContentPacks: bodies, masters, survivors, skills, buffs, effects and states.
    public static class Content
    {
        /// <summary>
        /// Prefabs and Skills add their bodies, masters, skill defs and families to this same pack.
        /// </summary>
        internal static readonly ContentPack contentPack = new ContentPack();

        public static void AddEntityState(Type stateType)
        {
            contentPack.entityStateTypes.Add(new[] { stateType });
        }

        public static BuffDef CreateAndAddBuff(string buffName, Sprite buffIcon, Color buffColor, bool canStack, bool isDebuff)
        {
            BuffDef buffDef = ScriptableObject.CreateInstance<BuffDef>();
            buffDef.name = buffName;
            buffDef.buffColor = buffColor;
            buffDef.canStack = canStack;
            buffDef.isDebuff = isDebuff;
            buffDef.iconSprite = buffIcon;
            contentPack.buffDefs.Add(new[] { buffDef });
            return buffDef;
        }

        // EffectManager only spawns prefabs that the effect catalogue holds.
        public static void CreateAndAddEffectDef(GameObject effectPrefab)
        {
            contentPack.effectDefs.Add(new[] { new EffectDef(effectPrefab) });
        }
    }

    public class ContentPacks : IContentPackProvider
    {
        public string identifier => RockLeePlugin.MODUID;

        public void Initialize()
        {
            // Without this subscription the provider is never asked for its pack. Call Initialize
            // only once: each call adds another subscription, and the pack would then be offered
            // again.
            ContentManager.collectContentPackProviders += addContentPackProvider => addContentPackProvider(this);
        }

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            yield break;
        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            ContentPack.Copy(Content.contentPack, args.output);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            yield break;
        }
    }
}
