using BepInEx.Configuration;

namespace RockLeeMod.Modules
{
    public static class Config
    {
        public static ConfigFile MyConfig;

        // With a single peer there is nothing to sync, so networked only marks a value the host
        // owns; the entry binds the same either way.
        public static ConfigEntry<T> BindAndOptions<T>(string section, string name, T defaultValue, string description, bool networked = false)
        {
            return MyConfig.Bind(section, name, defaultValue, description);
        }

        // min and max become the entry's acceptable range, so a value edited out of bounds in the
        // file is clamped when it is read.
        public static ConfigEntry<float> BindAndOptions(string section, string name, float defaultValue, float min, float max, string description, bool networked = false)
        {
            return MyConfig.Bind(section, name, defaultValue, new ConfigDescription(description, new AcceptableValueRange<float>(min, max)));
        }
    }
}
