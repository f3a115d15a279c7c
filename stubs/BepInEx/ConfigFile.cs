/*
 * Stand-in for the mod loader's config file: reads "[Section]" and "Key = value" lines, and writes
 * every bound entry back under its section with a "# description" line, in the invariant culture.
 */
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
        private readonly string m_path;
        private readonly List<ConfigEntryBase> m_entries = new List<ConfigEntryBase>();
        private Dictionary<(string, string), string> m_stored;

        public ConfigFile(string path)
        {
            m_path = path;
            m_stored = Read();
        }

        /// <summary>
        /// Raised with EventArgs.Empty in this stub, unlike BepInEx, whose SettingChanged passes
        /// SettingChangedEventArgs naming the changed entry.
        /// </summary>
        public event EventHandler SettingChanged;

        /// <summary>
        /// Returns the entry with the value stored in the file, else the default, and saves the file.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(this, defaultValue) { m_section = section, m_key = key, m_description = description };
            if (m_stored.TryGetValue((section, key), out string text)) entry.Load(text);
            // Binding the same section and key twice adds a second entry here, unlike BepInEx,
            // which returns the entry already bound.
            m_entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>
        /// Re-reads the file and changes each bound entry whose stored value differs.
        /// </summary>
        public void Reload()
        {
            m_stored = Read();
            foreach (ConfigEntryBase entry in m_entries)
            {
                if (m_stored.TryGetValue((entry.m_section, entry.m_key), out string text) && entry.Load(text)) SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal void Changed()
        {
            Save();
            SettingChanged?.Invoke(this, EventArgs.Empty);
        }

        private Dictionary<(string, string), string> Read()
        {
            var stored = new Dictionary<(string, string), string>();
            string section = "";
            foreach (string line in File.Exists(m_path) ? File.ReadAllLines(m_path) : new string[0])
            {
                string trimmed = line.Trim();
                int equals = trimmed.IndexOf('=');
                if (trimmed.StartsWith("[") && trimmed.EndsWith("]")) section = trimmed.Substring(1, trimmed.Length - 2);
                else if (!trimmed.StartsWith("#") && equals > 0) stored[(section, trimmed.Substring(0, equals).Trim())] = trimmed.Substring(equals + 1).Trim();
            }
            return stored;
        }

        private void Save()
        {
            var text = new StringBuilder();
            // Only bound entries are written, so keys read from the file but never bound are
            // dropped here, unlike BepInEx, which keeps such orphaned entries.
            foreach (IGrouping<string, ConfigEntryBase> section in m_entries.GroupBy(entry => entry.m_section))
            {
                text.AppendLine("[" + section.Key + "]");
                foreach (ConfigEntryBase entry in section) text.AppendLine("# " + entry.m_description).AppendLine(entry.m_key + " = " + entry.Text).AppendLine();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(m_path));
            File.WriteAllText(m_path, text.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        internal string m_section;
        internal string m_key;
        internal string m_description;

        internal abstract string Text { get; }

        /// <summary>
        /// Sets the value from the file's text without telling anyone; true when it changed.
        /// </summary>
        internal abstract bool Load(string text);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile m_file;
        private T m_value;

        internal ConfigEntry(ConfigFile file, T value)
        {
            m_file = file;
            m_value = value;
        }

        public T Value
        {
            get => m_value;
            set
            {
                if (Equals(m_value, value)) return;
                m_value = value;
                m_file.Changed();
            }
        }

        internal override string Text => Convert.ToString(m_value, CultureInfo.InvariantCulture);

        internal override bool Load(string text)
        {
            T value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            bool changed = !Equals(value, m_value);
            m_value = value;
            return changed;
        }
    }
}
