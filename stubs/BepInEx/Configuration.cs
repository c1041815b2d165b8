// Stand-in for BepInEx's configuration: the .cfg file, its entries, descriptions, value ranges and keyboard shortcuts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly BepInPlugin owner;
        private readonly List<ConfigEntryBase> entries = new();
        // Values read from the file, by "section\nkey"; a bind takes its value from here.
        private readonly Dictionary<string, string> fileValues = new();

        public string ConfigFilePath { get; }

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = configPath;
            owner = ownerMetadata;
            if (File.Exists(configPath)) Reload();
            else if (saveOnInit) Save();
        }

        /// <summary>
        /// In this stub, unlike BepInEx, Reload only refills the values later Bind calls read and
        /// never removes keys gone from the file. Entries already bound keep their values.
        /// </summary>
        public void Reload()
        {
            string section = "";
            foreach (var line in File.ReadAllLines(ConfigFilePath).Select(l => l.Trim()))
            {
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && eq > 0) fileValues[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        // A value found in the file replaces the default.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            // Each call makes a new entry, so binding the same section and key twice gives two
            // entries that Save writes twice. BepInEx instead returns the entry already bound.
            var entry = new ConfigEntry<T>(defaultValue) { ConfigFile = this, Section = section, Key = key, Description = configDescription };
            entries.Add(entry);
            if (fileValues.TryGetValue(section + "\n" + key, out var text))
            {
                // A value that does not parse leaves the default, as the loader does.
                try { entry.BoxedValue = FromText(text, typeof(T)); }
                catch (Exception) { Console.WriteLine($"[Warning:    Config] {section}.{key}: \"{text}\" is not a {typeof(T).Name}"); }
            }
            Save();
            return entry;
        }

        public void Save()
        {
            var lines = new List<string>();
            lines.Add($"## Settings file was created by plugin {owner.Name} v{owner.Version}\n## Plugin GUID: {owner.GUID}\n");
            foreach (var group in entries.GroupBy(e => e.Section).OrderBy(g => g.Key))
            {
                lines.Add($"[{group.Key}]\n");
                foreach (var entry in group)
                {
                    lines.Add($"## {entry.Description.Description}\n# Default value: {ToText(entry.DefaultValue)}");
                    if (entry.Description.AcceptableValues != null) lines.Add(entry.Description.AcceptableValues.ToDescriptionString());
                    lines.Add($"{entry.Key} = {ToText(entry.BoxedValue)}\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            File.WriteAllLines(ConfigFilePath, lines);
        }

        private static string ToText(object value) =>
            value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

        private static object FromText(string text, Type type) =>
            type == typeof(KeyboardShortcut) ? KeyboardShortcut.Deserialize(text)
            : type.IsEnum ? Enum.Parse(type, text, true) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    public class ConfigDescription
    {
        public readonly string Description;
        public readonly AcceptableValueBase AcceptableValues;

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) { Description = description; AcceptableValues = acceptableValues; }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile;
        public string Section, Key;
        public ConfigDescription Description;
        public object DefaultValue;
        public abstract object BoxedValue { get; set; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(T defaultValue) { DefaultValue = value = defaultValue; }

        // A value outside the acceptable range is clamped; a change is saved to the file.
        public T Value
        {
            get => value;
            set
            {
                var clamped = Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;
                if (Equals(this.value, clamped)) return;
                this.value = clamped;
                ConfigFile.Save();
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public readonly T MinValue, MaxValue;

        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }

        public override object Clamp(object value) => MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        public override string ToDescriptionString() => $"# Acceptable value range: From {MinValue} to {MaxValue}";
    }

    public struct KeyboardShortcut
    {
        public static readonly KeyboardShortcut Empty = new();

        // The main key first, then the modifiers.
        private readonly KeyCode[] allKeys;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers) { allKeys = modifiers.Prepend(mainKey).ToArray(); }

        public KeyCode MainKey => allKeys != null ? allKeys[0] : default;

        // The file form is "F" or "F + LeftShift".
        public override string ToString() => allKeys == null ? "" : string.Join(" + ", allKeys);

        public static KeyboardShortcut Deserialize(string str)
        {
            var keys = str.Split(new[] { '+' }, StringSplitOptions.RemoveEmptyEntries).Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim(), true)).ToArray();
            return keys.Length == 0 ? Empty : new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }
    }
}
