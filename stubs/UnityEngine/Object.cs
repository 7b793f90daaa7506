// Stand-in for Unity's Object: identity, Unity's null semantics, Destroy, Instantiate and Find*,
// only what the game's scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum HideFlags { HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None }
    public enum FindObjectsInactive { Exclude, Include }

    public class Object
    {
        static int nextId;
        static readonly List<Object> all = new List<Object>();
        static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        readonly int id = ++nextId;
        string objName = "";
        internal bool IsDestroyed;

        public Object() { all.Add(this); }

        public virtual string name { get => objName; set => objName = value; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => id;
        public override string ToString() => IsDestroyed ? "null" : $"{name} ({GetType().FullName})";

        static bool Dead(Object o) => o is null || o.IsDestroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);

        internal static IEnumerable<Object> AllLive => all.Where(o => !o.IsDestroyed);

        // ---- destroying ----
        public static void Destroy(Object obj, float t = 0f)
        {
            if (!Dead(obj)) pendingDestroy.Add((obj, Time.time + t));
        }

        public static void DestroyImmediate(Object obj)
        {
            if (Dead(obj)) return;
            if (obj is GameObject go) go.DestroyNow();
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
            else obj.IsDestroyed = true;
        }

        // End of frame: destroys what is due and forgets the dead.
        internal static void EndOfFrame()
        {
            var due = pendingDestroy.Where(p => p.at <= Time.time).ToList();
            pendingDestroy.RemoveAll(p => p.at <= Time.time);
            foreach (var p in due) DestroyImmediate(p.obj);
            all.RemoveAll(o => o.IsDestroyed);
        }

        internal static void ResetAll()
        {
            foreach (var go in AllLive.OfType<GameObject>().Where(g => g.transform.parent == null).ToList()) DestroyImmediate(go);
            foreach (var o in all) o.IsDestroyed = true;
            all.Clear();
            pendingDestroy.Clear();
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.sceneRef = SceneManagement.SceneManager.DontDestroyScene;
        }

        // ---- finding ----
        // As in Unity, objects flagged not to be saved are left out of the scene searches.
        static bool Found(Object o, bool inactive) => o.hideFlags != HideFlags.HideAndDontSave && o switch
        {
            GameObject g => inactive || g.activeInHierarchy,
            Component c => inactive || c.gameObject.activeInHierarchy,
            _ => true,
        };

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode = FindObjectsSortMode.None) where T : Object =>
            FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);

        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode = FindObjectsSortMode.None) where T : Object =>
            AllLive.OfType<T>().Where(o => Found(o, inactive == FindObjectsInactive.Include)).ToArray();

        public static T FindFirstObjectByType<T>() where T : Object => AllLive.OfType<T>().FirstOrDefault(o => Found(o, false));
        public static T FindAnyObjectByType<T>() where T : Object => FindFirstObjectByType<T>();

        // ---- cloning ----
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var go = original as GameObject ?? (original as Component)?.gameObject;
            // Only GameObjects and components are cloned here; Unity's Instantiate also copies
            // other objects such as ScriptableObjects or materials.
            if (go == null) throw new ArgumentException("Instantiate: only GameObjects and components can be cloned");
            var map = new Dictionary<Object, Object>();
            GameObject clone = go.CloneHierarchy(map);
            foreach (var kv in map) if (kv.Key is Component c) CopyFields(c, (Component)kv.Value, map);
            clone.name = go.name + "(Clone)";
            clone.transform.SetPositionAndRotation(position, rotation);
            clone.ActivateCloned();
            return (T)map[original];
        }

        // Copies the fields of one component onto its clone. Engine types keep their state in plain
        // fields and get all of them; game scripts get what Unity serializes. References into the
        // cloned hierarchy are remapped, lists and arrays are copied, [Serializable] classes deep-copied.
        internal static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Transform); t = t.BaseType)
            {
                bool engine = t.Namespace != null && t.Namespace.StartsWith("Unity");
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (engine ? !typeof(Delegate).IsAssignableFrom(f.FieldType) : JsonUtility.Serialized(f))
                        f.SetValue(dst, CloneValue(f.GetValue(src), map));
            }
        }

        static object CloneValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var c) ? c : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CloneValue(a.GetValue(i), map), i);
                    return arr;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) list.Add(CloneValue(e, map));
                    return list;
            }
            var type = v.GetType();
            // Structs are copied whole, so Object references inside them keep pointing at the
            // originals, whereas Unity's cloning remaps them into the copy.
            if (type.IsValueType || !JsonUtility.SerializableClass(type)) return v;
            var copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
            foreach (var f in JsonUtility.Fields(type)) f.SetValue(copy, CloneValue(f.GetValue(v), map));
            return copy;
        }
    }
}
