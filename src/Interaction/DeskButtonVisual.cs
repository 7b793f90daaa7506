/*
 * Animates a console button press and plays a click built in code. Press resets a timer and starts
 * the clip, and Update then sinks the button and raises it again along its own up axis over one
 * duration. After that it parks the timer at -1 until the next press. The rest position is
 * captured once in Awake, and every press moves the button relative to it.
 */
using UnityEngine;

namespace Project.Interaction
{
    /// <summary>
    /// Drives the console button. Pressing it briefly sinks the button along its own
    /// up axis and plays a short switch click.
    /// </summary>
    [DisallowMultipleComponent]
    public class DeskButtonVisual : MonoBehaviour
    {
        [SerializeField] private float travel = 0.012f;
        [SerializeField] private float duration = 0.2f;
        [SerializeField] private float clickVolume = 0.6f;

        private Vector3 restPosition;
        /// <summary>
        /// -1 means idle, and Update skips all work while it is negative.
        /// </summary>
        private float   timer = -1f;
        private AudioSource audioSource;
        private AudioClip clickClip;

        private void Awake()
        {
            restPosition = transform.position;

            audioSource               = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake   = false;
            audioSource.spatialBlend  = 0.8f;
            audioSource.maxDistance   = 8f;

            int sampleRate = 44100;
            int lengthSamples = Mathf.FloorToInt(sampleRate * 0.05f);
            float[] samples = new float[lengthSamples];
            for (int i = 0; i < lengthSamples; i++)
            {
                float t = i / (float)sampleRate;
                float tone  = Mathf.Sin(2f * Mathf.PI * 2200f * t) * 0.4f;
                float noise = (Random.value * 2f - 1f) * 0.4f;
                // exp(-110t) drops the click to about 0.4% by its 0.05 s end.
                samples[i] = (tone + noise) * Mathf.Exp(-t * 110f);
            }
            clickClip = AudioClip.Create("ConsoleClick", lengthSamples, 1, sampleRate, false);
            clickClip.SetData(samples, 0);
        }

        public void Press()
        {
            timer = 0f;
            audioSource.PlayOneShot(clickClip, clickVolume);
        }

        private void Update()
        {
            if (timer < 0f) return;

            // Unscaled time keeps the press animating while timeScale is zero.
            timer += Time.unscaledDeltaTime;
            float normalized = Mathf.Clamp01(timer / Mathf.Max(0.01f, duration));
            // sin(πn) goes 0→1→0, so with the defaults the button is pushed the full 0.012 m at
            // 0.1 s and is back up at 0.2 s.
            float push = Mathf.Sin(normalized * Mathf.PI) * travel;
            transform.position = restPosition - transform.up * push;

            if (normalized >= 1f) timer = -1f;
        }
    }
}
