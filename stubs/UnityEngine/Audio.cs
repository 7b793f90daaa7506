// Stand-in for Unity's audio: only what the game's scripts call; clips hold their samples, sources
// keep their settings and play state, and nothing is heard.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Here Linear is 0, so rolloffMode defaults to Linear, while in Unity the enum starts with
    /// Logarithmic, its default.
    /// </summary>
    public enum AudioRolloffMode { Linear }

    public class AudioClip : Object
    {
        float[] data;
        int samples, channels;

        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

        public bool SetData(float[] values, int offsetSamples)
        {
            int start = offsetSamples * channels;
            if (values == null || start < 0 || start >= data.Length) return false;
            Array.Copy(values, 0, data, start, Math.Min(values.Length, data.Length - start));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        bool playing;
        float startedAt;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public bool ignoreListenerPause { get; set; }
        public float time { get; set; }

        // Playing from Play until Stop, or until a non-looping clip has run its length (real time).
        public bool isPlaying => playing && clip != null && isActiveAndEnabled
            && (loop || time + (Time.unscaledTime - startedAt) * Mathf.Abs(pitch) < clip.length);

        public void Play() { playing = true; startedAt = Time.unscaledTime; }
        public void Stop() { playing = false; time = 0f; }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
        /// <summary>
        /// Unity spawns a temporary object playing the clip, while this stub spawns nothing.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) { }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
