// Stand-in for the game's content loading: content packs, their providers, the catalogues, languages and the load event.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.ContentManagement
{
    public class NamedAssetCollection<T> : IEnumerable<T>
    {
        private readonly List<T> assets = new();
        public void Add(params T[] newAssets) => assets.AddRange(newAssets);
        public IEnumerator<T> GetEnumerator() => assets.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => assets.GetEnumerator();
    }

    public class ContentPack
    {
        public readonly NamedAssetCollection<GameObject> bodyPrefabs = new(), masterPrefabs = new();
        public readonly NamedAssetCollection<SurvivorDef> survivorDefs = new();
        public readonly NamedAssetCollection<SkillDef> skillDefs = new();
        public readonly NamedAssetCollection<SkillFamily> skillFamilies = new();
        public readonly NamedAssetCollection<BuffDef> buffDefs = new();
        public readonly NamedAssetCollection<EffectDef> effectDefs = new();
        public readonly NamedAssetCollection<Type> entityStateTypes = new();

        public static void Copy(ContentPack src, ContentPack dest)
        {
            dest.bodyPrefabs.Add(src.bodyPrefabs.ToArray());
            dest.masterPrefabs.Add(src.masterPrefabs.ToArray());
            dest.survivorDefs.Add(src.survivorDefs.ToArray());
            dest.skillDefs.Add(src.skillDefs.ToArray());
            dest.skillFamilies.Add(src.skillFamilies.ToArray());
            dest.buffDefs.Add(src.buffDefs.ToArray());
            dest.effectDefs.Add(src.effectDefs.ToArray());
            dest.entityStateTypes.Add(src.entityStateTypes.ToArray());
        }
    }

    public class LoadStaticContentAsyncArgs { }
    public class FinalizeAsyncArgs { }
    public class GetContentPackAsyncArgs { public ContentPack output = new(); }

    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);

        public static event Action<AddContentPackProviderDelegate> collectContentPackProviders;

        // The host's load: each provider runs its three steps, the catalogues fill, then onLoad fires.
        public static void LoadContent()
        {
            var providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(providers.Add);
            var packs = new List<ContentPack>();
            foreach (var provider in providers)
            {
                var args = new GetContentPackAsyncArgs();
                Drain(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
                Drain(provider.GenerateContentPackAsync(args));
                Drain(provider.FinalizeAsync(new FinalizeAsyncArgs()));
                packs.Add(args.output);
            }
            // Only these six catalogues are filled, as plain arrays. Body prefabs and skill
            // families reach none, and no def gets a catalogue index, unlike the game's
            // catalogues, which number every entry.
            MasterCatalog.masterPrefabs = packs.SelectMany(p => p.masterPrefabs).ToArray();
            SurvivorCatalog.allSurvivorDefs = packs.SelectMany(p => p.survivorDefs).ToArray();
            SkillCatalog.allSkillDefs = packs.SelectMany(p => p.skillDefs).ToArray();
            BuffCatalog.buffDefs = packs.SelectMany(p => p.buffDefs).ToArray();
            EffectCatalog.effectDefs = packs.SelectMany(p => p.effectDefs).ToArray();
            EntityStateCatalog.stateTypes = packs.SelectMany(p => p.entityStateTypes).ToArray();
            RoR2Application.onLoad?.Invoke();
        }

        // The coroutines run to their end at once.
        private static void Drain(IEnumerator routine)
        {
            while (routine.MoveNext()) { }
        }
    }
}

namespace RoR2
{
    public class SurvivorDef : ScriptableObject
    {
        public string cachedName, displayNameToken, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public GameObject bodyPrefab, displayPrefab;
        public Color primaryColor;
        public float desiredSortPosition;
        public UnlockableDef unlockableDef;
    }

    public static class MasterCatalog
    {
        public static GameObject[] masterPrefabs = new GameObject[0];
        public static GameObject FindMasterPrefab(string name) => masterPrefabs.FirstOrDefault(m => m.name == name);
    }

    public static class SurvivorCatalog { public static SurvivorDef[] allSurvivorDefs = new SurvivorDef[0]; }
    public static class BuffCatalog { public static BuffDef[] buffDefs = new BuffDef[0]; }
    public static class EffectCatalog { public static EffectDef[] effectDefs = new EffectDef[0]; }

    public static class SkillCatalog { public static SkillDef[] allSkillDefs = new SkillDef[0]; }

    public static class EntityStateCatalog
    {
        public static Type[] stateTypes = new Type[0];
        public static EntityState InstantiateState(SerializableEntityStateType type) => type.stateType == null ? null : (EntityState)Activator.CreateInstance(type.stateType);
    }

    public static class RoR2Application { public static Action onLoad; }

    public static class Language
    {
        internal static readonly Dictionary<string, string> strings = new();
        public static string GetString(string token) => token != null && strings.TryGetValue(token, out var text) ? text : token;
    }
}
