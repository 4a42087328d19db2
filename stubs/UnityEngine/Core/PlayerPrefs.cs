// Stand-in for Unity's engine (UnityEngine): PlayerPrefs, kept in memory and saved as JSON to the file the host names.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static Store store = new Store();
        static string path;

        /// <summary>The JSON file the prefs live in: loaded when set, written on every change and on Save().</summary>
        public static string FilePath
        {
            get { return path; }
            set { path = value; Reload(); }
        }

        internal static void Reload()
        {
            store = path != null && File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) : new Store();
        }

        public static void Save()
        {
            if (path != null)
            {
                File.WriteAllText(path, JsonSerializer.Serialize(store));
            }
        }

        static void Set<T>(Dictionary<string, T> into, string key, T value)
        {
            Remove(key);
            into[key] = value;
            // Unity keeps changes in memory until Save or quit, while here every set writes the
            // whole file at once.
            Save();
        }

        static T Get<T>(Dictionary<string, T> from, string key, T defaultValue)
        {
            T v;
            return from.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value) { Set(store.ints, key, value); }
        public static void SetString(string key, string value) { Set(store.strings, key, value); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(store.ints, key, defaultValue); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(store.strings, key, defaultValue); }

        public static bool HasKey(string key)
        {
            return store.ints.ContainsKey(key) || store.strings.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            if (Remove(key))
            {
                Save();
            }
        }

        static bool Remove(string key) { return store.ints.Remove(key) | store.strings.Remove(key); }
    }
}
