// Stand-in for the Unity player's main loop (not Unity API): boots the game assembly and steps
// frames of 1/60 s real time for the console player and the tests.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        static float fixedAccumulator;

        public static bool Running { get; internal set; } = true;
        internal static string GameFolder { get; private set; }

        // Runs the [RuntimeInitializeOnLoadMethod] methods in Unity's order around loading the first scene.
        public static void Boot(Assembly game, string firstScene = "MainMenu", string dataPath = null)
        {
            int index = Array.IndexOf(SceneManager.BuildScenes, firstScene);
            if (index < 0) throw new ArgumentException($"Scene '{firstScene}' is not in the build");
            GameFolder = Path.GetDirectoryName(game.Location);
            string home = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            Application.persistentDataPath = dataPath ?? Path.Combine(home != "" ? home : Path.GetTempPath(), "UnityStandIn", game.GetName().Name);
            Directory.CreateDirectory(Application.persistentDataPath);
            Running = true;

            var init = game.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.a != null).ToList();
            void Run(RuntimeInitializeLoadType when)
            {
                foreach (var (m, a) in init)
                    if (a.loadType == when)
                        try { m.Invoke(null, null); }
                        catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }

            // Only three load types are run here. Unity also runs AfterAssembliesLoaded and
            // BeforeSplashScreen methods between SubsystemRegistration and BeforeSceneLoad.
            Run(RuntimeInitializeLoadType.SubsystemRegistration);
            SceneManager.Open(index);
            Run(RuntimeInitializeLoadType.BeforeSceneLoad);
            SceneManager.RaiseLoaded();
            Run(RuntimeInitializeLoadType.AfterSceneLoad);
            Object.EndOfFrame();
        }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames && Running; i++) Frame();
        }

        // Destroys everything and resets the engine's static state (for tests).
        public static void Reset()
        {
            Object.ResetAll();
            MonoBehaviour.all.Clear();
            MonoBehaviour.invokes.Clear();
            Time.Reset();
            SceneManager.Reset();
            PlayerPrefs.Reset();
            Resources.Reset();
            HostInput.Reset();
            RenderSettings.Reset();
            Random.Reset();
            Application.persistentDataPath = null;
            fixedAccumulator = 0f;
            Running = true;
        }

        static MonoBehaviour[] Ordered()
        {
            if (MonoBehaviour.orderDirty)
            {
                var sorted = MonoBehaviour.all.Where(b => !b.IsDestroyed).OrderBy(MonoBehaviour.Order).ToList();
                MonoBehaviour.all.Clear();
                MonoBehaviour.all.AddRange(sorted);
                MonoBehaviour.orderDirty = false;
            }
            return MonoBehaviour.all.ToArray();
        }

        static void Each(string message)
        {
            foreach (var b in Ordered())
                if (b.started && b.isActiveAndEnabled) b.Send(message);
        }

        static void Starts()
        {
            foreach (var b in Ordered())
                if (!b.started && b.awoken && b.isActiveAndEnabled)
                {
                    b.started = true;
                    if (b.Send("Start") is System.Collections.IEnumerator routine) b.StartCoroutine(routine);
                }
        }

        static void Frame()
        {
            Time.BeginFrame();
            HostInput.BeginFrame();
            for (fixedAccumulator += Time.deltaTime; fixedAccumulator >= Time.fixedDeltaTime; fixedAccumulator -= Time.fixedDeltaTime)
            {
                Time.inFixedStep = true;
                Starts();
                Each("FixedUpdate");
                Physics.StepBodies(Time.fixedDeltaTime);
                Time.inFixedStep = false;
            }
            Starts();
            Each("Update");
            AI.NavMesh.TickAgents(Time.deltaTime);
            foreach (var b in Ordered())
                foreach (var c in b.routines.ToArray()) c.Tick();
            MonoBehaviour.RunInvokes();
            Starts();
            Each("LateUpdate");
            GuiFrame.Begin();
            // OnGUI is sent once per frame here. Unity sends it at least twice per frame, once for
            // layout and once for repaint, and again for each input event.
            Each("OnGUI");
            GuiFrame.End();
            HostInput.EndFrame();
            SceneManager.EndOfFrame();
            Object.EndOfFrame();
            MonoBehaviour.all.RemoveAll(b => b.IsDestroyed);
        }
    }
}
