// Stand-in for the game's effects, projectiles and sounds: EffectManager, EffectData, EffectDef, EffectComponent,
// ProjectileController and Util.
using System;
using UnityEngine;

namespace RoR2
{
    public class EffectData
    {
        public Vector3 origin, start;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
    }

    public class EffectDef
    {
        public GameObject prefab;

        public EffectDef(GameObject prefab) { this.prefab = prefab; }
    }

    // An effect instance stands at its origin, plays its sound and is gone after its duration.
    public class EffectComponent : MonoBehaviour
    {
        public EffectData effectData;
        public float duration = 2f;
        public bool applyScale;
        public string soundName;

        private void Start()
        {
            if (applyScale && effectData != null) transform.localScale = Vector3.one * effectData.scale;
            if (!string.IsNullOrEmpty(soundName)) Util.PlaySound(soundName, gameObject);
            Destroy(gameObject, duration);
        }
    }

    public static class EffectManager
    {
        // One peer: transmit changes nothing.
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            GameObject instance = UnityEngine.Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation);
            EffectComponent ec = instance.GetComponent<EffectComponent>();
            if (ec) ec.effectData = effectData;
        }
    }

    public static class Util
    {
        // Stand-in extra: sounds are not played; the host hears of each one here.
        public static event Action<string, GameObject> onPlaySound;

        public static void PlaySound(string soundString, GameObject gameObject) => onPlaySound?.Invoke(soundString, gameObject);
    }
}

namespace RoR2.Projectile
{
    public class ProjectileController : MonoBehaviour
    {
        public TeamFilter teamFilter => GetComponent<TeamFilter>();
    }
}
