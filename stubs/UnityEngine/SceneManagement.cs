// Stand-in for Unity's scene management: the build holds "MainMenu" (0) and "TestScene" (1); the
// scenes' contents are made by the game's own sceneLoaded handlers.
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only Single exists here; Unity also has Additive.
    /// </summary>
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        internal int handle, index;
        public string name => handle == -1 ? "DontDestroyOnLoad" : handle == 0 ? null : SceneManager.BuildScenes[index];
        public int buildIndex => handle > 0 ? index : -1;
        public bool IsValid() => handle != 0;
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        internal static readonly string[] BuildScenes = { "MainMenu", "TestScene" };
        internal static readonly Scene DontDestroyScene = new Scene { handle = -1 };
        static Scene active;
        static int handles, pending = -1;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName)
        {
            int i = Array.IndexOf(BuildScenes, sceneName);
            if (i < 0) Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
            else pending = i;
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= BuildScenes.Length) Debug.LogError($"Cannot load scene: Invalid scene index {sceneBuildIndex}.");
            else pending = sceneBuildIndex;
        }

        // Makes the new scene active; objects created from here on belong to it.
        internal static void Open(int index)
        {
            active = new Scene { handle = ++handles, index = index };
            RenderSettings.Reset();
        }

        internal static void RaiseLoaded()
        {
            foreach (Action<Scene, LoadSceneMode> handler in sceneLoaded?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                try { handler(active, LoadSceneMode.Single); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        // A requested LoadScene takes effect at the end of the frame.
        internal static void EndOfFrame()
        {
            if (pending < 0) return;
            int index = pending;
            pending = -1;
            // As in Unity's Single load, the roots of every scene except DontDestroyOnLoad are
            // destroyed before the new scene opens.
            foreach (var root in Object.AllLive.OfType<GameObject>().Where(g => g.transform.parent is null && g.scene.handle != -1).ToList())
                Object.DestroyImmediate(root);
            Open(index);
            RaiseLoaded();
        }

        internal static void Reset()
        {
            active = default;
            pending = -1;
        }
    }
}
