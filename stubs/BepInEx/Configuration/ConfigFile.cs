// Stand-in for BepInEx: ConfigFile, the settings of one plug-in. Bind returns one entry per
// section and key, taking the value saved for it in an existing file, and Save writes them all
// as plain .cfg text: a header, then each section in brackets with every setting's description,
// type, default, accepted values and value.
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

        private readonly Dictionary<ConfigDefinition, string> _saved = new Dictionary<ConfigDefinition, string>();

        private readonly BepInPlugin _owner;

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            _owner = ownerMetadata;
            if (File.Exists(ConfigFilePath))
            {
                Load();
            }
            // BepInEx saves on init only when no file exists; this stub also rewrites a file it
            // has just loaded.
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
            // A value saved in the file is the entry's first value, so binding saves the file once.
            T first = _saved.TryGetValue(definition, out string text) && Deserialize(text, typeof(T), out object value)
                ? (T)value : defaultValue;
            ConfigEntry<T> entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription, first);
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
            // Saved values that no setting has bound are dropped here, while BepInEx keeps such
            // orphaned values and writes them back.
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

        /// <summary>Reads the saved text of each setting: [Section] lines, Key = value lines and # comments.</summary>
        private void Load()
        {
            // Reading happens only in the constructor; unlike BepInEx, there is no public Reload.
            string section = string.Empty;
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (!line.StartsWith("#", StringComparison.Ordinal) && line.Contains("="))
                {
                    int equals = line.IndexOf('=');
                    _saved[new ConfigDefinition(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
                }
            }
        }

        /// <summary>A value read back from the text Serialize writes, for the types the plug-in binds.</summary>
        private static bool Deserialize(string text, Type type, out object value)
        {
            // Only bool, int, KeyboardShortcut and Vector2 are read back; any other type, or text
            // that fails to parse, leaves the default, whereas BepInEx converts many more types.
            value = null;
            if (type == typeof(bool) && bool.TryParse(text, out bool flag))
            {
                value = flag;
            }
            else if (type == typeof(int) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number))
            {
                value = number;
            }
            else if (type == typeof(KeyboardShortcut))
            {
                List<UnityEngine.KeyCode> keys = new List<UnityEngine.KeyCode>();
                foreach (string name in text.Split('+'))
                {
                    if (!Enum.TryParse(name.Trim(), out UnityEngine.KeyCode key))
                    {
                        return false;
                    }
                    keys.Add(key);
                }
                value = new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
            }
            else if (type == typeof(UnityEngine.Vector2))
            {
                string[] parts = text.Trim('{', '}').Split(',');
                if (parts.Length == 2 && parts[0].StartsWith("\"x\":", StringComparison.Ordinal) &&
                    parts[1].StartsWith("\"y\":", StringComparison.Ordinal) &&
                    float.TryParse(parts[0].Substring(4), NumberStyles.Float, CultureInfo.InvariantCulture, out float x) &&
                    float.TryParse(parts[1].Substring(4), NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
                {
                    value = new UnityEngine.Vector2(x, y);
                }
            }
            return value != null;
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
