// Stand-in for the BepInEx mod loader: the plug-in base class and attribute, its loader entry and the log source.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public readonly string GUID, Name;
        public readonly Version Version;

        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = new Version(Version); }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata;
        public string Location;
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        private PluginInfo info;
        private ConfigFile config;
        private ManualLogSource logger;

        // Built on first use, as the loader's values are ready before the plug-in's Awake reads them.
        public PluginInfo Info => info ?? (info = new PluginInfo
        {
            Metadata = GetType().GetCustomAttribute<BepInPlugin>(),
            Location = GetType().Assembly.Location,
        });

        // The file is BepInEx/config/<GUID>.cfg under the folder the game runs in.
        public ConfigFile Config => config ?? (config = new ConfigFile(Path.Combine("BepInEx", "config", Info.Metadata.GUID + ".cfg"), true, Info.Metadata));

        public ManualLogSource Logger => logger ?? (logger = new ManualLogSource(Info.Metadata.Name));
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        // The host's entry: loads the plug-in file and starts its [BepInPlugin] class on a new object.
        public static BaseUnityPlugin Start(string pluginDllPath)
        {
            var assembly = Assembly.LoadFrom(pluginDllPath);
            var type = assembly.GetTypes().First(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttribute<BepInPlugin>() != null);
            var manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            return (BaseUnityPlugin)manager.AddComponent(type);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;
        public ManualLogSource(string sourceName) { this.sourceName = sourceName; }

        public void LogWarning(object data) => Console.WriteLine($"[Warning:{sourceName,10}] {data}");
    }
}
