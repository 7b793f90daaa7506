using System.Collections;
using UnityEngine;
using Project.Core;

namespace Project.Player
{
    /// <summary>
    /// Trauma-driven localized positional and rotational camera jitter.
    /// Handles short Hit Stop time dilations and local transform offset cleanup.
    /// </summary>
    [DisallowMultipleComponent]
    public class CameraShake : MonoBehaviour
    {
        [Header("Trauma Decay")]
        [Tooltip("Trauma lost per second.")]
        [SerializeField] private float decay = 1.35f;
        
        [Header("Max Shake Limits")]
        [Tooltip("Maximum positional offset at trauma = 1.0")]
        [SerializeField] private Vector3 maxOffset = new Vector3(0.08f, 0.08f, 0.04f);
        [Tooltip("Maximum rotational angle in degrees at trauma = 1.0")]
        [SerializeField] private Vector3 maxAngles = new Vector3(4f, 4f, 5.5f);
        
        [Header("Noise Settings")]
        [SerializeField] private float frequency = 26f;

        public static CameraShake Instance { get; private set; }

        private float trauma = 0f;
        private float timeSeed = 0f;
        private bool isHitStopping = false;
        private Vector3 appliedOffset = Vector3.zero;

        public float CurrentTrauma => trauma;

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                // Removes only this component, not its GameObject.
                Destroy(this);
                return;
            }
            Instance = this;
            timeSeed = Random.Range(0f, 100f);
        }

        /// <summary>
        /// Strips only this script's shake contribution from the local position.
        /// </summary>
        public void ClearOffset()
        {
            if (appliedOffset == Vector3.zero) return;
            transform.localPosition -= appliedOffset;
            appliedOffset = Vector3.zero;
        }

        public void AddTrauma(float amount)
        {
            trauma = Mathf.Clamp01(trauma + amount);
        }

        /// <summary>
        /// Applies a camera trauma kick.
        /// </summary>
        public void Shake(float amount) => AddTrauma(amount);

        /// <summary>
        /// Triggers a hit stop slowdown lasting in realtime.
        /// </summary>
        public void DoHitStop(float duration = 0.05f, float slowScale = 0.05f)
        {
            // Overlapping requests are ignored, as is a non-positive duration.
            if (isHitStopping || duration <= 0f) return;
            StartCoroutine(HitStopRoutine(duration, slowScale));
        }

        private IEnumerator HitStopRoutine(float duration, float slowScale)
        {
            isHitStopping = true;
            Time.timeScale = slowScale;
            // Realtime wait, because at a 0.05 time scale a scaled 0.05 s wait would take about 1
            // s of real time.
            yield return new WaitForSecondsRealtime(duration);
            // Resume Time.timeScale based on state, falling back to 0 if paused mid-slowdown!
            Time.timeScale = GameManager.Instance == null || GameManager.Instance.CurrentState == GameState.ShiftActive ? 1f : 0f;
            isHitStopping = false;
        }

        public bool IsSuspended { get; set; } = false;

        private void LateUpdate()
        {
            if (IsSuspended)
            {
                trauma = 0f;
                appliedOffset = Vector3.zero;
                return;
            }

            // Strictly obey pause blockers from GameManager!
            if (Time.timeScale <= 0f || !GameManager.IsGameplayInputAllowed)
            {
                // Trauma is dropped so shake does not resume after unpausing.
                trauma = 0f;
                ClearOffset();
                return;
            }

            if (trauma > 0f)
            {
                // Decay uses scaled time, so hit stop slows the fade; at 1.35 per second, full
                // trauma fades in about 0.74 s.
                trauma = Mathf.Max(0f, trauma - decay * Time.deltaTime);
                // Squaring softens small kicks: trauma 0.5 gives power 0.25, so at most 0.02 on X.
                float power = trauma * trauma; // Non-linear quadratic curve

                float timeOffset = (Time.time + timeSeed) * frequency;
                // Noise near 0..1 is remapped to about -1..1; each axis samples a different line
                // so axes move independently.
                float offsetX = maxOffset.x * power * (Mathf.PerlinNoise(timeOffset, 0.5f) * 2f - 1f);
                float offsetY = maxOffset.y * power * (Mathf.PerlinNoise(0.5f, timeOffset) * 2f - 1f);
                float offsetZ = maxOffset.z * power * (Mathf.PerlinNoise(timeOffset, timeOffset) * 2f - 1f);

                float rotX = maxAngles.x * power * Mathf.Sin(timeOffset * 1.3f);
                float rotY = maxAngles.y * power * Mathf.Cos(timeOffset * 1.7f);
                float rotZ = maxAngles.z * power * Mathf.Sin(timeOffset * 0.9f);

                // Positional jitter on top of whatever any sibling script set this frame.
                Vector3 newOffset = new Vector3(offsetX, offsetY, offsetZ);
                // Only the change since last frame is applied, so other scripts' writes to
                // localPosition survive; an old offset of 0.02 and a new one of 0.05 add 0.03.
                transform.localPosition += newOffset - appliedOffset;
                appliedOffset = newOffset;

                // Apply rotational jitter on top of the current local rotation
                transform.localRotation = transform.localRotation * Quaternion.Euler(rotX, rotY, rotZ);
            }
            else
            {
                // Resting path: remove the positional offset and reset yaw and roll.
                ClearOffset();

                Vector3 euler = transform.localEulerAngles;
                // Pitch is kept; the small threshold skips rewriting an already level rotation.
                if (Mathf.Abs(euler.z) > 0.001f || Mathf.Abs(euler.y) > 0.001f)
                {
                    transform.localEulerAngles = new Vector3(euler.x, 0f, 0f);
                }
            }
        }
    }
}
