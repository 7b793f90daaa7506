/*
 * Sets the facility's mood with lights and sound. While a generator task is active it dims and
 * reddens scene lights and pulses an emergency light; it flashes a booth light on each security
 * error and plays a synthesized distant groan at random intervals. A singleton is created
 * automatically after scene load if none is placed. Start snapshots the scene's lights, then
 * creates its own two point lights, then subscribes to TaskManager and ErrorManager. Update runs
 * the generator lighting and the ambient sound timer each frame. Restoration works from the
 * snapshot, so lights return to the values they had when Start ran.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Project.Tasks;
using Project.Core;

namespace Project.Core
{
    [DisallowMultipleComponent]
    public class FacilityAtmosphereManager : MonoBehaviour
    {
        public static FacilityAtmosphereManager Instance { get; private set; }
        
        [Header("Emergency Lighting")]
        [SerializeField] private Color emergencyRedColor = new Color(1.0f, 0.08f, 0.05f);
        [SerializeField] private float emergencyStrobeSpeed = 3.5f;
        
        [Tooltip("Jeneratör arızasında tesis ışıklarının kısılma oranı (0.15 iken her yer kararıyordu).")]
        [Range(0f, 1f)]
        [SerializeField] private float generatorFailureLightFactor = 0.75f;
        [Range(0f, 1f)]
        [SerializeField] private float generatorFailureRedTint = 0.85f;
        
        [Header("Ambient Random Horror Sounds")]
        [SerializeField] private float minAmbientInterval = 25f;
        /// <summary>
        /// The next ambient cue is picked at a random number of seconds between these two bounds,
        /// drawn again each time.
        /// </summary>
        [SerializeField] private float maxAmbientInterval = 48f;

        private List<OriginalLightData> cachedLights = new List<OriginalLightData>();
        private Light emergencyStrobeLight;
        private Light boothAlarmLight; // Gişe alarm ışığı
        /// <summary>
        /// Set when a generator task starts and cleared when it resolves; the emergency lighting in
        /// Update only runs while this is true.
        /// </summary>
        private bool isGeneratorFailed = false;
        /// <summary>
        /// Absolute Time.time at which the next groan plays.
        /// </summary>
        private float nextAmbientSoundTime = 0f;

        private AudioSource atmosphericSfxSource;
        /// <summary>
        /// Kept so a new error flash can stop the running one, instead of two routines fighting
        /// over the booth light.
        /// </summary>
        private Coroutine errorFlashCoroutine;

        /// <summary>
        /// Runs once after the first scene finishes loading and creates a bare GameObject carrying
        /// this component when the scene has none.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void EnsureInstance()
        {
            if (Instance == null && FindFirstObjectByType<FacilityAtmosphereManager>() == null)
            {
                GameObject atmosphereGo = new GameObject("FacilityAtmosphereManager");
                atmosphereGo.AddComponent<FacilityAtmosphereManager>();
            }
        }

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;

            // Added without checking for an existing AudioSource, so the groans get a source of
            // their own.
            atmosphericSfxSource = gameObject.AddComponent<AudioSource>();
            atmosphericSfxSource.playOnAwake = false;
            
            // With the defaults, the first groan plays 25 to 48 s after Awake rather than at once.
            ScheduleNextAmbientSound();
        }

        private void Start()
        {
            // Lights are cached before SetupEmergencyLights creates the strobe and booth lights,
            // so those two are never dimmed, tinted or restored with the scene lights. Lights
            // added to the scene after Start are not in the cache either.
            CacheSceneLights();
            SetupEmergencyLights();
            BindEvents();
        }

        private void OnDestroy()
        {
            UnbindEvents();
        }

        private void CacheSceneLights()
        {
            cachedLights.Clear();
            Light[] allLights = FindObjectsByType<Light>(FindObjectsSortMode.None);
            foreach (Light sceneLight in allLights)
            {
                // Directional lights and lights whose names contain StatusLight or MuzzleFlash are
                // left out, so a failure never dims or tints them.
                if (sceneLight.type != LightType.Directional && !sceneLight.name.Contains("StatusLight") && !sceneLight.name.Contains("MuzzleFlash"))
                {
                    cachedLights.Add(new OriginalLightData
                    {
                        light = sceneLight,
                        color = sceneLight.color,
                        intensity = sceneLight.intensity
                    });
                }
            }
        }

        private void SetupEmergencyLights()
        {
            GameObject strobeGo = new GameObject("Facility_EmergencyStrobeLight");
            strobeGo.transform.SetParent(this.transform, false);
            // Set as a world position after parenting, so the light sits at fixed scene
            // coordinates whatever this object's transform is.
            strobeGo.transform.position = new Vector3(0f, 3.2f, 2f);
            
            emergencyStrobeLight = strobeGo.AddComponent<Light>();
            emergencyStrobeLight.type = LightType.Point;
            emergencyStrobeLight.color = emergencyRedColor;
            emergencyStrobeLight.intensity = 0f;
            emergencyStrobeLight.range = 14f;
            // Both lights start disabled at zero intensity and are switched on only by a generator
            // failure or an error flash.
            emergencyStrobeLight.enabled = false;

            // Gişe / Booth Alarm Panel Light
            GameObject boothGo = new GameObject("Booth_SecurityViolationLight");
            boothGo.transform.SetParent(this.transform, false);
            boothGo.transform.position = new Vector3(0f, 2.4f, 0f);
            
            boothAlarmLight = boothGo.AddComponent<Light>();
            boothAlarmLight.type = LightType.Point;
            boothAlarmLight.color = new Color(1.0f, 0.15f, 0.05f);
            boothAlarmLight.intensity = 0f;
            boothAlarmLight.range = 6.5f;
            boothAlarmLight.enabled = false;
        }

        private void BindEvents()
        {
            if (TaskManager.Instance != null)
            {
                TaskManager.Instance.OnTaskStarted += HandleTaskStarted;
                TaskManager.Instance.OnTaskResolved += HandleTaskResolved;
            }

            if (ErrorManager.Instance != null)
            {
                ErrorManager.Instance.OnErrorAdded += HandleErrorAdded;
            }
        }

        private void UnbindEvents()
        {
            if (TaskManager.Instance != null)
            {
                TaskManager.Instance.OnTaskStarted -= HandleTaskStarted;
                TaskManager.Instance.OnTaskResolved -= HandleTaskResolved;
            }

            if (ErrorManager.Instance != null)
            {
                ErrorManager.Instance.OnErrorAdded -= HandleErrorAdded;
            }
        }

        private void Update()
        {
            HandleGeneratorEmergencyLighting();
            HandleDistantAtmosphericAudio();
        }

        private void HandleGeneratorEmergencyLighting()
        {
            if (!isGeneratorFailed) return;

            // Dynamik acil durum kırmızı ışık strobe (yanıp sönme) efekti
            if (emergencyStrobeLight != null)
            {
                // Maps the sine from −1..1 to 0..1; at speed 3.5 one pulse lasts about 2π/3.5 ≈
                // 1.8 s, swinging intensity between 0.8 and 3.8.
                float lerpValue = (Mathf.Sin(Time.time * emergencyStrobeSpeed) + 1f) * 0.5f;
                emergencyStrobeLight.intensity = Mathf.Lerp(0.8f, 3.8f, lerpValue);
            }
            
            // Sadece ortam ışıklarının intensitesini hafifçe kırp, tamamen yok etme!
            if (Random.value < 0.12f) 
            {
                // On roughly 12% of frames, each cached light gets a fresh random level, giving an
                // irregular flicker; with a factor of 0.75, each light lands between 0.45 and 0.75
                // of its original intensity. Colors keep the red tint set when the failure began.
                foreach (var data in cachedLights)
                {
                    if (data.light == null) continue;
                    
                    float randomDrop = Random.Range(0.6f, 1.0f) * generatorFailureLightFactor;
                    data.light.intensity = data.intensity * randomDrop;
                }
            }
        }

        private void HandleDistantAtmosphericAudio()
        {
            // Checked every frame; after a cue plays, the next time is drawn again from the
            // interval.
            if (Time.time >= nextAmbientSoundTime)
            {
                PlayDistantAmbientHorrorCue();
                ScheduleNextAmbientSound();
            }
        }

        private void ScheduleNextAmbientSound()
        {
            nextAmbientSoundTime = Time.time + Random.Range(minAmbientInterval, maxAmbientInterval);
        }

        private void PlayDistantAmbientHorrorCue()
        {
            if (atmosphericSfxSource == null) return;

            // A fresh clip is synthesized for each cue, so each groan carries different random
            // noise.
            AudioClip groanClip = SynthesizeDistantGroan();
            atmosphericSfxSource.PlayOneShot(groanClip, 0.45f);
        }

        private void HandleTaskStarted(TaskBase task)
        {
            // Only a GeneratorTask starting changes the lighting; other task types are ignored
            // here.
            if (task is GeneratorTask)
            {
                isGeneratorFailed = true;
                
                // Acil durum kırmızısı ışığını aktif et
                if (emergencyStrobeLight != null)
                {
                    emergencyStrobeLight.enabled = true;
                }

                // Tesis ışıklarını kısar ve kırmızıya çeker
                foreach (var data in cachedLights)
                {
                    if (data.light != null)
                    {
                        // Intensity and color are both derived from the cached originals rather
                        // than the current values, so a repeated start does not compound the
                        // dimming.
                        data.light.intensity = data.intensity * generatorFailureLightFactor;
                        data.light.color = Color.Lerp(data.color, emergencyRedColor, generatorFailureRedTint);
                    }
                }

                Debug.Log("<color=#ff2222><b>[ATMOSPHERE] Jeneratör arızası! Acil durum kırmızı aydınlatması devrede.</b></color>");
            }
        }

        private void HandleTaskResolved(TaskBase task)
        {
            if (task is GeneratorTask)
            {
                // Only the task's type is checked, not its state, so a generator task that ends in
                // failure restores the lights just as a repair does.
                isGeneratorFailed = false;

                // Acil durum kırmızısını kapat
                if (emergencyStrobeLight != null)
                {
                    emergencyStrobeLight.enabled = false;
                    emergencyStrobeLight.intensity = 0f;
                }

                // Işıkları kısa bir güç dalgalanmasıyla orijinal parlaklıklarına geri yükle
                StartCoroutine(PowerRestorationSurgeRoutine());

                Debug.Log("<color=#55ff55><b>[ATMOSPHERE] Jeneratör onarıldı! Şebeke gücü geri geldi.</b></color>");
            }
        }

        private IEnumerator PowerRestorationSurgeRoutine()
        {
            // Ani güç patlaması
            foreach (var data in cachedLights)
            {
                if (data.light != null)
                {
                    // The surge runs at 140% for 0.12 s, drops to 30% for 0.08 s, then settles on
                    // the cached values, about 0.2 s in all; colors return to their originals in
                    // the first step.
                    data.light.intensity = data.intensity * 1.4f;
                    data.light.color = data.color;
                }
            }

            yield return new WaitForSeconds(0.12f);

            // Kısa düşüş
            foreach (var data in cachedLights)
            {
                if (data.light != null)
                {
                    data.light.intensity = data.intensity * 0.3f;
                }
            }

            yield return new WaitForSeconds(0.08f);

            // Normal şebeke değerleri
            foreach (var data in cachedLights)
            {
                if (data.light != null)
                {
                    data.light.intensity = data.intensity;
                    data.light.color = data.color;
                }
            }
        }

        private void HandleErrorAdded(int addedAmount, int totalErrors)
        {
            // Each new error stops any running flash and starts over, so rapid errors keep the
            // light pulsing rather than overlapping.
            if (errorFlashCoroutine != null) StopCoroutine(errorFlashCoroutine);
            errorFlashCoroutine = StartCoroutine(BoothErrorAlarmRoutine());
        }

        private IEnumerator BoothErrorAlarmRoutine()
        {
            // Without a booth light the routine ends at once.
            if (boothAlarmLight == null) yield break;

            boothAlarmLight.enabled = true;
            float duration = 1.35f;
            float elapsed = 0f;

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                
                // Pulsating rapid strobing effect around security booth
                float pulse = Mathf.PingPong(elapsed * 6.0f, 1f);
                // PingPong(elapsed × 6, 1) completes an up-and-down cycle every 1/3 s, giving
                // about four pulses over the 1.35 s duration between intensities 0.2 and 3.2.
                boothAlarmLight.intensity = Mathf.Lerp(0.2f, 3.2f, pulse);
                
                yield return null;
            }

            // The light is zeroed and disabled at the end, so it stays off between errors.
            boothAlarmLight.intensity = 0f;
            boothAlarmLight.enabled = false;
        }

        private AudioClip SynthesizeDistantGroan()
        {
            int sampleRate = 22050;
            float duration = 2.4f;
            // 22050 × 2.4 gives 52920 mono samples.
            int sampleCount = (int)(sampleRate * duration);
            float[] samples = new float[sampleCount];

            for (int i = 0; i < sampleCount; i++)
            {
                float time = (float)i / sampleRate;
                // Half a sine wave spread over the clip fades in from silence, peaks at the
                // midpoint and fades back to silence at the end.
                float envelope = Mathf.Sin((time / duration) * Mathf.PI);
                
                // The frequency input falls linearly from 45 to 28 across the length of the clip.
                float frequency = Mathf.Lerp(45f, 28f, (time / duration)); 
                float growl = Mathf.Sin(2f * Mathf.PI * frequency * time);
                
                float noise = (Random.value * 2f - 1f) * 0.08f;
                
                // Peak amplitude is at most 0.7 + 0.08 = 0.78, inside the −1 to 1 sample range.
                samples[i] = (growl * 0.7f + noise) * envelope;
            }

            AudioClip clip = AudioClip.Create("Procedural_DistantGroan", sampleCount, 1, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }

        /// <summary>
        /// A snapshot taken in CacheSceneLights; writes go through the light reference, so the
        /// struct copies read in foreach still change the real lights.
        /// </summary>
        private struct OriginalLightData
        {
            public Light light;
            public Color color;
            public float intensity;
        }
    }
}
