// Stand-in for Unity's engine API: PlayerPrefs (string values kept in a JSON file in Application.persistentDataPath).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static string FilePath { get { return System.IO.Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        // Loaded on first use, and again when persistentDataPath changes.
        static Dictionary<string, string> Values
        {
            get
            {
                string path = FilePath;
                if (values == null || loadedFrom != path)
                {
                    values = System.IO.File.Exists(path)
                        ? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(path))
                        : new Dictionary<string, string>();
                    loadedFrom = path;
                }
                return values;
            }
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            string v;
            return Values.TryGetValue(key, out v) ? v : defaultValue;
        }
        /// <summary>
        /// This writes the file on every call, while Unity keeps changes in memory until Save or
        /// quit.
        /// </summary>
        public static void SetString(string key, string value) { Values[key] = value; Save(); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }

        public static void Save()
        {
            System.IO.File.WriteAllText(FilePath, System.Text.Json.JsonSerializer.Serialize(Values));
        }
    }
}
