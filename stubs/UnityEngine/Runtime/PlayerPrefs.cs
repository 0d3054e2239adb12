// Stand-in for Unity's PlayerPrefs (UnityEngine): real, in memory and in PlayerPrefs.txt under Application.persistentDataPath, written at every change and at Save.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.txt";
        static readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.Ordinal);
        static string loadedFrom;

        /// <summary>Stand-in only: the file the preferences live in.</summary>
        public static string filePath
        {
            get { return Path.Combine(Application.persistentDataPath, FileName); }
        }

        /// <summary>Stand-in only: forgets the values in memory and reads the file again (as a new run of the player would).</summary>
        public static void ReloadFromDisk()
        {
            values.Clear();
            loadedFrom = filePath;
            if (!File.Exists(loadedFrom))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(loadedFrom, Encoding.UTF8))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3)
                {
                    continue;
                }
                string key = Unescape(parts[0]), raw = Unescape(parts[2]);
                int i;
                float f;
                if (parts[1] == "i" && int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
                {
                    values[key] = i;
                }
                else if (parts[1] == "f" && float.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
                {
                    values[key] = f;
                }
                else if (parts[1] == "s")
                {
                    values[key] = raw;
                }
            }
        }

        // A test may point Application.persistentDataPath elsewhere: the preferences follow the folder.
        static void EnsureLoaded()
        {
            if (loadedFrom != filePath)
            {
                ReloadFromDisk();
            }
        }

        static T Get<T>(string key, T defaultValue)
        {
            EnsureLoaded();
            object v;
            return key != null && values.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
        }

        static void Set(string key, object value)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            EnsureLoaded();
            values[key] = value;
            // Each change is written to disk at once here, while Unity keeps changes in memory
            // until Save is called or the player quits.
            Save();
        }

        public static int GetInt(string key)
        {
            return Get(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            return Get(key, defaultValue);
        }

        public static float GetFloat(string key)
        {
            return Get(key, 0f);
        }

        public static float GetFloat(string key, float defaultValue)
        {
            return Get(key, defaultValue);
        }

        public static string GetString(string key)
        {
            return Get(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            return Get(key, defaultValue);
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, value);
        }

        public static void SetString(string key, string value)
        {
            Set(key, value ?? "");
        }

        public static bool HasKey(string key)
        {
            EnsureLoaded();
            return key != null && values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            EnsureLoaded();
            if (key != null && values.Remove(key))
            {
                // As with Set, a removal is written to disk at once rather than at the next Save
                // or on quit.
                Save();
            }
        }

        public static void DeleteAll()
        {
            EnsureLoaded();
            values.Clear();
            Save();
        }

        // One line per key: key, type (i/f/s), value; tab-separated, backslash-escaped.
        public static void Save()
        {
            EnsureLoaded();
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in values)
            {
                string type, raw;
                if (pair.Value is int)
                {
                    type = "i";
                    raw = ((int)pair.Value).ToString(CultureInfo.InvariantCulture);
                }
                else if (pair.Value is float)
                {
                    type = "f";
                    raw = ((float)pair.Value).ToString("R", CultureInfo.InvariantCulture);
                }
                else
                {
                    type = "s";
                    raw = (string)pair.Value;
                }
                sb.Append(Escape(pair.Key)).Append('\t').Append(type).Append('\t').Append(Escape(raw)).Append('\n');
            }
            string tmp = loadedFrom + "." + Environment.ProcessId + ".tmp";
            try
            {
                File.WriteAllText(tmp, sb.ToString(), new UTF8Encoding(false));
                File.Move(tmp, loadedFrom, true);
            }
            catch (IOException e)
            {
                Debug.LogWarning("PlayerPrefs could not be written to " + loadedFrom + ": " + e.Message);
            }
        }

        static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        static string Unescape(string s)
        {
            if (s.IndexOf('\\') < 0)
            {
                return s;
            }
            StringBuilder sb = new StringBuilder(s.Length);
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
