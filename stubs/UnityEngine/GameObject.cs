// Stand-in for Unity's GameObject: components, activation (Awake/OnEnable/OnDisable), destruction,
// cloning, Find and CreatePrimitive, only what the game's scripts call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool activeSelfF = true, dying;
        internal Scene sceneRef = SceneManager.GetActiveScene();

        public GameObject(string name) { this.name = name; AddComponent(typeof(Transform)); }
        public GameObject(string name, params Type[] components) : this(name) { foreach (var t in components) AddComponent(t); }
        GameObject(GameObject src) { name = src.name; tag = src.tag; layer = src.layer; hideFlags = src.hideFlags; activeSelfF = src.activeSelfF; }

        public Transform transform { get; private set; }
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag in this stub. Unity throws when a tag that is not
        /// defined in the project is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public Scene scene => transform.root.gameObject.sceneRef;
        public bool activeSelf => activeSelfF;
        public bool activeInHierarchy => activeSelfF && !IsDestroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type t)
        {
            // A destroyed object gives null here, where Unity throws a MissingReferenceException.
            if (IsDestroyed) return null;
            if (transform is not null && typeof(Transform).IsAssignableFrom(t))
                return t.IsInstanceOfType(transform) ? transform : ReplaceTransform(t);
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                if (!r.type.IsAbstract && GetComponent(r.type) == null) AddComponent(r.type);
            var c = Attach((Component)Activator.CreateInstance(t, true));
            if (activeInHierarchy) Wake(c);
            return c;
        }

        Component Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            if (c is Transform tr) transform = tr;
            return c;
        }

        // AddComponent<RectTransform>() swaps the plain Transform for the derived one.
        Component ReplaceTransform(Type t)
        {
            var old = transform;
            var nt = (Transform)Activator.CreateInstance(t, true);
            nt.go = this;
            nt.TakeOver(old);
            components[components.IndexOf(old)] = nt;
            old.IsDestroyed = true;
            transform = nt;
            return nt;
        }

        Component GetComponent(Type t) => components.FirstOrDefault(t.IsInstanceOfType);
        public T GetComponent<T>() { foreach (var c in components) if (c is T t) return t; return default; }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }

        IEnumerable<GameObject> Tree(bool inactive)
        {
            if (!inactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in transform.children.ToArray())
                foreach (var g in child.gameObject.Tree(inactive)) yield return g;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Tree(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) =>
            Tree(includeInactive).SelectMany(g => g.components.OfType<T>()).FirstOrDefault();
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.components) if (c is T found) return found;
            return default;
        }

        // ---- activation ----
        public void SetActive(bool value)
        {
            if (activeSelfF == value || IsDestroyed) return;
            bool was = activeInHierarchy;
            activeSelfF = value;
            if (was != activeInHierarchy) HierarchyActiveChanged(!was);
        }

        internal void HierarchyActiveChanged(bool on)
        {
            foreach (var c in components.ToArray())
            {
                if (on && !activeInHierarchy) return;
                if (on) Wake(c);
                else { Sleep(c); (c as MonoBehaviour)?.StopAllCoroutines(); }
            }
            foreach (var child in transform.children.ToArray())
                if (child.gameObject.activeSelf && (!on || child.gameObject.activeInHierarchy))
                    child.gameObject.HierarchyActiveChanged(on);
        }

        // Awake once, then OnEnable if enabled; the object is active in the hierarchy.
        internal void Wake(Component c)
        {
            if (c.IsDestroyed) return;
            if (!c.awoken)
            {
                c.awoken = true;
                (c as MonoBehaviour)?.Send("Awake");
            }
            if (!c.live && c.EnabledSelf && activeInHierarchy && !c.IsDestroyed)
            {
                c.live = true;
                c.OnEngineEnable();
                (c as MonoBehaviour)?.Send("OnEnable");
            }
        }

        internal void Sleep(Component c)
        {
            if (!c.live) return;
            c.live = false;
            c.OnEngineDisable();
            (c as MonoBehaviour)?.Send("OnDisable");
        }

        // ---- destruction ----
        internal void DestroyNow()
        {
            if (IsDestroyed || dying) return;
            var tree = Tree(true).ToList();
            foreach (var g in tree) g.dying = true;
            if (activeInHierarchy) HierarchyActiveChanged(false);
            foreach (var c in tree.SelectMany(g => g.components).ToList()) Ended(c);
            foreach (var g in tree) g.IsDestroyed = true;
            transform.parent?.children.Remove(transform);
        }

        internal void RemoveComponent(Component c)
        {
            // Destroying a Transform is silently ignored in this stub, where Unity logs an error
            // and keeps the component.
            if (c is Transform || c.IsDestroyed) return;
            Sleep(c);
            (c as MonoBehaviour)?.StopAllCoroutines();
            Ended(c);
            components.Remove(c);
        }

        static void Ended(Component c)
        {
            if (c.awoken) (c as MonoBehaviour)?.Send("OnDestroy");
            c.OnEngineDestroy();
            c.IsDestroyed = true;
        }

        // ---- cloning (Object.Instantiate) ----
        internal GameObject CloneHierarchy(Dictionary<Object, Object> map)
        {
            var g = new GameObject(this);
            map[this] = g;
            foreach (var c in components)
            {
                var copy = g.Attach((Component)Activator.CreateInstance(c.GetType(), true));
                map[c] = copy;
                if (c is Behaviour b) ((Behaviour)copy).enabledF = b.enabledF;
            }
            g.transform.CopyLocal(transform);
            foreach (var child in transform.children)
            {
                var cc = child.gameObject.CloneHierarchy(map);
                cc.transform.parentF = g.transform;
                g.transform.children.Add(cc.transform);
            }
            return g;
        }

        internal void ActivateCloned() { if (activeInHierarchy) HierarchyActiveChanged(true); }

        // ---- finding ----
        public static GameObject Find(string name)
        {
            var parts = name.TrimStart('/').Split('/');
            string rest = string.Join("/", parts.Skip(1));
            foreach (var g in AllLive.OfType<GameObject>())
            {
                if (g.name != parts[0] || !g.activeInHierarchy || (name.StartsWith("/") && g.transform.parent != null)) continue;
                var t = rest.Length == 0 ? g.transform : g.transform.Find(rest);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws for an
        /// undefined tag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) =>
            AllLive.OfType<GameObject>().FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.ForPrimitive(type.ToString());
            go.AddComponent<MeshRenderer>();
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                default: go.AddComponent<MeshCollider>(); break;
            }
            return go;
        }
    }
}
