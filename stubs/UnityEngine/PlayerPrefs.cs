// Stands in for the Unity engine: PlayerPrefs, kept in a JSON file under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Saved settings: numbers and text by key, in persistentDataPath/PlayerPrefs.json. Each change is
    /// written at once (and on Save), so the values survive the process.
    /// </summary>
    public static class PlayerPrefs
    {
        private class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        private static Store s_store;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        private static Store Values
        {
            get
            {
                if (s_store == null)
                {
                    Load();
                }
                return s_store;
            }
        }

        /// <summary>Reads the values from the file under the current persistentDataPath (none if there is no file).</summary>
        internal static void Load()
        {
            string file = FilePath;
            s_store = File.Exists(file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(file)) : new Store();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }

        public static bool HasKey(string key)
        {
            return Values.Ints.ContainsKey(key) || Values.Floats.ContainsKey(key) || Values.Strings.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Remove(key);
            Save();
        }

        public static void DeleteAll()
        {
            s_store = new Store();
            Save();
        }

        public static int GetInt(string key, int defaultValue)
        {
            return Values.Ints.GetValueOrDefault(key, defaultValue);
        }

        public static void SetInt(string key, int value)
        {
            Set(Values.Ints, key, value);
        }

        public static float GetFloat(string key, float defaultValue)
        {
            return Values.Floats.GetValueOrDefault(key, defaultValue);
        }

        public static void SetFloat(string key, float value)
        {
            Set(Values.Floats, key, value);
        }

        public static string GetString(string key, string defaultValue)
        {
            return Values.Strings.GetValueOrDefault(key, defaultValue);
        }

        public static void SetString(string key, string value)
        {
            Set(Values.Strings, key, value);
        }

        /// <summary>Keeps the value under the key in the table of its kind, and writes the file.</summary>
        private static void Set<T>(Dictionary<string, T> table, string key, T value)
        {
            Remove(key);
            table[key] = value;
            Save();
        }

        /// <summary>A key holds one value: setting it as one kind drops it as the others.</summary>
        private static void Remove(string key)
        {
            Values.Ints.Remove(key);
            Values.Floats.Remove(key);
            Values.Strings.Remove(key);
        }
    }
}
