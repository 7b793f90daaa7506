/*
 * Drives a hand-held UV beam while the inventory's selected item is a UV detector and the scan key
 * or a gamepad input is held. Awake finds the camera, builds or adopts a spot light, adds two
 * AudioSources with synthesized clips and sets the beam to tier 0; Update then switches the light
 * and looping hum on at press and off at release. Each scanning frame sphere-casts from the screen
 * centre, lights every detectable that has an active trace, and sets a per-frame reveal flag that
 * drives a rate-limited chirp. The illumination strength comes from how fast the camera is
 * turning. SetBeamTier, ScanRadius and ScanRange change the beam and keep the light's cone and
 * range in step with the cast.
 */
using System;
using UnityEngine;
using Project.UV;
using Project.NPC;

namespace Project.Player
{
    [DisallowMultipleComponent]
    public class PlayerUVScanner : MonoBehaviour
    {
        /// <summary>
        /// If left empty, a spot light is created under the camera in SetupUVLight; an assigned
        /// light keeps its own colour and range but still gets its cone angle and intensity
        /// overwritten at runtime.
        /// </summary>
        [Header("Lighting & Visual Feedback")]
        [Tooltip("Optional UV spot light attached to camera or hand.")]
        [SerializeField] private Light uvLight;

        [Header("References")]
        [SerializeField] private Camera playerCamera;

        [Header("Scanning Parameters")]
        [Tooltip("Effective reach of the UV scanner beam.")]
        [SerializeField] private float scanRange = 6.0f;
        [Tooltip("Beam radius for SphereCast tolerance.")]
        [SerializeField] private float scanRadius = 0.85f;
        [Tooltip("Layer mask checked for detectable entities.")]
        [SerializeField] private LayerMask scanLayer = ~0; // Default to everything

        [Header("Beam Width")]
        [Tooltip("Yükseltmesiz ışın yarıçapı: başta yalnızca küçük bir noktayı tarar (m).")]
        [SerializeField] private float baseBeamRadius = 0.18f;
        [Tooltip("Geniş ışın yükseltmesinin her seviyesinde eklenen yarıçap (m).")]
        [SerializeField] private float beamRadiusPerTier = 0.27f;

        [Header("Steady Aim")]
        [Tooltip("Bu açısal hızın altında ışık sabit sayılır, izler birikir (derece/sn).")]
        [SerializeField] private float steadyAimSpeed = 14f;
        [Tooltip("Bu açısal hızın üstünde ışık hızlı geziyor sayılır, iz birikmez (derece/sn).")]
        [SerializeField] private float sweepAimSpeed = 40f;

        [Header("Scanner Input")]
        [Tooltip("Input key used to emit UV beam (Default: Right Mouse Button or Left Mouse Button).")]
        [SerializeField] private KeyCode scanKey = KeyCode.Mouse1; // Right Click
        /// <summary>
        /// Applied only to the light that SetupUVLight creates at runtime.
        /// </summary>
        [SerializeField] private Color uvColor = new Color(0.55f, 0.05f, 1.0f, 1.0f);

        public bool IsScanning => isScanning;
        /// <summary>
        /// True only while scanning and only if the last PerformScan reached a detectable that
        /// reported IsRevealed; releasing the scan clears it.
        /// </summary>
        public bool HasDetectedTrace => hasDetectedTraceThisFrame;

        public float ScanRange
        {
            get => scanRange;
            // The light range follows the reach plus 2 m, so a reach of 6 gives a range of 8; with
            // no light only the cast length changes.
            set
            {
                scanRange = value;
                if (uvLight != null)
                    uvLight.range = scanRange + 2f;
            }
        }

        public float ScanRadius
        {
            // Recomputes the light cone right away so the visible spot matches the new cast width.
            get => scanRadius;
            set
            {
                scanRadius = value;
                UpdateBeamCone();
            }
        }

        /// <summary>Geniş ışın yükseltme seviyesine göre tarama yarıçapını ayarlar.</summary>
        public void SetBeamTier(int tier)
        {
            // Negative tiers are clamped to 0. Example: tier 2 gives 0.18 + 0.27 × 2 = 0.72 m;
            // tier -1 gives 0.18 m.
            ScanRadius = baseBeamRadius + beamRadiusPerTier * Mathf.Max(0, tier);
        }

        /// <summary>Lamba konisi, tarama huzmesine yakın tutulur; aksi hâlde geniş beam'in olduğu
        /// uzak hedeflere geriye hiç ışık düşürmez.</summary>
        private void UpdateBeamCone()
        {
            if (uvLight == null) return;
            // Returns without effect until a light exists, which is why Awake creates the light
            // before calling SetBeamTier.
            const float refDistance = 2.5f; // kamera önündeki tutma noktasına uzaklık
            // Full cone angle that covers the beam radius plus a 0.12 m margin at 2.5 m. Example:
            // radius 0.18 gives 2 × atan(0.30 / 2.5) ≈ 13.7°; radius 0.72 gives 2 × atan(0.84 /
            // 2.5) ≈ 37.2°.
            float coneAngle = 2f * Mathf.Atan((scanRadius + 0.12f) / refDistance) * Mathf.Rad2Deg;
            // The clamp keeps the cone between 8° and 80° for very small or very large radii.
            uvLight.spotAngle = Mathf.Clamp(coneAngle, 8f, 80f);
            // The inner cone is 70% of the outer one, so a 13.7° spot gets a 9.6° full-bright
            // core.
            uvLight.innerSpotAngle = uvLight.spotAngle * 0.7f;
        }

        private bool isScanning;
        private bool hasDetectedTraceThisFrame;

        /// <summary>
        /// Camera forward from the previous scanning frame, compared against the current forward to
        /// measure the aim speed.
        /// </summary>
        private Vector3 lastAimForward;

        private AudioSource uvHumSource;
        private AudioSource uvChirpSource;
        private AudioClip uvHumClip;
        private AudioClip uvDetectionChirpClip;
        /// <summary>
        /// Starting far in the past lets the first reveal chirp at once, since Time.time minus this
        /// is always more than 0.32.
        /// </summary>
        private float lastChirpTime = -999f;

        /// <summary>
        /// Order matters here: the camera must be known before the light is parented to it, and the
        /// light must exist before SetBeamTier can set its cone.
        /// </summary>
        private void Awake()
        {
            if (playerCamera == null)
            {
                playerCamera = GetComponentInChildren<Camera>();
            }

            SetupUVLight();
            SetupUVAudio();
            SetBeamTier(0);
        }

        private void SetupUVLight()
        {
            // A new light is built only when none is assigned and a camera was found; without a
            // camera the scanner runs with no light at all.
            if (uvLight == null && playerCamera != null)
            {
                GameObject lightObj = new GameObject("Runtime_UV_Light");
                lightObj.transform.SetParent(playerCamera.transform);
                // Local offset puts the lamp slightly right, below and ahead of the camera, like a
                // hand-held torch.
                lightObj.transform.localPosition = new Vector3(0.2f, -0.2f, 0.4f);
                lightObj.transform.localRotation = Quaternion.identity;

                uvLight = lightObj.AddComponent<Light>();
                uvLight.type = LightType.Spot;
                // This 55° value lasts only until SetBeamTier(0) in Awake narrows the cone to
                // about 13.7°.
                uvLight.spotAngle = 55f;
                uvLight.range = scanRange + 2f;
                uvLight.color = uvColor;
                uvLight.intensity = 3.6f; // Parlak — taranmış NPC/duvar üzerindeki ışık konisi net görünmeli
            }

            if (uvLight != null)
            {
                // Starts off so the beam only shows while scanning.
                uvLight.enabled = false;
            }
        }

        private void SetupUVAudio()
        {
            // Each Awake adds two new AudioSources to this GameObject: one looping hum and one
            // used for one-shot chirps.
            uvHumSource = gameObject.AddComponent<AudioSource>();
            uvHumSource.playOnAwake = false;
            uvHumSource.loop = true;
            uvHumSource.volume = 0.28f;

            uvChirpSource = gameObject.AddComponent<AudioSource>();
            uvChirpSource.playOnAwake = false;

            // Both clips are built in memory at startup, so this feature needs no audio asset.
            uvHumClip = SynthesizeUVHum();
            uvDetectionChirpClip = SynthesizeUVReactionChirp();

            if (uvHumClip != null)
                uvHumSource.clip = uvHumClip;
        }

        private void Update()
        {
            HandleScanning();
        }

        private void HandleScanning()
        {
            // Scanning needs the inventory's selected item to be a UV detector; a missing
            // InventoryManager or an empty hand counts as no scanner.
            bool hasScanner = Project.Inventory.InventoryManager.Instance != null &&
                              Project.Inventory.InventoryManager.Instance.SelectedItem != null &&
                              Project.Inventory.InventoryManager.Instance.SelectedItem.ItemType == Project.Data.ItemType.UVDetector;

            // Input counts only when gameplay input is allowed and no security terminal or dart
            // game is active; the key, FireHeld or PadAltHeld each count as a press.
            bool isPressed = Project.Core.GameManager.IsGameplayInputAllowed &&
                             !Project.Interaction.SecurityTerminal.IsAnyAccessing &&
                             !Project.Interaction.DartBoard.IsPlaying &&
                             (Input.GetKey(scanKey) ||
                              Project.Core.GameInput.FireHeld ||   // PS5 sol tetik (L2)
                              Project.Core.GameInput.PadAltHeld);

            if (hasScanner && isPressed)
            {
                // Start-of-scan work runs once per press; later held frames skip straight to the
                // flicker and scan.
                if (!isScanning)
                {
                    isScanning = true;
                    // Taramaya başlarken ilk hız ölçümü gerçek ışık yönünden başlar,
                    // yoksa her taramanın ilk karesi yanlış hızla ölçülürdü.
                    if (playerCamera != null)
                        lastAimForward = playerCamera.transform.forward;
                    // Seeding the aim here keeps the first frame's turn speed from being measured
                    // against a direction left over from an earlier scan.
                    if (uvLight != null)
                    {
                        uvLight.enabled = true;
                    }

                    if (uvHumSource != null && !uvHumSource.isPlaying)
                    {
                        uvHumSource.Play();
                    }
                }

                // Subtle light flickering
                if (uvLight != null)
                {
                    // Flicker is redrawn each held frame within 3.35 to 3.85, around the 3.6 base
                    // the runtime light is created with.
                    uvLight.intensity = 3.6f + UnityEngine.Random.Range(-0.25f, 0.25f);
                }

                // Usage wear is added after each scan, scaled by frame time, so holding the beam
                // for one second adds about one second's worth.
                PerformScan();

                // UV detektörünün kullanım aşınması kaydedilir
                Project.Inventory.ItemUsageManager.Instance?.RegisterUVWear(Time.deltaTime);
            }
            else
            {
                // Release work runs once; while idle this branch does nothing.
                if (isScanning)
                {
                    isScanning = false;
                    // Clearing the flag here is what makes HasDetectedTrace false as soon as the
                    // beam goes off.
                    hasDetectedTraceThisFrame = false;
                    if (uvLight != null)
                    {
                        uvLight.enabled = false;
                    }

                    if (uvHumSource != null && uvHumSource.isPlaying)
                    {
                        uvHumSource.Stop();
                    }
                }
            }
        }

        private void PerformScan()
        {
            if (playerCamera == null) return;

            // The cast starts at the ray through the viewport centre, so it follows the crosshair
            // and not the offset lamp.
            Vector3 origin = playerCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f)).origin;
            Vector3 direction = playerCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f)).direction;

            hasDetectedTraceThisFrame = false;

            // Sabit tutmak izleri biriktirir; hızlı gezinirken iz birikmez
            float dt = Time.deltaTime;
            // Degrees turned per second since the last frame; with zero frame time the speed is 0,
            // which counts as fully steady.
            float aimSpeed = dt > 0f ? Vector3.Angle(lastAimForward, playerCamera.transform.forward) / dt : 0f;
            lastAimForward = playerCamera.transform.forward;
            // Focus is 1 at or below 14°/s, 0 at or above 40°/s and linear between. Example: 27°/s
            // gives 1 − (27 − 14) / 26 = 0.5.
            float scanFocus = 1f - Mathf.InverseLerp(steadyAimSpeed, sweepAimSpeed, aimSpeed);

            // SphereCastAll returns every collider along the sweep, unsorted and without stopping
            // at the first one, so each of them is checked.
            RaycastHit[] allHits = Physics.SphereCastAll(origin, scanRadius, direction, scanRange, scanLayer);

            foreach (RaycastHit hit in allHits)
            {
                // The detectable is looked for on the hit collider and its parents first.
                IUVDetectable detectable = hit.collider.GetComponentInParent<IUVDetectable>();
                if (detectable == null)
                {
                    // If none is found there, an NPC root found above the collider is searched for
                    // a detectable in its children, inactive ones included.
                    NPCController npc = hit.collider.GetComponentInParent<NPCController>();
                    if (npc != null)
                    {
                        detectable = npc.GetComponentInChildren<IUVDetectable>(true);
                    }
                }

                // Only detectables with an active trace are lit. One reached through several
                // colliders gets one Illuminate call for each of them in the same frame.
                if (detectable != null && detectable.HasActiveTrace)
                {
                    detectable.Illuminate(scanFocus);
                    // The reveal flag is read after Illuminate, so a detectable that becomes
                    // revealed by this frame's light counts right away.
                    if (detectable.IsRevealed)
                    {
                        hasDetectedTraceThisFrame = true;
                    }
                }
            }

            // Detection Chirp Sound (debounced: max 1 chirp per 0.32s to prevent audio spam)
            if (hasDetectedTraceThisFrame && Time.time - lastChirpTime > 0.32f)
            {
                // The chirp fires at most once per 0.32 s while reveals continue; the timestamp is
                // updated even when no clip or source is present.
                lastChirpTime = Time.time;
                if (uvChirpSource != null && uvDetectionChirpClip != null)
                {
                    uvChirpSource.PlayOneShot(uvDetectionChirpClip, 0.65f);
                }
            }
        }

        private AudioClip SynthesizeUVHum()
        {
            int sampleRate = 22050;
            float duration = 1.0f;
            // One second at 22050 Hz gives 22050 mono samples.
            int count = (int)(sampleRate * duration);
            float[] samples = new float[count];

            for (int i = 0; i < count; i++)
            {
                float t = (float)i / sampleRate;
                // 380 Hz and 760 Hz both finish whole cycles within the one-second clip, so the
                // looped tones meet at the same phase; the peak sum is 0.2 + 0.12 + 0.04 = 0.36.
                float wave1 = Mathf.Sin(2 * Mathf.PI * 380f * t) * 0.2f;
                float wave2 = Mathf.Sin(2 * Mathf.PI * 760f * t) * 0.12f;
                float noise = (UnityEngine.Random.value * 2f - 1f) * 0.04f;
                samples[i] = wave1 + wave2 + noise;
            }

            // The clip is non-streamed, so the sample array written by SetData is the whole sound.
            AudioClip clip = AudioClip.Create("UV_TransformerHum", count, 1, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }

        private AudioClip SynthesizeUVReactionChirp()
        {
            int sampleRate = 44100;
            float duration = 0.18f;
            // 44100 × 0.18 gives 7938 samples.
            int count = (int)(sampleRate * duration);
            float[] samples = new float[count];

            for (int i = 0; i < count; i++)
            {
                float t = (float)i / sampleRate;
                // Pitch rises linearly from 1400 Hz to 2400 Hz across the clip.
                float frequency = Mathf.Lerp(1400f, 2400f, t / duration);
                // A half-sine envelope starts and ends at zero, so the short chirp has no click at
                // either edge.
                float envelope = Mathf.Sin((t / duration) * Mathf.PI);
                samples[i] = Mathf.Sin(2 * Mathf.PI * frequency * t) * envelope * 0.5f;
            }

            AudioClip clip = AudioClip.Create("UV_ReactionChirp", count, 1, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }
    }
}
