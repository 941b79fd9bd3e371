// Stand-in for BepInEx 5's configuration: a cfg file of [Section], ## description and
// Key = value lines in the invariant culture, read when it is opened and saved on bind and on set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly string path;
        // Every stored value as the file's text, bound or not, so saving keeps the entries of
        // settings that are not bound yet.
        private readonly Dictionary<(string section, string key), string> values = new Dictionary<(string, string), string>();
        private readonly Dictionary<(string section, string key), string> descriptions = new Dictionary<(string, string), string>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            var section = string.Empty;
            foreach (var line in File.ReadAllLines(path).Select(line => line.Trim()))
            {
                var equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && equals > 0) values[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>The stored value, clamped, or the default where none is stored or it does not parse.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            // Binding the same section and key a second time makes a new entry here, unlike
            // BepInEx, which hands back the entry already bound for them.
            var definition = (section, key);
            descriptions[definition] = configDescription.Description;
            var value = defaultValue;
            if (values.TryGetValue(definition, out var stored))
            {
                try { value = (T)Convert.ChangeType(stored, typeof(T), CultureInfo.InvariantCulture); }
                catch (FormatException) { }
            }
            return new ConfigEntry<T>(this, definition, configDescription.AcceptableValues) { Value = value };
        }

        internal void Store((string, string) definition, object value)
        {
            values[definition] = value is bool flag ? (flag ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
            // The file written here holds only the ## description above each key, while BepInEx
            // also writes # Setting type and # Default value lines, and a range line where one
            // applies.
            var text = new StringBuilder();
            foreach (var section in values.Keys.Select(entry => entry.section).Distinct().OrderBy(name => name, StringComparer.Ordinal))
            {
                text.Append('[').Append(section).AppendLine("]").AppendLine();
                foreach (var entry in values.Keys.Where(entry => entry.section == section))
                {
                    if (descriptions.TryGetValue(entry, out var description)) text.Append("## ").AppendLine(description);
                    text.Append(entry.key).Append(" = ").AppendLine(values[entry]).AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text.ToString());
        }
    }

    public sealed class ConfigEntry<T>
    {
        private readonly ConfigFile file;
        private readonly (string, string) definition;
        private readonly AcceptableValueBase acceptableValues;
        private T value;

        internal ConfigEntry(ConfigFile file, (string, string) definition, AcceptableValueBase acceptableValues)
        {
            this.file = file;
            this.definition = definition;
            this.acceptableValues = acceptableValues;
        }

        /// <summary>Setting clamps to the acceptable values and saves the file.</summary>
        public T Value
        {
            get => value;
            set
            {
                this.value = acceptableValues == null ? value : (T)acceptableValues.Clamp(value);
                file.Store(definition, this.value);
            }
        }
    }

    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T minValue;
        private readonly T maxValue;

        /// <summary>
        /// There is no check here that minValue is below maxValue, unlike BepInEx, which throws an
        /// ArgumentException when it is not.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            this.minValue = minValue;
            this.maxValue = maxValue;
        }

        public override object Clamp(object value) =>
            minValue.CompareTo(value) > 0 ? minValue : maxValue.CompareTo(value) < 0 ? maxValue : value;
    }
}
