/*
 * Stand-in for BepInEx.Configuration: a plugin's settings and its .cfg file. Not the real BepInEx:
 * the file holds only "[Section]" and "Key = value" lines, and values are not checked against their
 * acceptable values when set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration
{
    public sealed record ConfigDefinition(string Section, string Key);

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
    }

    public abstract class AcceptableValueBase
    {
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        public AcceptableValueList(params T[] acceptableValues) => AcceptableValues = acceptableValues;

        public T[] AcceptableValues { get; }
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// The bounds aren't checked here. BepInEx throws an ArgumentException unless minValue is
        /// lower than maxValue.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type settingType, object defaultValue,
            ConfigDescription description)
        {
            ConfigFile = file;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public ConfigDescription Description { get; }

        /// Setting it saves the file when the file's SaveOnConfigSet is on.
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => TomlTypeConverter.ConvertToString(BoxedValue, SettingType);

        /// Throws when the text does not convert to the setting's type.
        public void SetSerializedValue(string value) => BoxedValue = TomlTypeConverter.ConvertToValue(value, SettingType);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, T value, ConfigDescription description)
            : base(file, definition, typeof(T), defaultValue, description)
        {
            this.value = value;
        }

        public T Value
        {
            get => value;
            // Saves on every set, even of an equal value, and raises no SettingChanged event. In
            // BepInEx an equal value changes nothing, and a new one raises SettingChanged, whose
            // handling saves when SaveOnConfigSet is on.
            set
            {
                this.value = value;
                if (ConfigFile.SaveOnConfigSet) ConfigFile.Save();
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
    }

    public class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly Dictionary<ConfigDefinition, string> read = new Dictionary<ConfigDefinition, string>();

        /// Reads the file when it exists.
        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath))
            {
                string section = "";
                foreach (string line in File.ReadAllLines(configPath).Select(l => l.Trim()))
                {
                    int equals = line.IndexOf('=');
                    if (line.StartsWith('[') && line.EndsWith(']'))
                        section = line[1..^1];
                    else if (equals > 0 && !line.StartsWith('#'))
                        read[new ConfigDefinition(section, line[..equals].Trim())] = line[(equals + 1)..].Trim();
                }
            }
            else if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        /// In the order the entries were bound.
        public ICollection<ConfigDefinition> Keys => entries.Keys;

        public ConfigEntryBase this[ConfigDefinition key] => entries[key];

        /// The entry, with the value the file holds for it when that converts, else the default.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            ConfigDefinition definition = new ConfigDefinition(section, key);
            if (entries.TryGetValue(definition, out ConfigEntryBase bound)) return (ConfigEntry<T>)bound;

            T value = defaultValue;
            if (read.TryGetValue(definition, out string text))
            {
                try { value = (T)TomlTypeConverter.ConvertToValue(text, typeof(T)); }
                catch (Exception e) when (e is FormatException or OverflowException or ArgumentException) { }
            }
            ConfigEntry<T> entry = new ConfigEntry<T>(this, definition, defaultValue, value, configDescription);
            entries[definition] = entry;
            if (SaveOnConfigSet) Save();
            return entry;
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// Writes every entry as "Key = value" under its "[Section]", sections in order of binding.
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            using StreamWriter writer = new StreamWriter(ConfigFilePath);
            // Only bound entries are written, so a line read from the file whose key is never
            // bound is lost at the first save. BepInEx writes such orphaned entries back too.
            foreach (IGrouping<string, ConfigEntryBase> section in entries.Values.GroupBy(e => e.Definition.Section))
            {
                writer.WriteLine($"[{section.Key}]");
                foreach (ConfigEntryBase entry in section)
                    writer.WriteLine($"{entry.Definition.Key} = {entry.GetSerializedValue()}");
                writer.WriteLine();
            }
        }
    }

    /// Converts settings to and from their text in the .cfg: bools, numbers in the invariant
    /// culture, enums by name, and strings as they are.
    public static class TomlTypeConverter
    {
        public static string ConvertToString(object value, Type valueType)
        {
            // A string goes out unchanged, so a line break in it splits its line in the file.
            // BepInEx escapes strings when writing and unescapes them when reading.
            if (valueType == typeof(string)) return (string)value;
            if (valueType == typeof(bool)) return (bool)value ? "true" : "false";
            if (valueType.IsEnum) return value.ToString();
            if (IsNumber(valueType)) return Convert.ToString(value, CultureInfo.InvariantCulture);
            throw new InvalidOperationException($"No converter for {valueType}.");
        }

        public static object ConvertToValue(string value, Type valueType)
        {
            if (valueType == typeof(string)) return value;
            if (valueType == typeof(bool)) return bool.Parse(value);
            if (valueType.IsEnum) return Enum.Parse(valueType, value, true);
            if (IsNumber(valueType)) return Convert.ChangeType(value, valueType, CultureInfo.InvariantCulture);
            throw new InvalidOperationException($"No converter for {valueType}.");
        }

        private static bool IsNumber(Type type) =>
            Type.GetTypeCode(type) is >= TypeCode.SByte and <= TypeCode.Decimal;
    }
}
