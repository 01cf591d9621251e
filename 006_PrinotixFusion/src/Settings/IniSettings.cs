using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;

namespace Prinotix.Fusion.Settings
{
    /// <summary>
    /// Reads and writes "[Section]" / "key=value" ini files, keeping sections and keys in file
    /// order; names are case-insensitive. Keys may be paths, so a line is split at its last '='.
    /// A missing file reads as empty and is created, with its folder, by the first write.
    /// </summary>
    public static class IniSettings
    {
        public sealed class IniSection
        {
            public IniSection(string name)
            {
                Name = name;
            }

            public string Name { get; }
            public IniValues Section { get; } = new IniValues();
        }

        public sealed class IniValues
        {
            private readonly List<string> _keys = new List<string>();
            private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            public IEnumerable<string> Keys => _keys;
            public IEnumerable<string> Values => _keys.Select(key => _values[key]);

            public string this[string key]
            {
                get => _values[key];
                set
                {
                    if (!_values.ContainsKey(key)) _keys.Add(key);
                    _values[key] = value;
                }
            }

            public bool ContainsKey(string key) => _values.ContainsKey(key);

            public bool Remove(string key)
            {
                if (!_values.Remove(key)) return false;
                _keys.RemoveAll(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase));
                return true;
            }
        }

        public static IniSection GetSection(string file, string section)
        {
            return Find(Read(file), section) ?? new IniSection(section);
        }

        public static string[] GetIniSetting(string file, string section, bool keys)
        {
            var values = GetSection(file, section).Section;
            return (keys ? values.Keys : values.Values).ToArray();
        }

        public static string GetIniSetting(string file, string section, string key, string defaultValue)
        {
            var values = GetSection(file, section).Section;
            return values.ContainsKey(key) ? values[key] : defaultValue;
        }

        /// <summary>
        /// Parses what SetIniSetting writes (invariant TypeConverter text); an absent or
        /// unreadable value gives defaultValue.
        /// </summary>
        public static T GetIniSettingType<T>(string file, string section, string key, T defaultValue = default)
        {
            var text = GetIniSetting(file, section, key, null);
            if (text == null) return defaultValue;
            try
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// A bool is written as lowercase "true"/"false", other values as invariant TypeConverter
        /// text, e.g. a Size as "1150, 762".
        /// </summary>
        public static void SetIniSetting(string file, string section, string key, object value)
        {
            string text = value == null ? string.Empty
                : value is bool b ? (b ? "true" : "false")
                : TypeDescriptor.GetConverter(value).ConvertToInvariantString(value);
            var sections = Read(file);
            GetOrAdd(sections, section).Section[key] = text;
            Write(file, sections);
        }

        /// <summary>
        /// asKeys: each item becomes a key with an empty value; otherwise a value under the keys
        /// "1", "2", ...
        /// </summary>
        public static void SetIniSettings(string file, string section, IEnumerable<string> values, bool asKeys)
        {
            var sections = Read(file);
            var target = GetOrAdd(sections, section).Section;
            int i = 0;
            foreach (var value in values)
            {
                i++;
                if (asKeys) target[value] = string.Empty;
                else target[i.ToString()] = value;
            }
            Write(file, sections);
        }

        /// <summary>
        /// Without a key the whole section is removed. The file is only rewritten when something
        /// was removed.
        /// </summary>
        public static void DelIniSetting(string file, string section, string key = null)
        {
            var sections = Read(file);
            var found = Find(sections, section);
            if (found == null) return;
            if (key == null) sections.Remove(found);
            else if (!found.Section.Remove(key)) return;
            Write(file, sections);
        }

        private static IniSection Find(List<IniSection> sections, string section)
        {
            return sections.FirstOrDefault(s => string.Equals(s.Name, section, StringComparison.OrdinalIgnoreCase));
        }

        private static IniSection GetOrAdd(List<IniSection> sections, string section)
        {
            var found = Find(sections, section);
            if (found == null) sections.Add(found = new IniSection(section));
            return found;
        }

        private static List<IniSection> Read(string file)
        {
            var sections = new List<IniSection>();
            if (!File.Exists(file)) return sections;
            IniSection current = null;
            foreach (var raw in File.ReadAllLines(file))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = GetOrAdd(sections, line.Substring(1, line.Length - 2).Trim());
                    continue;
                }
                // Lines before the first section, comments and lines without a key are skipped.
                var index = line.LastIndexOf('=');
                if (current == null || line.StartsWith(";") || index <= 0) continue;
                current.Section[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
            }
            return sections;
        }

        private static void Write(string file, List<IniSection> sections)
        {
            var directory = Path.GetDirectoryName(file);
            if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
            var lines = new List<string>();
            foreach (var section in sections)
            {
                lines.Add("[" + section.Name + "]");
                foreach (var key in section.Section.Keys)
                    lines.Add(key + "=" + section.Section[key]);
                lines.Add(string.Empty);
            }
            // UTF-16 with a byte-order mark, the form the Windows profile functions read as Unicode.
            File.WriteAllLines(file, lines, Encoding.Unicode);
        }
    }
}
