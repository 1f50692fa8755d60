// Stand-in for BepInEx.Configuration: a config file of "[Section]", "## description" and
// "Key = value" lines that is read when made and written on each Bind and Save.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration
{
    public sealed record ConfigDefinition(string Section, string Key);

    public abstract class ConfigEntryBase
    {
        internal string Description;

        public abstract object BoxedValue { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        /// <summary>
        /// Setting Value here only stores it; in BepInEx the setter also raises SettingChanged and,
        /// by default, saves the file.
        /// </summary>
        public T Value { get; set; }

        public override object BoxedValue
        {
            get { return Value; }
        }
    }

    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();

        public ConfigFile(string configPath)
        {
            path = configPath;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && equals > 0)
                    OrphanedEntries[new ConfigDefinition(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
            }
        }

        // Keys in the file that nothing has bound yet.
        private Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();

        // The file's value where the key is there, else the default; a key bound twice gives the
        // same entry.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigDefinition definition = new ConfigDefinition(section, key);
            if (entries.TryGetValue(definition, out ConfigEntryBase bound)) return (ConfigEntry<T>)bound;
            ConfigEntry<T> entry = new ConfigEntry<T> { Value = defaultValue, Description = description };
            if (OrphanedEntries.Remove(definition, out string text))
                entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            entries[definition] = entry;
            Save();
            return entry;
        }

        public void Save()
        {
            List<string> lines = new List<string>();
            foreach (string section in entries.Keys.Concat(OrphanedEntries.Keys).Select(d => d.Section).Distinct())
            {
                lines.Add("[" + section + "]");
                foreach (KeyValuePair<ConfigDefinition, ConfigEntryBase> entry in entries.Where(e => e.Key.Section == section))
                {
                    lines.Add("");
                    // BepInEx also writes the setting's type and default value as comments above
                    // each key; this stub writes only the description.
                    lines.Add("## " + entry.Value.Description);
                    lines.Add(entry.Key.Key + " = " + Text(entry.Value.BoxedValue));
                }
                foreach (KeyValuePair<ConfigDefinition, string> orphan in OrphanedEntries.Where(e => e.Key.Section == section))
                {
                    lines.Add("");
                    lines.Add(orphan.Key.Key + " = " + orphan.Value);
                }
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, lines);
        }

        private static string Text(object value)
        {
            return value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
