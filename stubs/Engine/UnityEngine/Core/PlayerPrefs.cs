/* Part of the Unity engine stand-in: typed key/value preferences kept in
 * Application.persistentDataPath/playerprefs.json ({"int":{..},"float":{..},"string":{..}}), written on
 * every change; Reload() re-reads the file as a restart would. */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine {
    /// <summary>
    /// Keeps the preferences in a dictionary loaded on first use and writes all three typed
    /// sections as JSON on each save, unlike Unity, which keeps them in a platform store. Reload
    /// parses the file with a small reader; if the file is damaged, it logs a warning and keeps the
    /// entries read before the error.
    /// </summary>
    public static class PlayerPrefs {
        static Dictionary<string, object> values;

        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");
        static Dictionary<string, object> Values { get { if (values == null) Reload(); return values; } }

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void SetInt(string key, int value) { Values[key] = value; Save(); }
        public static void SetFloat(string key, float value) { Values[key] = value; Save(); }
        public static void SetString(string key, string value) { Values[key] = value ?? ""; Save(); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }

        /// <summary>Writes the preferences file.</summary>
        public static void Save() {
            if (values == null) return;
            var sb = new StringBuilder("{");
            foreach (var (section, type) in new[] { ("int", typeof(int)), ("float", typeof(float)), ("string", typeof(string)) }) {
                if (sb.Length > 1) sb.Append(',');
                sb.Append('\n').Append(Quote(section)).Append(": {");
                bool first = true;
                foreach (var kv in values) {
                    if (kv.Value.GetType() != type) continue;
                    sb.Append(first ? "\n  " : ",\n  ").Append(Quote(kv.Key)).Append(": ");
                    sb.Append(kv.Value is string s ? Quote(s) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture));
                    first = false;
                }
                sb.Append('}');
            }
            sb.Append("\n}\n");
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, sb.ToString());
        }

        /// <summary>Driver: forgets the values in memory and reads the file again.</summary>
        public static void Reload() {
            values = new Dictionary<string, object>();
            if (!File.Exists(FilePath)) return;
            try {
                var text = File.ReadAllText(FilePath);
                int i = 0;
                Expect(text, ref i, '{');
                while (Peek(text, ref i) == '"') {
                    string section = ReadString(text, ref i);
                    Expect(text, ref i, ':'); Expect(text, ref i, '{');
                    while (Peek(text, ref i) == '"') {
                        string key = ReadString(text, ref i);
                        Expect(text, ref i, ':');
                        if (Peek(text, ref i) == '"') values[key] = ReadString(text, ref i);
                        else {
                            int start = i;
                            while (i < text.Length && ",}\n\r ".IndexOf(text[i]) < 0) i++;
                            var num = text.Substring(start, i - start);
                            // A number in any section other than "int" is read back as a float.
                            values[key] = section == "int" ? int.Parse(num, CultureInfo.InvariantCulture) : (object)float.Parse(num, CultureInfo.InvariantCulture);
                        }
                        if (Peek(text, ref i) == ',') i++;
                    }
                    Expect(text, ref i, '}');
                    if (Peek(text, ref i) == ',') i++;
                }
            } catch (Exception e) {
                Debug.LogWarning("PlayerPrefs file unreadable, starting empty: " + e.Message);
            }
        }

        static char Peek(string t, ref int i) { while (i < t.Length && char.IsWhiteSpace(t[i])) i++; return i < t.Length ? t[i] : '\0'; }
        static void Expect(string t, ref int i, char c) { if (Peek(t, ref i) != c) throw new FormatException($"'{c}' expected at {i}"); i++; }

        static string ReadString(string t, ref int i) {
            Expect(t, ref i, '"');
            var sb = new StringBuilder();
            while (t[i] != '"') {
                char c = t[i++];
                if (c != '\\') { sb.Append(c); continue; }
                c = t[i++];
                switch (c) {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'u': sb.Append((char)Convert.ToInt32(t.Substring(i, 4), 16)); i += 4; break;
                    default: sb.Append(c); break;
                }
            }
            i++;
            return sb.ToString();
        }

        static string Quote(string s) {
            var sb = new StringBuilder("\"");
            foreach (char c in s) {
                switch (c) {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default: if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c); break;
                }
            }
            return sb.Append('"').ToString();
        }
    }
}
