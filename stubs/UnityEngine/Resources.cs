// Stand-in for Unity's Resources: the game's data assets are JSON files under Resources/ next to
// the game assembly, read into ScriptableObjects; other asset kinds are not there and load as null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        static IEnumerable<string> Roots => new[] { AppContext.BaseDirectory, Host.GameFolder }
            .Where(d => d != null).Select(d => Path.Combine(d, "Resources")).Distinct().Where(Directory.Exists);

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        internal static Object Load(string path, Type type)
        {
            if (loaded.TryGetValue(path, out var known) && !known.IsDestroyed) return type.IsInstanceOfType(known) ? known : null;
            string file = Roots.Select(r => Path.Combine(r, path + ".json")).FirstOrDefault(File.Exists);
            if (file == null || type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type)) return null;
            var asset = ScriptableObject.CreateInstance(type);
            asset.name = Path.GetFileName(path);
            loaded[path] = asset;
            JsonUtility.FromJsonOverwrite(File.ReadAllText(file), asset);
            return asset;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var found = new List<T>();
            foreach (var root in Roots)
            {
                string dir = Path.Combine(root, path);
                if (!Directory.Exists(dir)) continue;
                foreach (var f in Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                    if (Load(Path.ChangeExtension(Path.GetRelativePath(root, f), null).Replace('\\', '/'), typeof(T)) is T t && !found.Contains(t))
                        found.Add(t);
            }
            return found.ToArray();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.AllLive.OfType<T>().ToArray();

        static readonly Dictionary<string, Object> builtin = new Dictionary<string, Object>();

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            // For an unknown type this stub makes an empty object of T named after the file, where
            // Unity returns its own built-in asset.
            if (!builtin.TryGetValue(path, out var o) || o.IsDestroyed)
                builtin[path] = o = (Object)Activator.CreateInstance(typeof(T), true);
            o.name = Path.GetFileNameWithoutExtension(path);
            return o as T;
        }

        internal static void Reset() { loaded.Clear(); builtin.Clear(); }
    }
}
