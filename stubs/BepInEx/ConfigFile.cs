// Stand-in for BepInEx's configuration (BepInEx.Configuration): a file of [section] headers and
// "key = value" lines. A bound entry takes its value from the file where the key is there, else its
// default, and the file is written back with every bound entry, its description as a comment.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    /// <summary>
    /// Reads the file once and rewrites it on each Bind; binding a section and key again adds a
    /// second entry, unlike BepInEx, which returns the first.
    /// </summary>
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<(string section, string key), string> read = new Dictionary<(string, string), string>();
        private readonly List<(string section, string key, string description, Func<object> value)> bound = new List<(string, string, string, Func<object>)>();

        public ConfigFile(string path)
        {
            this.path = path;
            string section = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path).Select(l => l.Trim()) : new string[0])
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                }
                else if (!line.StartsWith("#") && equals > 0)
                {
                    read[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>
            {
                Value = read.TryGetValue((section, key), out string text) ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue,
            };
            bound.Add((section, key, description, () => entry.Value));
            var file = new StringBuilder();
            foreach (var group in bound.GroupBy(b => b.section))
            {
                file.AppendLine($"[{group.Key}]");
                foreach (var setting in group)
                {
                    file.AppendLine("## " + setting.description).AppendLine(setting.key + " = " + Convert.ToString(setting.value(), CultureInfo.InvariantCulture)).AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, file.ToString());
            return entry;
        }
    }

    public class ConfigEntry<T>
    {
        /// <summary>
        /// Setting it never saves the file here, unlike BepInEx, which saves by default.
        /// </summary>
        public T Value { get; set; }
    }
}
