/*
 * Loads resources: an asset bundle from a file next to the plugin, a game crosshair prefab by
 * short name, and a named material from a bundle the caller has already loaded.
 */
using System.IO;
using RoR2;
using UnityEngine;

namespace RockLeeMod.Modules
{
    public static class Asset
    {
        public static AssetBundle LoadAssetBundle(string bundleName)
        {
            string folder = Path.GetDirectoryName(RockLeePlugin.instance.Info.Location);
            return AssetBundle.LoadFromFile(Path.Combine(folder, bundleName));
        }

        // The game's crosshairs are named like "StandardCrosshair".
        public static GameObject LoadCrosshair(string crosshairName)
        {
            // Pass the name without the suffix: "Standard" loads
            // "Prefabs/Crosshair/StandardCrosshair".
            return LegacyResourcesAPI.Load<GameObject>("Prefabs/Crosshair/" + crosshairName + "Crosshair");
        }
    }

    public static class Materials
    {
        public static Material LoadMaterial(AssetBundle bundle, string materialName)
        {
            return bundle.LoadAsset<Material>(materialName);
        }
    }
}
