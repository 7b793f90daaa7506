/*
 * Switches the facility lighting between a normal state and a generator-failure state. Start
 * captures each normal light's scene intensity and color as its base, then subscribes to task and
 * shift events. A GeneratorTask starting triggers the failure look, and resolving it, or a new
 * shift while failing, restores normal light. Each switch runs as one coroutine that dims and
 * reddens the normal lights, while the emergency lights flicker from Update with Perlin noise for
 * as long as the failure flag is set. Lights in switchedOffLights stay disabled through every
 * change.
 */
using System.Collections.Generic;
using UnityEngine;
using Project.Tasks;
using Project.Core;

namespace Project.Environment
{
    [DisallowMultipleComponent]
    public class FacilityLightingEffects : MonoBehaviour
    {
        [Header("Primary Facility Lights")]
        [Tooltip("Normalde yanan ana floresan ve tavan ışıkları.")]
        [SerializeField] private List<Light> normalFacilityLights = new List<Light>();
        /// <summary>
        /// Multiplies the captured base intensity in every state; a base of 2 with 1.5 gives 3
        /// under normal light.
        /// </summary>
        [Tooltip("Ana ışıkların sahnedeki kendi yoğunluklarına uygulanan çarpan (1 = sahnede ayarlandığı gibi).")]
        [Range(0f, 3f)]
        [SerializeField] private float normalIntensityMultiplier = 1.0f;

        [Header("Emergency Alarm Lights")]
        [Tooltip("Jeneratör arızalandığında devreye giren kırmızı alarm ışıkları.")]
        [SerializeField] private List<Light> emergencyLights = new List<Light>();
        [SerializeField] private Color emergencyColor = Color.red;
        [SerializeField] private float maxEmergencyIntensity = 1.5f;

        /// <summary>
        /// failureIntensityFactor is the fraction of normal intensity kept at full failure: base 2,
        /// multiplier 1 and 0.75 give 1.5.
        /// </summary>
        [Header("Generator Failure Look")]
        [Tooltip("Arızada ana ışıklar sönmez; bu orana kısılıp kırmızıya döner (oyuncu önünü görebilsin).")]
        [Range(0f, 1f)]
        [SerializeField] private float failureIntensityFactor = 0.75f;
        /// <summary>
        /// How far the failure color moves from the light's base color toward emergencyColor; 0.85
        /// means 85% of the way.
        /// </summary>
        [Tooltip("Arızada ana ışık renginin acil durum rengine ne kadar kayacağı.")]
        [Range(0f, 1f)]
        [SerializeField] private float failureRedTint = 0.85f;

        /// <summary>
        /// Scales Time.time before Perlin sampling, so higher values make the emergency flicker
        /// change faster.
        /// </summary>
        [Header("Flicker Settings")]
        [Tooltip("Acil durum ışıklarının titreme sıklığı.")]
        [SerializeField] private float flickerSpeed = 16.0f;
        [SerializeField] private float minFlickerIntensity = 0.2f;

        /// <summary>
        /// Set at once by TriggerEmergencyLighting and RestoreNormalLighting, before their
        /// transitions run; Update flickers only while it is true.
        /// </summary>
        private bool isGeneratorFailing;
        /// <summary>
        /// Holds the running transition so the next one can stop it first; two routines would
        /// otherwise write the same lights every frame.
        /// </summary>
        private Coroutine lightTransitionCoroutine;
        /// <summary>
        /// Base values are written only the first time a light is seen and are never overwritten,
        /// so dimming and tinting never feed back into the reference values.
        /// </summary>
        private readonly Dictionary<Light, float> baseIntensities = new Dictionary<Light, float>();
        private readonly Dictionary<Light, Color> baseColors = new Dictionary<Light, Color>();
        private readonly HashSet<Light> switchedOffLights = new HashSet<Light>();
        /// <summary>
        /// Kept so OnDestroy unsubscribes from the same DayManager it subscribed to.
        /// </summary>
        private DayManager boundDayManager;

        /// <summary>
        /// Registers a runtime light as a normal facility light so generator failure treatment
        /// applies to it as well.
        /// </summary>
        public void RegisterNormalLight(Light light)
        {
            // The light's current intensity and color become its base at this moment. A light
            // registered after a failure transition has finished keeps its own look until the next
            // transition.
            if (light == null)
            {
                return;
            }

            if (!normalFacilityLights.Contains(light))
            {
                normalFacilityLights.Add(light);
            }

            if (!baseIntensities.ContainsKey(light))
            {
                baseIntensities[light] = light.intensity;
            }

            if (!baseColors.ContainsKey(light))
            {
                baseColors[light] = light.color;
            }
        }

        /// <summary>
        /// Marks a light as switched off (or on again) so lighting state changes keep it dark.
        /// </summary>
        public void SetLightSwitchedOff(Light light, bool switchedOff)
        {
            // Every state change reads this set, so a switched-off light stays dark through
            // failure and restore; switching it back on only re-enables it and leaves intensity
            // and color as they are.
            if (light == null)
            {
                return;
            }

            if (switchedOff)
            {
                switchedOffLights.Add(light);
            }
            else
            {
                switchedOffLights.Remove(light);
            }

            light.enabled = !switchedOff;
        }

        private void Start()
        {
            // Start runs after every Awake, so lamps that registered in Awake already have bases
            // and are skipped by the capture loop.
            InitializeLights();
            // Global TaskManager eventlerini dinleyip durumu otomatik senkronize et (Zero-Coupling).
            BindTaskEvents();
        }

        private void OnDestroy()
        {
            UnbindTaskEvents();
        }

        private void InitializeLights()
        {
            foreach (Light normalLight in normalFacilityLights)
            {
                if (normalLight == null)
                {
                    continue;
                }

                if (!baseIntensities.ContainsKey(normalLight))
                {
                    baseIntensities[normalLight] = normalLight.intensity;
                }

                if (!baseColors.ContainsKey(normalLight))
                {
                    baseColors[normalLight] = normalLight.color;
                }
            }

            // Applies base times multiplier to the normal lights and turns the emergency lights
            // off, so the scene starts in the normal state however the lights were set up.
            SetNormalLightsState(enabled: true, factor: normalIntensityMultiplier);
            SetEmergencyLightsState(enabled: false, intensity: 0.0f);
        }

        private void BindTaskEvents()
        {
            // If no TaskManager exists when Start runs, generator tasks never change the lighting
            // through this component.
            if (TaskManager.Instance != null)
            {
                TaskManager.Instance.OnTaskStarted += HandleTaskStarted;
                TaskManager.Instance.OnTaskResolved += HandleTaskResolved;
            }

            // A new shift starts with normal lighting even if a failure was still active.
            boundDayManager = GameManager.Instance != null ? GameManager.Instance.DayManager : null;
            if (boundDayManager != null)
            {
                boundDayManager.OnShiftStarted += HandleShiftStarted;
            }
        }

        private void HandleShiftStarted(int day)
        {
            // New shift: clear a leftover failure look.
            if (isGeneratorFailing)
            {
                RestoreNormalLighting();
            }
        }

        private void UnbindTaskEvents()
        {
            if (TaskManager.Instance != null)
            {
                TaskManager.Instance.OnTaskStarted -= HandleTaskStarted;
                TaskManager.Instance.OnTaskResolved -= HandleTaskResolved;
            }

            if (boundDayManager != null)
            {
                boundDayManager.OnShiftStarted -= HandleShiftStarted;
                boundDayManager = null;
            }
        }

        private void Update()
        {
            if (isGeneratorFailing)
            {
                // Runs every frame while failing and overrides the intensity the emergency routine
                // set.
                ApplyEmergencyFlicker();
            }
        }

        private void HandleTaskStarted(TaskBase task)
        {
            if (task is GeneratorTask)
            {
                TriggerEmergencyLighting();
            }
        }

        private void HandleTaskResolved(TaskBase task)
        {
            if (task is GeneratorTask)
            {
                RestoreNormalLighting();
            }
        }

        /// <summary>
        /// Triggers smooth transition and flickering red emergency light state.
        /// </summary>
        public void TriggerEmergencyLighting()
        {
            isGeneratorFailing = true;
            
            if (lightTransitionCoroutine != null)
            {
                StopCoroutine(lightTransitionCoroutine);
            }
            lightTransitionCoroutine = StartCoroutine(TransitionToEmergencyRoutine());
        }

        /// <summary>
        /// Restores steady normal facility lighting.
        /// </summary>
        public void RestoreNormalLighting()
        {
            isGeneratorFailing = false;
            
            if (lightTransitionCoroutine != null)
            {
                StopCoroutine(lightTransitionCoroutine);
            }
            lightTransitionCoroutine = StartCoroutine(TransitionToNormalRoutine());
        }

        private void ApplyEmergencyFlicker()
        {
            float noise = Mathf.PerlinNoise(Time.time * flickerSpeed, 0.0f);
            // With min 0.2, max 1.5 and noise 0.5, the emergency lights get 0.85.
            float pulsedIntensity = Mathf.Lerp(minFlickerIntensity, maxEmergencyIntensity, noise);

            for (int i = 0; i < emergencyLights.Count; i++)
            {
                if (emergencyLights[i] != null)
                {
                    emergencyLights[i].intensity = pulsedIntensity;
                }
            }
        }

        /// <summary>
        /// Ramps progress from 0 to 1 over 0.6 s; the loop exits with elapsed at or just past 0.6,
        /// and the final call pins the look at exactly progress 1.
        /// </summary>
        private System.Collections.IEnumerator TransitionToEmergencyRoutine()
        {
            float elapsed = 0.0f;
            float duration = 0.6f;

            // Emergency lights come on at full intensity at once, and from then on Update's
            // flicker sets their intensity each frame.
            SetEmergencyLightsState(enabled: true, intensity: maxEmergencyIntensity);

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                ApplyFailureLook(Mathf.Clamp01(elapsed / duration));
                yield return null;
            }

            ApplyFailureLook(1f);
        }

        /// <summary>
        /// Turns the emergency lights off first, then fades the failure look from full (progress 1)
        /// back to none over 1 s; if an emergency ramp was interrupted partway, the lights jump to
        /// full failure before fading.
        /// </summary>
        private System.Collections.IEnumerator TransitionToNormalRoutine()
        {
            SetEmergencyLightsState(enabled: false, intensity: 0.0f);

            float elapsed = 0.0f;
            float duration = 1.0f;

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                ApplyFailureLook(1f - Mathf.Clamp01(elapsed / duration));
                yield return null;
            }

            SetNormalLightsState(enabled: true, factor: normalIntensityMultiplier);
        }

        private void SetNormalLightsState(bool enabled, float factor)
        {
            for (int i = 0; i < normalFacilityLights.Count; i++)
            {
                if (normalFacilityLights[i] != null)
                {
                    normalFacilityLights[i].enabled = enabled && !switchedOffLights.Contains(normalFacilityLights[i]);
                    normalFacilityLights[i].intensity = BaseIntensity(normalFacilityLights[i]) * factor;
                    normalFacilityLights[i].color = BaseColor(normalFacilityLights[i]);
                }
            }
        }

        private float BaseIntensity(Light light)
        {
            // A light with no captured base falls back to its present values, so its result is its
            // current intensity times the factor.
            if (!baseIntensities.TryGetValue(light, out float baseIntensity)) return light.intensity;
            return baseIntensity;
        }

        private Color BaseColor(Light light)
        {
            if (!baseColors.TryGetValue(light, out Color baseColor)) return light.color;
            return baseColor;
        }

        // Failure look = lights do NOT go out (a dark base is unplayable); they stay ON, dimmed and
        // tinted blood-red, so the player can still see. progress 0..1.
        private void ApplyFailureLook(float progress)
        {
            foreach (Light light in normalFacilityLights)
            {
                if (light == null) continue;
                Color normalFluorescentColor = BaseColor(light);
                light.enabled = !switchedOffLights.Contains(light);
                // At progress 0.5, base 2, multiplier 1 and factor 0.75 give 2 × 0.875 = 1.75.
                light.intensity = BaseIntensity(light) * normalIntensityMultiplier * Mathf.Lerp(1f, failureIntensityFactor, progress);
                // At progress 0.5 with tint 0.85, the color sits 42.5% of the way from the base
                // color to emergencyColor.
                light.color = Color.Lerp(normalFluorescentColor, Color.Lerp(normalFluorescentColor, emergencyColor, failureRedTint), progress);
            }
        }

        private void SetEmergencyLightsState(bool enabled, float intensity)
        {
            for (int i = 0; i < emergencyLights.Count; i++)
            {
                if (emergencyLights[i] != null)
                {
                    emergencyLights[i].enabled = enabled;
                    emergencyLights[i].color = emergencyColor;
                    emergencyLights[i].intensity = intensity;
                }
            }
        }
    }
}
