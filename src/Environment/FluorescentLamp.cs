/*
 * Drives one lamp's light and glowing tube according to its role. An Ambient lamp registers its
 * light with the facility lighting and each frame sets the tube emission from the light's color
 * and intensity. An ExitWaitIndicator blinks amber while the checkpoint reports an NPC waiting to
 * exit. The tube uses its own material instance, created in Awake and destroyed in OnDestroy.
 */
using Project.Checkpoint;
using UnityEngine;

namespace Project.Environment
{
    [DisallowMultipleComponent]
    public class FluorescentLamp : MonoBehaviour
    {
        public enum LampRole
        {
            // Ordinary facility lamp: registered with the facility lighting, and the tube glow
            // follows the light's state every frame.
            Ambient,
            /// <summary>
            /// Amber lamp that blinks while an NPC is waiting to exit the checkpoint.
            /// </summary>
            ExitWaitIndicator
        }

        [SerializeField] private LampRole role;
        [SerializeField] private Light lampLight;
        [SerializeField] private Renderer tubeRenderer;
        [Tooltip("Tüpün parlaklığı; 1'in üstü bloom alır.")]
        [SerializeField] private float tubeGlow = 1.6f;
        [Header("Exit Wait Indicator")]
        [SerializeField] private Color exitWaitColor = new Color(1f, 0.55f, 0.05f);
        [SerializeField] private float exitWaitIntensity = 2.5f;
        [Tooltip("Saniyedeki yanıp sönme sayısı.")]
        [SerializeField] private float blinkRate = 2f;

        public LampRole Role => role;

        private static readonly int EmissionColorId = Shader.PropertyToID("_EmissionColor");
        private float baseIntensity = 1f;
        private Material tubeMaterial;
        /// <summary>
        /// Starts at an impossible color so the first SetTube call always writes.
        /// </summary>
        private Color lastEmission = new Color(-1f, -1f, -1f);

        private void Awake()
        {
            // Floored at 0.01 so the intensity ratio in Update never divides by zero.
            if (lampLight != null) baseIntensity = Mathf.Max(0.01f, lampLight.intensity);

            if (tubeRenderer != null)
            {
                tubeMaterial = tubeRenderer.material;
                tubeMaterial.EnableKeyword("_EMISSION");
            }

            if (role == LampRole.Ambient)
            {
                // If no FacilityLightingEffects is found, or lampLight is null, the light is not
                // registered and failure lighting does not touch it.
                FindFirstObjectByType<FacilityLightingEffects>()?.RegisterNormalLight(lampLight);
            }
            else
            {
                SetExitLight(false);
            }
        }

        private void Update()
        {
            if (role == LampRole.ExitWaitIndicator)
            {
                UpdateExitIndicator();
                return;
            }

            if (lampLight == null) return;

            bool on = lampLight.enabled && lampLight.intensity > 0.0f;
            // With glow 1.6 and a light dimmed from base 1 to 0.75, the tube gets color × 1.2, so
            // it follows the failure dimming and red tint.
            SetTube(on ? lampLight.color * (tubeGlow * lampLight.intensity / baseIntensity) : Color.black);
        }

        private void UpdateExitIndicator()
        {
            CheckpointManager checkpointManager = CheckpointManager.Instance;
            bool waiting = checkpointManager != null && checkpointManager.IsNPCWaitingToExit;
            // Repeat(t × rate, 1) below 0.5 is the first half of each cycle: at rate 2 the lamp is
            // on for 0.25 s and off for 0.25 s.
            SetExitLight(waiting && Mathf.Repeat(Time.time * blinkRate, 1f) < 0.5f);
        }

        private void SetExitLight(bool on)
        {
            if (lampLight != null)
            {
                lampLight.color = exitWaitColor;
                lampLight.intensity = exitWaitIntensity;
                lampLight.enabled = on;
            }

            SetTube(on ? exitWaitColor * tubeGlow : Color.black);
        }

        private void SetTube(Color emission)
        {
            // Skips the material write when the emission has not changed.
            if (tubeMaterial == null || emission == lastEmission) return;
            lastEmission = emission;
            if (tubeMaterial.HasProperty(EmissionColorId)) tubeMaterial.SetColor(EmissionColorId, emission);
        }

        private void OnDestroy()
        {
            if (tubeMaterial != null) Destroy(tubeMaterial);
        }
    }
}
