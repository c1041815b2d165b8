// Stand-in for the game's model side: ModelLocator, CharacterModel, skins, item display rules, hurt boxes and hit boxes.
using System;
using UnityEngine;

namespace RoR2
{
    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform, modelBaseTransform;
    }

    public class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
        }

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public ItemDisplayRuleSet itemDisplayRuleSet;

        // Nothing is drawn; the renderers only take their materials.
        private void Start()
        {
            foreach (RendererInfo info in baseRendererInfos)
            {
                if (info.renderer && info.defaultMaterial) info.renderer.sharedMaterial = info.defaultMaterial;
            }
        }
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];

        // One loadout here: the first skin is the one worn.
        private void Start()
        {
            if (skins.Length > 0 && skins[0]) skins[0].Apply(gameObject);
        }
    }

    public class SkinDefParams : ScriptableObject
    {
        [Serializable]
        public struct GameObjectActivation
        {
            public GameObject gameObject;
            public bool shouldActivate;
        }

        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
        public GameObjectActivation[] gameObjectActivations = new GameObjectActivation[0];
    }

    public class SkinDef : ScriptableObject
    {
        public GameObject rootObject;
        public Sprite icon;
        public string nameToken;
        public SkinDefParams skinDefParams;

        // The skin names objects of the model it was made on; each is found on the given model by its
        // path under rootObject, as the game does when it bakes a skin.
        public void Apply(GameObject modelObject)
        {
            if (!skinDefParams || !modelObject) return;
            foreach (SkinDefParams.GameObjectActivation a in skinDefParams.gameObjectActivations)
            {
                if (!a.gameObject) continue;
                Transform target = a.gameObject.transform;
                if (rootObject && rootObject != modelObject)
                {
                    string path = null;
                    for (Transform t = target; t && t != rootObject.transform; t = t.parent)
                    {
                        path = path == null ? t.name : t.name + "/" + path;
                    }
                    target = path == null ? modelObject.transform : modelObject.transform.Find(path);
                }
                if (target) target.gameObject.SetActive(a.shouldActivate);
            }
        }
    }

    public class ItemDisplayRuleSet : ScriptableObject
    {
        [Serializable]
        public struct KeyAssetRuleGroup { }

        public KeyAssetRuleGroup[] keyAssetRuleGroups = new KeyAssetRuleGroup[0];
    }

    public class UnlockableDef : ScriptableObject
    {
    }

    // A hurt box is a collider on the entityPrecise layer that belongs to a health component.
    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;
        public HurtBoxGroup hurtBoxGroup;
        public bool isBullseye = true;

        public TeamIndex teamIndex => healthComponent ? TeamComponent.GetObjectTeam(healthComponent.gameObject) : TeamIndex.None;
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
    }

    // A hit box's transform is the box: its position and world scale.
    public class HitBox : MonoBehaviour
    {
    }

    public class HitBoxGroup : MonoBehaviour
    {
        public string groupName;
        public HitBox[] hitBoxes = new HitBox[0];
    }
}
