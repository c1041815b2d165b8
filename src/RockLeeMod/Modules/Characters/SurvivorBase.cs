using R2API;
using RoR2;
using UnityEngine;

namespace RockLeeMod.Modules.Characters
{
    // A survivor describes itself through these members; InitializeCharacter builds the body,
    // its model and display and registers the survivor. The skill, skin, state machine and master
    // setup is left to the survivor, which calls each one itself in its own order.
    public abstract class SurvivorBase<T> where T : SurvivorBase<T>
    {
        public abstract string assetBundleName { get; }
        public abstract string bodyName { get; }
        public abstract string masterName { get; }
        public abstract string modelPrefabName { get; }
        public abstract string displayPrefabName { get; }
        public abstract string survivorTokenPrefix { get; }

        public abstract BodyInfo bodyInfo { get; }
        public abstract CustomRendererInfo[] customRendererInfos { get; }
        public abstract UnlockableDef characterUnlockableDef { get; }
        public abstract ItemDisplaysBase itemDisplays { get; }

        public abstract AssetBundle assetBundle { get; protected set; }
        public abstract GameObject bodyPrefab { get; protected set; }
        public abstract CharacterBody prefabCharacterBody { get; protected set; }
        public abstract GameObject characterModelObject { get; protected set; }
        public abstract CharacterModel prefabCharacterModel { get; protected set; }
        public abstract GameObject displayPrefab { get; protected set; }

        // The plug-in's entry point.
        public void Initialize()
        {
            InitializeCharacter();
        }

        public virtual void InitializeCharacter()
        {
            // The bundle comes first: bodyInfo and customRendererInfos both load from it.
            assetBundle = Asset.LoadAssetBundle(assetBundleName);

            // bodyInfo builds a new object on every read, so it is read once here.
            BodyInfo info = bodyInfo;
            bodyPrefab = Prefabs.CreateBodyPrefab(info);
            prefabCharacterBody = bodyPrefab.GetComponent<CharacterBody>();

            characterModelObject = Prefabs.SetupModel(bodyPrefab, assetBundle.LoadAsset<GameObject>(modelPrefabName));
            prefabCharacterModel = Prefabs.SetupCharacterModel(characterModelObject, customRendererInfos);
            prefabCharacterModel.body = prefabCharacterBody;
            Prefabs.SetupHurtBoxGroup(bodyPrefab, characterModelObject);

            displayPrefab = PrefabAPI.InstantiateClone(assetBundle.LoadAsset<GameObject>(displayPrefabName), displayPrefabName, false);
            Prefabs.SetupCharacterModel(displayPrefab, customRendererInfos);

            itemDisplays.SetItemDisplays(prefabCharacterModel);

            SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            survivorDef.cachedName = bodyName;
            survivorDef.bodyPrefab = bodyPrefab;
            survivorDef.displayPrefab = displayPrefab;
            survivorDef.displayNameToken = info.bodyNameToken;
            survivorDef.primaryColor = info.bodyColor;
            survivorDef.descriptionToken = survivorTokenPrefix + "DESCRIPTION";
            survivorDef.outroFlavorToken = survivorTokenPrefix + "OUTRO_FLAVOR";
            survivorDef.mainEndingEscapeFailureFlavorToken = survivorTokenPrefix + "OUTRO_FAILURE";
            survivorDef.desiredSortPosition = info.sortPosition;
            survivorDef.unlockableDef = characterUnlockableDef;
            Content.contentPack.survivorDefs.Add(new[] { survivorDef });
        }

        public abstract void InitializeEntityStateMachines();

        public abstract void InitializeSkills();

        public abstract void InitializeSkins();

        public abstract void InitializeCharacterMaster();
    }
}
