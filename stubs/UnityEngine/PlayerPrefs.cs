// Stand-in for the Unity engine: PlayerPrefs, kept in a plain text file (Host.PrefsPath), read lazily and written on every Set. Not Unity's code; written from the game's calls.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_values;
        static string s_loadedFrom;

        static Dictionary<string, object> Values
        {
            get
            {
                string path = Host.PrefsPath;
                if (s_values == null || s_loadedFrom != path) Load(path);
                return s_values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key ?? "", out object v) && v is int i ? i : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key ?? "", out object v) && v is float f ? f : defaultValue;

        /// <summary>
        /// Each Set writes the whole file at once in this stub, unlike Unity, which keeps changes
        /// in memory until Save is called or the application quits.
        /// </summary>
        public static void SetInt(string key, int value)
        {
            Values[key ?? ""] = value;
            Save();
        }

        public static void SetFloat(string key, float value)
        {
            Values[key ?? ""] = value;
            Save();
        }


        public static void Save()
        {
            var text = new StringBuilder();
            foreach (var pair in Values)
            {
                string type = pair.Value is int ? "int" : "float";
                string value = pair.Value is int i ? i.ToString(CultureInfo.InvariantCulture) : ((float)pair.Value).ToString("R", CultureInfo.InvariantCulture);
                text.Append(type).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(value).Append('\n');
            }
            File.WriteAllText(s_loadedFrom, text.ToString());
        }

        // Forgets what was read, so the file is read again when next asked (a new run).
        internal static void Forget() => s_values = null;

        static void Load(string path)
        {
            s_values = new Dictionary<string, object>();
            s_loadedFrom = path;
            if (!File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3) continue;
                string key = Unescape(parts[1]);
                if (parts[0] == "int" && int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) s_values[key] = i;
                else if (parts[0] == "float" && float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) s_values[key] = f;
            }
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        static string Unescape(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
