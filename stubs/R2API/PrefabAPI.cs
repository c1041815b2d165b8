// Stand-in for R2API's PrefabAPI: clones that stay prefabs.
using UnityEngine;

namespace R2API
{
    public static class PrefabAPI
    {
        // The clone lives under the inactive prefab root, so none of its components run.
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            var clone = Object.Instantiate(g, Engine.PrefabRoot);
            clone.name = nameToSet;
            return clone;
        }
    }
}
