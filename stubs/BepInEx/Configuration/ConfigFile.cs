// Stand-in for BepInEx's ConfigFile (the BepInEx assembly, not available here); reads and writes the plain .cfg format.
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
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> m_entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly Dictionary<ConfigDefinition, string> m_orphans = new Dictionary<ConfigDefinition, string>();

        /// <summary>
        /// Unlike BepInEx, this takes no owner plugin metadata, so Save never writes the plugin
        /// name and GUID header lines.
        /// </summary>
        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            if (File.Exists(ConfigFilePath))
                Load();
            else if (saveOnInit)
                Save();
        }

        public string ConfigFilePath { get; }

        public bool SaveOnConfigSet { get; set; } = true;

        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>
        /// BepInEx throws here for a type its TOML converter does not support; this stub binds any
        /// T.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var definition = new ConfigDefinition(section, key);
            if (m_entries.TryGetValue(definition, out ConfigEntryBase existing))
                return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
            if (m_orphans.TryGetValue(definition, out string saved))
            {
                entry.Load(saved);
                m_orphans.Remove(definition);
            }
            m_entries[definition] = entry;
            if (SaveOnConfigSet)
                Save();
            return entry;
        }

        public void Save()
        {
            var text = new StringBuilder();
            var sections = m_entries.Keys.Concat(m_orphans.Keys).Select(d => d.Section).Distinct().OrderBy(s => s, StringComparer.Ordinal);
            foreach (string section in sections)
            {
                text.Append('[').Append(section).Append("]\n");
                foreach (ConfigEntryBase entry in m_entries.Values.Where(e => e.Definition.Section == section))
                {
                    text.Append('\n');
                    if (entry.Description.Description.Length > 0)
                        text.Append("## ").Append(entry.Description.Description.Replace("\n", "\n## ")).Append('\n');
                    text.Append("# Setting type: ").Append(entry.SettingType.Name).Append('\n');
                    text.Append("# Default value: ").Append(ToText(entry.DefaultValue, entry.SettingType)).Append('\n');
                    if (entry.Description.AcceptableValues != null)
                        text.Append(entry.Description.AcceptableValues.ToDescriptionString()).Append('\n');
                    else if (entry.SettingType.IsEnum)
                        text.Append("# Acceptable values: ").Append(string.Join(", ", Enum.GetNames(entry.SettingType))).Append('\n');
                    text.Append(entry.Definition.Key).Append(" = ").Append(ToText(entry.BoxedValue, entry.SettingType)).Append('\n');
                }
                foreach (KeyValuePair<ConfigDefinition, string> orphan in m_orphans.Where(o => o.Key.Section == section))
                    text.Append('\n').Append(orphan.Key.Key).Append(" = ").Append(orphan.Value).Append('\n');
                text.Append('\n');
            }
            string directory = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            File.WriteAllText(ConfigFilePath, text.ToString(), new UTF8Encoding(false));
        }

        internal void OnSettingChanged(object sender, ConfigEntryBase changedEntry)
        {
            SettingChanged?.Invoke(sender, new SettingChangedEventArgs(changedEntry));
            if (SaveOnConfigSet)
                Save();
        }

        /// <summary>
        /// This is private here and raises no reload event; BepInEx exposes it as a public Reload
        /// that clears orphans first and fires ConfigReloaded.
        /// </summary>
        private void Load()
        {
            string section = string.Empty;
            foreach (string rawLine in File.ReadAllLines(ConfigFilePath))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                    continue;
                if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int equals = line.IndexOf('=');
                if (equals < 0)
                    continue;
                var definition = new ConfigDefinition(section, line.Substring(0, equals).Trim());
                string value = line.Substring(equals + 1).Trim();
                if (m_entries.TryGetValue(definition, out ConfigEntryBase entry))
                    entry.Load(value);
                else
                    m_orphans[definition] = value;
            }
        }

        internal static string ToText(object value, Type type)
        {
            if (value == null)
                return string.Empty;
            if (type == typeof(bool))
                return (bool)value ? "true" : "false";
            if (type == typeof(string))
                return ((string)value).Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        internal static object FromText(string text, Type type)
        {
            if (type == typeof(string))
                return Unescape(text);
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (type == typeof(bool))
                return bool.Parse(text);
            // BepInEx accepts only registered types and has converters for Unity types such as
            // Color; here every other type goes through Convert.ChangeType.
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private static string Unescape(string text)
        {
            var result = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c != '\\' || i + 1 == text.Length)
                {
                    result.Append(c);
                    continue;
                }
                char next = text[++i];
                result.Append(next == 'n' ? '\n' : next == 'r' ? '\r' : next == 't' ? '\t' : next);
            }
            return result.ToString();
        }
    }
}
