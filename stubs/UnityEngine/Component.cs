// Stand-in for Unity's Component, Behaviour and MonoBehaviour: the scripts' messages are found by
// reflection (any access level, up the class chain) and called as Unity calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken, live;

        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go?.name; set => go.name = value; }
        public bool CompareTag(string tag) => go.tag == tag;

        public T GetComponent<T>() => go.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);

        // Hooks for the engine's own components: called when the component starts or stops taking
        // part (enabled and active in the hierarchy) and when it is destroyed.
        internal virtual bool EnabledSelf => true;
        internal virtual void OnEngineEnable() { }
        internal virtual void OnEngineDisable() { }
        internal virtual void OnEngineDestroy() { }
    }

    public class Behaviour : Component
    {
        internal bool enabledF = true;
        internal override bool EnabledSelf => enabledF;

        public bool enabled
        {
            get => enabledF;
            set
            {
                if (enabledF == value) return;
                enabledF = value;
                if (go == null || IsDestroyed || !go.activeInHierarchy) return;
                if (value) go.Wake(this); else go.Sleep(this);
            }
        }

        public bool isActiveAndEnabled => enabledF && !IsDestroyed && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> all = new List<MonoBehaviour>();
        internal static bool orderDirty;
        internal bool started;
        internal readonly List<Coroutine> routines = new List<Coroutine>();

        public MonoBehaviour() { all.Add(this); orderDirty = true; }

        // ---- messages ----
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        static MethodInfo Find(Type type, string name, int argc)
        {
            if (methods.TryGetValue((type, name, argc), out var m)) return m;
            for (var t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .Where(x => x.Name == name && x.GetParameters().Length <= argc)
                     .OrderByDescending(x => x.GetParameters().Length).FirstOrDefault();
            return methods[(type, name, argc)] = m;
        }

        // Calls a Unity message if the script has it; an exception is logged and the frame goes on.
        internal object Send(string name, params object[] args)
        {
            var m = Find(GetType(), name, args.Length);
            if (m == null) return null;
            try { return m.Invoke(this, m.GetParameters().Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return null;
        }

        /// <summary>
        /// Only the DefaultExecutionOrder attribute sets the order in this stub. Unity also applies
        /// orders set in the Script Execution Order project settings.
        /// </summary>
        internal static int Order(MonoBehaviour b) =>
            b.GetType().GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;

        // ---- coroutines and Invoke ----
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!go.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            routines.Add(c);
            c.Run();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.done = true;
            routines.Remove(routine);
        }

        public void StopAllCoroutines()
        {
            foreach (var c in routines) c.done = true;
            routines.Clear();
        }

        internal static readonly List<(MonoBehaviour b, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        public void Invoke(string methodName, float time) => invokes.Add((this, methodName, Time.time + time));

        internal static void RunInvokes()
        {
            var due = invokes.Where(i => i.at <= Time.time).ToList();
            invokes.RemoveAll(i => i.at <= Time.time);
            // If the named parameterless method is not found, Send returns null and nothing is
            // logged. Unity logs an error saying the method couldn't be called.
            foreach (var i in due) if (!i.b.IsDestroyed) i.b.Send(i.method);
        }
    }
}
