// Stand-in for BepInEx: ConfigEntryBase, the untyped part of one bound setting.
using System;
using System.Text;

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        protected internal ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType,
            object defaultValue, ConfigDescription configDescription)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = configDescription ?? ConfigDescription.Empty;
            if (Description.AcceptableValues != null && !settingType.IsAssignableFrom(Description.AcceptableValues.ValueType))
            {
                throw new ArgumentException("The accepted values of " + definition + " are not of its type " + settingType.Name + ".");
            }
        }

        public ConfigFile ConfigFile { get; }

        public ConfigDefinition Definition { get; }

        public ConfigDescription Description { get; }

        public Type SettingType { get; }

        public object DefaultValue { get; }

        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue()
        {
            return ConfigFile.Serialize(BoxedValue);
        }

        /// <summary>Passes a value through the accepted values, if there are any.</summary>
        protected object ClampValue(object value)
        {
            return Description.AcceptableValues != null ? Description.AcceptableValues.Clamp(value) : value;
        }

        /// <summary>Saves the file when it saves on every change.</summary>
        protected void OnSettingChanged()
        {
            // BepInEx also raises the file's SettingChanged event here; this stub only saves.
            if (ConfigFile.SaveOnConfigSet)
            {
                ConfigFile.Save();
            }
        }

        /// <summary>The comment lines written above the setting in the .cfg file.</summary>
        internal void WriteDescription(StringBuilder text)
        {
            // For an enum setting without accepted values, BepInEx also writes the enum's names;
            // this stub does not.
            if (!string.IsNullOrEmpty(Description.Description))
            {
                text.Append("## ").Append(Description.Description.Replace("\n", "\n## ")).Append('\n');
            }
            text.Append("# Setting type: ").Append(SettingType.Name).Append('\n');
            text.Append("# Default value: ").Append(ConfigFile.Serialize(DefaultValue)).Append('\n');
            if (Description.AcceptableValues != null)
            {
                text.Append(Description.AcceptableValues.ToDescriptionString()).Append('\n');
            }
        }
    }
}
