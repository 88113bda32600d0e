// Stand-in for BepInEx: ConfigFile, the settings of one plug-in. Bind returns one entry per
// section and key, and Save writes them all as plain .cfg text: a header, then each section in
// brackets with every setting's description, type, default, accepted values and value.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries =
            new Dictionary<ConfigDefinition, ConfigEntryBase>();

        private readonly BepInPlugin _owner;

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            _owner = ownerMetadata;
            if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }

        /// <summary>When true, binding a new entry or setting a value saves the file.</summary>
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            ConfigDefinition definition = new ConfigDefinition(section, key);
            if (_entries.TryGetValue(definition, out ConfigEntryBase existing))
            {
                if (!(existing is ConfigEntry<T> same))
                {
                    throw new ArgumentException("The setting " + definition + " is already bound with type " +
                        existing.SettingType.Name + ".");
                }
                return same;
            }
            ConfigEntry<T> entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
            _entries[definition] = entry;
            if (SaveOnConfigSet)
            {
                Save();
            }
            return entry;
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        public void Save()
        {
            StringBuilder text = new StringBuilder();
            if (_owner != null)
            {
                text.Append("## Settings file was created by plugin ").Append(_owner.Name).Append(" v")
                    .Append(_owner.Version).Append('\n');
                text.Append("## Plugin GUID: ").Append(_owner.GUID).Append('\n');
            }
            foreach (IGrouping<string, ConfigEntryBase> section in _entries.Values
                .GroupBy(entry => entry.Definition.Section).OrderBy(group => group.Key, StringComparer.Ordinal))
            {
                text.Append('\n').Append('[').Append(section.Key).Append(']').Append('\n');
                foreach (ConfigEntryBase entry in section.OrderBy(entry => entry.Definition.Key, StringComparer.Ordinal))
                {
                    text.Append('\n');
                    entry.WriteDescription(text);
                    text.Append(entry.Definition.Key).Append(" = ").Append(entry.GetSerializedValue()).Append('\n');
                }
            }
            string folder = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            File.WriteAllText(ConfigFilePath, text.ToString(), new UTF8Encoding(false));
        }

        /// <summary>A value as the .cfg file shows it.</summary>
        internal static string Serialize(object value)
        {
            switch (value)
            {
                case null:
                    return string.Empty;
                case bool flag:
                    return flag ? "true" : "false";
                case UnityEngine.Vector2 v:
                    return "{\"x\":" + v.x.ToString(CultureInfo.InvariantCulture) + ",\"y\":" +
                        v.y.ToString(CultureInfo.InvariantCulture) + "}";
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }
    }
}
