// Stand-in for ScriptHookVDotNet's ScriptSettings: a plain INI reader and writer. Sections and
// keys ignore case; values are read and written in the invariant culture.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace GTA
{
    public class ScriptSettings
    {
        private readonly string path;
        private readonly Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        private ScriptSettings(string path) { this.path = path; }

        /// <summary>Reads the file; a missing file gives empty settings that Save creates.</summary>
        public static ScriptSettings Load(string path)
        {
            ScriptSettings settings = new ScriptSettings(path);
            string section = "";
            foreach (string raw in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); }
                else if (equals > 0 && !line.StartsWith(";")) { settings.SetValue(section, line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim()); }
            }
            return settings;
        }

        /// <summary>The value under the key, or the default when the key is missing or doesn't parse.</summary>
        public T GetValue<T>(string section, string name, T defaultValue)
        {
            try
            {
                return (T)Convert.ChangeType(sections[section][name], typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is KeyNotFoundException || e is FormatException || e is OverflowException || e is InvalidCastException)
            {
                return defaultValue;
            }
        }

        public void SetValue<T>(string section, string name, T value)
        {
            if (!sections.ContainsKey(section)) { sections[section] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); }
            sections[section][name] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public bool Save()
        {
            File.WriteAllLines(path, sections.SelectMany(s => new[] { "[" + s.Key + "]" }.Concat(s.Value.Select(v => v.Key + " = " + v.Value))));
            return true;
        }
    }
}
