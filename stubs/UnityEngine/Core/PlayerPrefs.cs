// Stand-in for the Unity engine: PlayerPrefs kept in STUB_DATA_PATH/PlayerPrefs.json.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }
        static Store s_store;
        static string s_path;
        static readonly object s_lock = new object();
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        /// <summary>
        /// Preferences live in a JSON file under persistentDataPath and are read again when that
        /// path changes, while Unity keeps them in a platform store such as the Windows registry.
        /// </summary>
        static Store Data
        {
            get
            {
                if (s_store != null && s_path == FilePath) return s_store;
                s_store = null; s_path = FilePath;
                try { if (File.Exists(FilePath)) s_store = JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)); }
                catch (System.Exception e) { Debug.LogWarning("PlayerPrefs: unreadable " + FilePath + ": " + e.Message); }
                return s_store ?? (s_store = new Store());
            }
        }
        static T Get<T>(Dictionary<string, T> d, string key, T def) { lock (s_lock) return key != null && d.TryGetValue(key, out var v) ? v : def; }
        static void Set<T>(System.Func<Store, Dictionary<string, T>> pick, string key, T value)
        {
            lock (s_lock)
            {
                var s = Data; s.ints.Remove(key); s.floats.Remove(key); s.strings.Remove(key);
                pick(s)[key] = value;
                // Each change is written to the file at once, while Unity writes preferences to
                // disk only on Save or when the application quits.
                Write();
            }
        }
        static void Write() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Data, new JsonSerializerOptions { WriteIndented = true })); }

        public static int GetInt(string key, int defaultValue = 0) => Get(Data.ints, key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0f) => Get(Data.floats, key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(Data.strings, key, defaultValue);
        public static void SetInt(string key, int value) => Set(s => s.ints, key, value);
        public static void SetFloat(string key, float value) => Set(s => s.floats, key, value);
        public static void SetString(string key, string value) => Set(s => s.strings, key, value ?? "");
        public static bool HasKey(string key) { lock (s_lock) { var s = Data; return s.ints.ContainsKey(key) || s.floats.ContainsKey(key) || s.strings.ContainsKey(key); } }
        public static void DeleteKey(string key) { lock (s_lock) { var s = Data; s.ints.Remove(key); s.floats.Remove(key); s.strings.Remove(key); Write(); } }
        public static void DeleteAll() { lock (s_lock) { s_store = new Store(); Write(); } }
        public static void Save() { lock (s_lock) Write(); }
    }
}
