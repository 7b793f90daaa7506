// Stand-in for Unity's Application: the player's data folder, the build's scene list and Quit.
using System;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Application
    {
        public static string persistentDataPath { get; internal set; }
        public static bool isEditor => false;
        public static bool isFocused => true;
        public static int targetFrameRate { get; set; } = -1;

        public static bool CanStreamedLevelBeLoaded(string levelName) => Array.IndexOf(SceneManager.BuildScenes, levelName) >= 0;

        // Sends OnApplicationQuit, saves PlayerPrefs and ends the host's loop.
        public static void Quit()
        {
            if (!Host.Running) return;
            foreach (var b in MonoBehaviour.all.ToArray())
                if (b.awoken && !b.IsDestroyed) b.Send("OnApplicationQuit");
            PlayerPrefs.Save();
            Host.Running = false;
        }
    }
}
