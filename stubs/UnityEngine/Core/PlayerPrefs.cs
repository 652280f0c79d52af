// Stand-in for UnityEngine.PlayerPrefs: a plain stand-in written from this program's callers.
// Kept in memory and written to playerprefs.json in Application.persistentDataPath on Save (and on quit).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{

    public static class PlayerPrefs
    {
        /// <summary>
        /// Unity's PlayerPrefs can only be called from the main thread and throws otherwise, while
        /// this stub takes a lock and accepts calls from any thread.
        /// </summary>
        private static readonly object Gate = new object();
        private static Dictionary<string, string[]> _values;
        private static string _file;

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        // Entries are [type, value] pairs; the file is read again when the data folder changes.
        private static Dictionary<string, string[]> Values
        {
            get
            {
                var path = FilePath;
                if (_values != null && _file == path) return _values;
                _file = path;
                _values = new Dictionary<string, string[]>();
                if (File.Exists(path))
                {
                    try
                    {
                        _values = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(path)) ?? _values;
                    }
                    catch (JsonException e)
                    {
                        Debug.LogWarning("PlayerPrefs file unreadable, starting empty: " + e.Message);
                    }
                }
                return _values;
            }
        }

        private static void Set(string key, string type, string value)
        {
            lock (Gate) Values[key] = new[] { type, value };
        }

        private static string Get(string key, string type)
        {
            lock (Gate) return Values.TryGetValue(key, out var v) && v.Length == 2 && v[0] == type ? v[1] : null;
        }

        public static void SetInt(string key, int value) { Set(key, "int", value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Set(key, "float", value.ToString("R", CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Set(key, "string", value ?? ""); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { var v = Get(key, "int"); return v != null ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue; }
        /// <summary>
        /// Unity also has a one-argument GetFloat that returns 0 for a missing key, but this stub
        /// has only the form with a default.
        /// </summary>
        public static float GetFloat(string key, float defaultValue) { var v = Get(key, "float"); return v != null ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, "string") ?? defaultValue; }

        public static bool HasKey(string key)
        {
            lock (Gate) return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            lock (Gate) Values.Remove(key);
        }

        public static void Save()
        {
            lock (Gate)
            {
                var values = Values;
                File.WriteAllText(_file, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
            }
        }
    }
}
