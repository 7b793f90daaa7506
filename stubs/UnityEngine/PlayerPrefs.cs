// Stand-in for Unity's PlayerPrefs: kept in PlayerPrefs.json in Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath ?? Path.GetTempPath(), "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null && loadedFrom == FilePath) return values;
                values = new Dictionary<string, object>();
                loadedFrom = FilePath;
                if (File.Exists(loadedFrom))
                {
                    var o = JsonNode.Parse(File.ReadAllText(loadedFrom));
                    foreach (var kv in o["int"].AsObject()) values[kv.Key] = kv.Value.GetValue<int>();
                    foreach (var kv in o["float"].AsObject()) values[kv.Key] = kv.Value.GetValue<float>();
                    foreach (var kv in o["string"].AsObject()) values[kv.Key] = kv.Value.GetValue<string>();
                }
                return values;
            }
        }

        static T Get<T>(string key, T fallback) => Values.TryGetValue(key, out var v) && v is T t ? t : fallback;

        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);

        /// <summary>
        /// In this stub nothing reaches disk except through this call, while Unity also writes the
        /// prefs by itself when the application quits.
        /// </summary>
        public static void Save()
        {
            var o = new JsonObject { ["int"] = new JsonObject(), ["float"] = new JsonObject(), ["string"] = new JsonObject() };
            foreach (var kv in Values)
                o[kv.Value switch { int _ => "int", float _ => "float", _ => "string" }][kv.Key] =
                    kv.Value switch { int i => JsonValue.Create(i), float f => JsonValue.Create(f), _ => JsonValue.Create((string)kv.Value) };
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, o.ToJsonString(JsonUtility.Options(true)));
        }

        internal static void Reset() { values = null; loadedFrom = null; }
    }
}
