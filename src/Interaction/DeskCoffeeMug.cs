/*
 * Turns a mug mesh found in each loaded scene into a drinkable cup with a fixed number of sips. A
 * hook on scene load adds the component to matching renderers. Awake then adds a trigger collider,
 * builds a coffee-surface cylinder, a steam particle system and audio, and places the surface for
 * the current sip count. Interact starts a timed animation in LateUpdate that carries the mug to
 * the player's camera, tips it and brings it back. FinishSip then spends one sip and moves or
 * hides the surface and steam, and DayManager's shift-start event refills the cup.
 */
using System;
using Project.Core;
using Project.Creature;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;

namespace Project.Interaction
{
    /// <summary>
    /// The operator's desk mug: a set number of sips per cup, refilled when a new shift
    /// starts. The coffee surface drops with each sip, the steam stops when the cup runs
    /// dry and drinking plays a slurp. Attached automatically to the model's own mug;
    /// coffee and steam are built at runtime.
    /// </summary>
    [DisallowMultipleComponent]
    public class DeskCoffeeMug : MonoBehaviour, IInteractable
    {
        /// <summary>
        /// Renderers in a freshly loaded scene whose object name contains this text receive the
        /// component.
        /// </summary>
        private const string MugNameFragment = "zierCurve";

        [Header("Coffee")]
        [SerializeField] private int     sipsPerCup  = 6;
        [SerializeField] private Color   coffeeColor = new Color(0.17f, 0.09f, 0.04f);
        [Tooltip("Dolu fincanda kahve yüzeyinin fincan yüksekliğine oranı.")]
        [SerializeField, Range(0.30f, 0.95f)] private float fullLevel  = 0.80f;
        [SerializeField, Range(0.05f, 0.60f)] private float emptyLevel = 0.18f;

        [Header("Sip Animation (sn)")]
        [SerializeField] private float liftSeconds   = 0.35f;
        [SerializeField] private float drinkSeconds  = 1.00f;
        [SerializeField] private float returnSeconds = 0.40f;

        private int    sipsLeft;
        /// <summary>
        /// -1 means no sip is running, and IsSipping and LateUpdate both read that.
        /// </summary>
        private float  sipTimer = -1f;
        private Bounds localBounds;
        private Mesh   mugMesh;
        private Transform          coffee;
        private ParticleSystem     steam;
        private Material           coffeeMaterial;
        private Material           steamMaterial;
        private Texture2D          steamTexture;
        private AudioSource        audioSource;
        private AudioClip          slurpClip;
        private AudioClip          clinkClip;
        /// <summary>
        /// The rest pose is captured when a sip starts. The held pose is the last pose of the drink
        /// phase, and the return phase starts from it.
        /// </summary>
        private Vector3            restPosition;
        private Quaternion         restRotation;
        private Vector3            heldPosition;
        private Quaternion         heldRotation;
        private DayManager         dayManager;

        public bool IsSipping => sipTimer >= 0f;
        public bool CanInteract => !IsSipping;

        /// <summary>
        /// SubsystemRegistration runs before the first scene loads. Removing the handler before
        /// adding it keeps a single subscription if this runs again.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void RegisterSceneHook()
        {
            SceneManager.sceneLoaded -= HandleSceneLoaded;
            SceneManager.sceneLoaded += HandleSceneLoaded;
        }

        private static void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // The search spans all loaded scenes, so the next line keeps only renderers from the
            // scene that just loaded.
            foreach (MeshRenderer renderer in FindObjectsByType<MeshRenderer>(FindObjectsSortMode.None))
            {
                if (renderer.gameObject.scene != scene) continue;
                if (!renderer.name.Contains(MugNameFragment)) continue;
                // Skipping renderers that already have the component stops a second copy from
                // being added.
                if (renderer.GetComponent<DeskCoffeeMug>() == null) renderer.gameObject.AddComponent<DeskCoffeeMug>();
            }
        }

        private void Awake()
        {
            sipsLeft = sipsPerCup;
            MeshFilter filter = GetComponent<MeshFilter>();
            mugMesh   = filter != null ? filter.sharedMesh : null;
            // Without a mesh, a 0.1 m cube around the origin stands in for the bounds.
            localBounds = mugMesh != null ? mugMesh.bounds : new Bounds(Vector3.zero, Vector3.one * 0.1f);

            // The trigger is 30% larger than the mesh bounds on each axis and has no solid
            // collision.
            BoxCollider collider = gameObject.AddComponent<BoxCollider>();
            collider.isTrigger = true;
            collider.center    = localBounds.center;
            collider.size      = localBounds.size * 1.3f;

            // The coffee surface and steam must exist before UpdateCoffeeLevel places them. That
            // method returns early without the surface and skips the steam when it is null.
            BuildCoffee();
            BuildSteam();
            BuildAudio();
            UpdateCoffeeLevel();
        }

        private void Start()
        {
            // Looked up once. If no DayManager exists, the cup is never refilled.
            dayManager = FindAnyObjectByType<DayManager>();
            if (dayManager != null) dayManager.OnShiftStarted += HandleShiftStarted;
        }

        private void OnDestroy()
        {
            // Unsubscribing stops the event from calling a destroyed component. The materials and
            // texture made at runtime are destroyed here because they are not freed along with the
            // GameObject.
            if (dayManager != null) dayManager.OnShiftStarted -= HandleShiftStarted;
            if (coffeeMaterial != null) Destroy(coffeeMaterial);
            if (steamMaterial != null)  Destroy(steamMaterial);
            if (steamTexture != null)   Destroy(steamTexture);
        }

        private void HandleShiftStarted(int day)
        {
            sipsLeft = sipsPerCup;
            UpdateCoffeeLevel();
        }

        private void BuildCoffee()
        {
            GameObject surfaceObject = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            surfaceObject.name = "Coffee_Surface";
            // The primitive's collider is removed, so the surface disc takes no part in physics.
            Destroy(surfaceObject.GetComponent<Collider>());
            coffee = surfaceObject.transform;
            coffee.SetParent(transform, false);

            coffeeMaterial = RuntimeMaterials.Lit(coffeeColor);
            // Smoothness is raised only if the material from RuntimeMaterials.Lit has that
            // property.
            if (coffeeMaterial.HasProperty("_Smoothness")) coffeeMaterial.SetFloat("_Smoothness", 0.85f);

            Renderer renderer = surfaceObject.GetComponent<Renderer>();
            renderer.sharedMaterial     = coffeeMaterial;
            renderer.shadowCastingMode  = ShadowCastingMode.Off;
        }

        private void UpdateCoffeeLevel()
        {
            if (coffee == null) return;

            // At zero sips the surface is hidden and steam emission stops. Particles already alive
            // still finish their lifetime.
            bool filled = sipsLeft > 0;
            coffee.gameObject.SetActive(filled);

            if (steam != null)
            {
                ParticleSystem.EmissionModule emission = steam.emission;
                emission.enabled = filled;
            }
            if (!filled) return;

            Bounds world = WorldBounds();
            // A sipsPerCup of zero gives ratio 0 rather than a division by zero.
            float ratio = sipsPerCup > 0 ? sipsLeft / (float)sipsPerCup : 0f;
            float level = Mathf.Lerp(emptyLevel, fullLevel, ratio);

            // Sit the surface inside the mug's mouth, measured from the actual rim so
            // it never pokes outside the mug.
            Vector2 horizontalCenter = new Vector2(world.center.x, world.center.z);
            // When the rim can't be measured, the half-width is 40% of the smaller horizontal
            // bounds size. For bounds 0.10 by 0.12, that gives 0.04, so the disc is 0.08 m across.
            float halfSpan = Mathf.Min(world.size.x, world.size.z) * 0.4f;
            if (TryMeasureMouth(world, out Vector2 mouthCenter, out float mouthRadius))
            {
                horizontalCenter = mouthCenter;
                // Taking 82% of the measured rim radius keeps the disc inside the rim.
                halfSpan         = mouthRadius * 0.82f;
            }

            Vector3 surfacePoint = new Vector3(
                horizontalCenter.x,
                world.min.y + world.size.y * level,
                horizontalCenter.y);

            coffee.SetPositionAndRotation(surfacePoint, Quaternion.identity);
            // The Unity cylinder primitive is 1 unit across and 2 tall, so the x and z scale equal
            // the disc diameter and 0.002 makes the disc 4 mm thick.
            SetWorldScale(coffee, new Vector3(halfSpan * 2f, 0.002f, halfSpan * 2f));

            if (steam != null)
            {
                // The steam sits 5 mm above the surface. LookRotation(up) points the emitter's
                // local z, which the cone shape emits along, straight up.
                steam.transform.SetPositionAndRotation(
                    surfacePoint + Vector3.up * 0.005f,
                    Quaternion.LookRotation(Vector3.up));
            }
        }

        /// <summary>Center and radius of the mug's rim, taken from the model's own
        /// vertices in the top 6% of its height. Returns false when the mesh is not
        /// readable, in which case the caller keeps its heuristic.</summary>
        private bool TryMeasureMouth(Bounds world, out Vector2 center, out float radius)
        {
            center = Vector2.zero;
            radius = 0f;
            // Vertex data of a mesh without read access can't be fetched from script.
            if (mugMesh == null || !mugMesh.isReadable) return false;

            Vector3[] vertices = mugMesh.vertices;
            // Only vertices in the top 6% of the bounds height count as rim vertices.
            float slice = world.max.y - world.size.y * 0.06f;

            bool any = false;
            Vector2 low  = Vector2.zero;
            Vector2 high = Vector2.zero;
            foreach (Vector3 local in vertices)
            {
                // Each vertex is transformed to world space on every call, so the cost grows with
                // the vertex count each time the level updates.
                Vector3 point = transform.TransformPoint(local);
                if (point.y < slice) continue;

                Vector2 flat = new Vector2(point.x, point.z);
                if (!any)
                {
                    // The first rim vertex seeds both the minimum and the maximum.
                    low = high = flat;
                    any = true;
                    continue;
                }
                low  = Vector2.Min(low, flat);
                high = Vector2.Max(high, flat);
            }
            if (!any) return false;

            center = (low + high) * 0.5f;
            // The radius is half the smaller horizontal span. A rim spanning 0.09 by 0.10 gives
            // 0.045. A radius of 1 mm or less returns false, and the caller keeps its estimate.
            radius = Mathf.Min(high.x - low.x, high.y - low.y) * 0.5f;
            return radius > 0.001f;
        }

        private Bounds WorldBounds()
        {
            // Starting at the transformed centre with zero size and enclosing all eight
            // transformed corners yields a world box that contains the rotated mesh bounds.
            Bounds world = new Bounds(transform.TransformPoint(localBounds.center), Vector3.zero);
            Vector3 extents = localBounds.extents;
            for (int corner = 0; corner < 8; corner++)
            {
                // Bits 0, 1 and 2 of the corner index pick the sign on x, y and z. Corner 5
                // (binary 101) is +x, -y, +z.
                Vector3 point = localBounds.center + new Vector3(
                    (corner & 1) == 0 ? -extents.x : extents.x,
                    (corner & 2) == 0 ? -extents.y : extents.y,
                    (corner & 4) == 0 ? -extents.z : extents.z);
                world.Encapsulate(transform.TransformPoint(point));
            }
            return world;
        }

        /// <summary>Sets an object's world-space scale whatever its parent's scale is.</summary>
        private static void SetWorldScale(Transform target, Vector3 worldScale)
        {
            // Divides the wanted world scale by the parent's absolute scale, with a floor of
            // 0.0001 against division by zero. A parent at scale 0.01 needs local scale 8 for a
            // 0.08 m world size.
            Vector3 parent = target.parent != null ? target.parent.lossyScale : Vector3.one;
            target.localScale = new Vector3(
                worldScale.x / Mathf.Max(Mathf.Abs(parent.x), 0.0001f),
                worldScale.y / Mathf.Max(Mathf.Abs(parent.y), 0.0001f),
                worldScale.z / Mathf.Max(Mathf.Abs(parent.z), 0.0001f));
        }

        private void BuildSteam()
        {
            // A 32×32 texture of a soft white dot.
            steamTexture = new Texture2D(32, 32, TextureFormat.RGBA32, false)
            {
                wrapMode   = TextureWrapMode.Clamp,
                filterMode = FilterMode.Point
            };
            for (int y = 0; y < 32; y++)
            {
                for (int x = 0; x < 32; x++)
                {
                    // The pixel's distance from the texture centre, scaled so 1 is the edge
                    // midpoint. Alpha (1-r)² is 1 at the centre, 0.25 at r 0.5 and 0 at and beyond
                    // the edge.
                    float radial = new Vector2((x + 0.5f) / 16f - 1f, (y + 0.5f) / 16f - 1f).magnitude;
                    float soft = Mathf.Clamp01(1f - radial);
                    steamTexture.SetPixel(x, y, new Color(1f, 1f, 1f, soft * soft));
                }
            }
            steamTexture.Apply();
            steamMaterial = new Material(Shader.Find("Sprites/Default")) { mainTexture = steamTexture };

            GameObject steamObject = new GameObject("Coffee_Steam");
            // Keeping the world position leaves the emitter wherever it starts. UpdateCoffeeLevel
            // moves it onto the surface afterwards.
            steamObject.transform.SetParent(transform, true);
            steam = steamObject.AddComponent<ParticleSystem>();
            // The new system is stopped and cleared before it is configured, then started with
            // Play at the end.
            steam.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            ParticleSystem.MainModule main = steam.main;
            main.loop                 = true;
            main.playOnAwake          = true;
            // World simulation space leaves emitted puffs in place while the mug moves during a
            // sip.
            main.simulationSpace      = ParticleSystemSimulationSpace.World;
            main.startLifetime        = new ParticleSystem.MinMaxCurve(1.4f, 2.2f);
            main.startSpeed           = new ParticleSystem.MinMaxCurve(0.10f, 0.18f);
            main.startSize            = new ParticleSystem.MinMaxCurve(0.045f, 0.075f);
            main.startColor           = new ParticleSystem.MinMaxGradient(
                new Color(0.95f, 0.95f, 0.92f, 0.55f), new Color(0.85f, 0.85f, 0.85f, 0.38f));
            // A small negative gravity makes the steam drift upwards.
            main.gravityModifier      = new ParticleSystem.MinMaxCurve(-0.012f);
            main.maxParticles         = 60;

            ParticleSystem.EmissionModule emission = steam.emission;
            // 11 particles a second with lifetimes of 1.4–2.2 s keeps at most about 24 alive,
            // under the 60 cap.
            emission.rateOverTime = new ParticleSystem.MinMaxCurve(11f);

            ParticleSystem.ShapeModule shape = steam.shape;
            shape.shapeType  = ParticleSystemShapeType.Cone;
            shape.angle      = 6f;
            shape.radius     = 0.015f;

            ParticleSystem.NoiseModule noise = steam.noise;
            noise.enabled     = true;
            noise.strength    = new ParticleSystem.MinMaxCurve(0.05f);
            noise.frequency   = 1.4f;
            noise.scrollSpeed = new ParticleSystem.MinMaxCurve(0.4f);

            ParticleSystem.SizeOverLifetimeModule sizeOver = steam.sizeOverLifetime;
            sizeOver.enabled = true;
            // Particles grow from 0.8 to 2.8 times their start size over their life.
            sizeOver.size    = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.8f, 1f, 2.8f));

            ParticleSystem.ColorOverLifetimeModule colorOver = steam.colorOverLifetime;
            colorOver.enabled        = true;
            Gradient fade = new Gradient();
            fade.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.2f), new GradientAlphaKey(0f, 1f) });
            colorOver.color = new ParticleSystem.MinMaxGradient(fade);

            ParticleSystemRenderer rendererModule = steamObject.GetComponent<ParticleSystemRenderer>();
            rendererModule.sharedMaterial      = steamMaterial;
            rendererModule.shadowCastingMode   = ShadowCastingMode.Off;
            rendererModule.receiveShadows      = false;

            steam.Play();
        }

        private void BuildAudio()
        {
            audioSource               = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake   = false;
            audioSource.spatialBlend  = 0.6f;
            audioSource.minDistance   = 0.5f;
            audioSource.maxDistance   = 6f;

            slurpClip = CreateSlurpClip();
            clinkClip = CreateClinkClip();
        }

        public string GetInteractionPrompt()
        {
            if (sipsLeft <= 0) return "E - The mug is empty";
            return "E - Take a sip of coffee";
        }

        public void Interact(GameObject interactor)
        {
            // A sip already in progress ignores further presses.
            if (IsSipping) return;
            if (sipsLeft <= 0)
            {
                Project.UI.PlayerHUD.Instance?.ShowNotice("THE MUG IS EMPTY - REFILLED NEXT SHIFT");
                return;
            }

            // The rest pose is recaptured at each sip start, so the mug returns to where it stood
            // when it was used.
            restPosition = transform.position;
            restRotation = transform.rotation;
            sipTimer     = 0f;
        }

        private void LateUpdate()
        {
            if (sipTimer < 0f) return;

            // Without a camera the sip ends at once and still spends a sip.
            Camera playerCamera = PlayerSight.PlayerCamera();
            if (playerCamera == null)
            {
                FinishSip();
                return;
            }

            // Scaled time, so a timeScale of zero freezes the sip where it is.
            sipTimer += Time.deltaTime;
            Transform view = playerCamera.transform;

            // The sip carries the mug in front of and a little below the face, then
            // tips it towards the mouth.
            Vector3 mouth = view.position + view.forward * 0.28f - view.up * 0.07f;
            Quaternion mouthRotation = restRotation;
            // The lift keeps the rest rotation. The tilt turns the mug -38° about the camera's
            // right axis.
            Quaternion tilted = Quaternion.AngleAxis(-38f, view.right) * mouthRotation;

            float liftEnd  = liftSeconds;
            float drinkEnd = liftSeconds + drinkSeconds;
            float totalEnd = drinkEnd + returnSeconds;

            // With the defaults, lift runs from 0 to 0.35 s, drinking from 0.35 to 1.35 s and
            // return from 1.35 to 1.75 s.
            if (sipTimer < liftEnd)
            {
                float ease = Smooth(sipTimer / liftSeconds);
                transform.SetPositionAndRotation(
                    Vector3.Lerp(restPosition, mouth, ease),
                    Quaternion.Slerp(restRotation, mouthRotation, ease));
            }
            else if (sipTimer < drinkEnd)
            {
                // Tipping finishes within the first 35% of the drink phase (0.35 s by default),
                // and the mug holds that pose after it.
                float tip = Smooth(Mathf.Clamp01((sipTimer - liftSeconds) / (drinkSeconds * 0.35f)));
                transform.SetPositionAndRotation(mouth, Quaternion.Slerp(mouthRotation, tilted, tip));

                // The previous frame's time was still in the lift phase, so the slurp starts on
                // the drink phase's first frame.
                if (sipTimer - Time.deltaTime < liftEnd && slurpClip != null)
                    audioSource.PlayOneShot(slurpClip, 0.8f);

                // The held pose is recorded on every drink frame, so the return phase starts from
                // the last one.
                heldPosition = mouth;
                heldRotation = transform.rotation;
            }
            else if (sipTimer < totalEnd)
            {
                float ease = Smooth((sipTimer - drinkEnd) / returnSeconds);
                transform.SetPositionAndRotation(
                    Vector3.Lerp(heldPosition, restPosition, ease),
                    Quaternion.Slerp(heldRotation, restRotation, ease));
            }
            else
            {
                FinishSip();
            }
        }

        private void FinishSip()
        {
            // Snaps the mug back to its rest pose.
            transform.SetPositionAndRotation(restPosition, restRotation);
            sipTimer  = -1f;
            // Max keeps the count from going below zero.
            sipsLeft  = Mathf.Max(0, sipsLeft - 1);
            UpdateCoffeeLevel();

            if (clinkClip != null) audioSource.PlayOneShot(clinkClip, 0.6f);
            if (sipsLeft == 0)
                Project.UI.PlayerHUD.Instance?.ShowNotice("LAST SIP - THE MUG IS EMPTY");
        }

        /// <summary>
        /// Clamps t to 0–1, then applies smoothstep so motion eases in and out.
        /// </summary>
        private static float Smooth(float t) => Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t));

        private static AudioClip CreateSlurpClip()
        {
            int sampleRate = 22050;
            // 22050 × 0.85 gives 18742 samples.
            int lengthSamples = Mathf.FloorToInt(sampleRate * 0.85f);
            float[] samples = new float[lengthSamples];
            // A fixed seed makes every slurp clip identical.
            System.Random random = new System.Random(515);
            float lowPass = 0f;
            float slowPass = 0f;
            for (int i = 0; i < lengthSamples; i++)
            {
                float t = i / (float)sampleRate;
                float white = (float)random.NextDouble() * 2f - 1f;
                lowPass  += (white - lowPass) * 0.35f;
                slowPass += (lowPass - slowPass) * 0.12f;
                // Two one-pole low-pass filters, one fast and one slow. Their difference keeps a
                // middle band of the noise.
                float band = lowPass - slowPass;
                float wobble = 0.6f + 0.4f * Mathf.Sin(t * 95f + Mathf.Sin(t * 31f) * 3f);
                // The sucking noise fills the first 0.42 s under a half-sine swell.
                float suck = t < 0.42f ? band * wobble * Mathf.Sin(Mathf.PI * t / 0.42f) : 0f;

                float gulp = 0f;
                if (t > 0.55f && t < 0.75f)
                {
                    // The gulp occupies 0.55–0.75 s and is shaped from the slower-filtered noise.
                    float phase = (t - 0.55f) / 0.2f;
                    gulp = slowPass * 2.5f * Mathf.Sin(Mathf.PI * phase);
                }
                // Clamping and then scaling by 0.7 caps the peak at 0.7.
                samples[i] = Mathf.Clamp(suck * 1.6f + gulp, -1f, 1f) * 0.7f;
            }
            AudioClip clip = AudioClip.Create("CoffeeSlurp", lengthSamples, 1, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }

        private static AudioClip CreateClinkClip()
        {
            int sampleRate = 44100;
            // 0.25 s at 44100 Hz gives 11025 samples.
            int lengthSamples = Mathf.FloorToInt(sampleRate * 0.25f);
            float[] samples = new float[lengthSamples];
            System.Random random = new System.Random(77);
            for (int i = 0; i < lengthSamples; i++)
            {
                float t = i / (float)sampleRate;
                float tone = Mathf.Sin(2f * Mathf.PI * 2350f * t) * 0.5f + Mathf.Sin(2f * Mathf.PI * 3720f * t) * 0.3f;
                float tick = ((float)random.NextDouble() * 2f - 1f) * Mathf.Exp(-t * 120f);
                // Two sine partials ring out at exp(-28t), while the noise tick dies much faster
                // at exp(-120t).
                samples[i] = (tone * Mathf.Exp(-t * 28f) * 0.5f + tick * 0.6f) * 0.7f;
            }
            AudioClip clip = AudioClip.Create("MugClink", lengthSamples, 1, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }
    }
}
