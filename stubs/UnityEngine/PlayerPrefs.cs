// Stand-in for Unity's PlayerPrefs (UnityEngine): ints and floats kept in prefs.json in the data folder.
using System;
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
        }

        static Store store;
        static bool dirty, hooked;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "prefs.json"); } }

        static Store Data
        {
            get
            {
                if (store != null) return store;
                // Unsaved changes are written when the process exits, where Unity writes
                // preferences to disk on application quit.
                if (!hooked) { hooked = true; AppDomain.CurrentDomain.ProcessExit += (s, e) => { if (dirty) Save(); }; }
                store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) ?? new Store() : new Store();
                return store;
            }
        }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Data.ints.TryGetValue(key, out var v) ? v : defaultValue; }
        public static void SetInt(string key, int value) { Data.floats.Remove(key); Data.ints[key] = value; dirty = true; }
        public static float GetFloat(string key, float defaultValue) { return Data.floats.TryGetValue(key, out var v) ? v : defaultValue; }
        public static void SetFloat(string key, float value) { Data.ints.Remove(key); Data.floats[key] = value; dirty = true; }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Data, new JsonSerializerOptions { WriteIndented = true }));
            dirty = false;
        }

        internal static void ResetCache() { store = null; dirty = false; }
    }
}
