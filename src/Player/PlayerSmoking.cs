/*
 * Lets the player light, smoke and put out a cigarette that is built from primitives and held in
 * front of the first-person camera. Awake adds a 2D audio source and synthesizes three clips. When
 * a child camera exists, it also builds a hidden rig of cylinders, an ember sphere with a point
 * light, and two smoke particle systems. Each frame, Update reads the toggle input. While a
 * cigarette is lit, it then runs the puff state machine, advances the burn, blends the hand pose
 * and syncs visibility, and the later steps read the puff state the first step just set. Lighting
 * takes one cigarette through ItemUsageManager, and putting out throws a physics butt sized by the
 * paper left.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Project.Core;
using Project.Inventory;
using Project.UI;

namespace Project.Player
{
    // The survivor's cigarette. Press F to light one up (consumes one from the
    // on-person pack). The cigarette then follows the first-person camera and is
    // smoked in periodic puffs until it is put out with the same key or burns
    // out on its own. Only one can be going at a time.
    [DisallowMultipleComponent]
    public class PlayerSmoking : MonoBehaviour
    {
        /// <summary>
        /// HandleInput treats a gamepad press reported by GameInput.PadSmokePressed the same way as
        /// this key.
        /// </summary>
        [SerializeField] private KeyCode smokeKey = KeyCode.F;
        [Header("Burn")]
        [Tooltip("Sigaranın baştan sona yanma süresi (gerçek saniye).")]
        [SerializeField] private float burnSeconds = 150f;
        /// <summary>
        /// The multiplier applies only while the puff state is Holding. A 1.3 s hold at 6x burns
        /// 7.8 s worth, which is about 5.2% of a 150 s cigarette.
        /// </summary>
        [Tooltip("Nefes çekerken yanma hızı çarpanı.")]
        [SerializeField] private float puffBurnMultiplier = 6f;
        /// <summary>
        /// A new rest length in seconds (x = minimum, y = maximum) is drawn each time Lowering
        /// ends. The first puff after lighting instead waits 2 to 4 s.
        /// </summary>
        [SerializeField] private Vector2 puffIntervalRange = new Vector2(8f, 14f);
        /// <summary>
        /// The inhale sound starts when this hold begins, and the exhale sound and smoke burst come
        /// when it ends.
        /// </summary>
        [SerializeField] private float puffHoldSeconds = 1.3f;

        /// <summary>
        /// These are local offsets and Euler angles relative to the camera. UpdatePose interpolates
        /// from the rest pair to the mouth pair.
        /// </summary>
        [Header("Hand Pose")]
        [SerializeField] private Vector3 restPosition = new Vector3(-0.2f, -0.17f, 0.38f);
        [SerializeField] private Vector3 restEuler = new Vector3(-12f, 28f, 0f);
        [SerializeField] private Vector3 mouthPosition = new Vector3(-0.015f, -0.13f, 0.16f);
        [SerializeField] private Vector3 mouthEuler = new Vector3(-8f, 5f, 0f);

        /// <summary>
        /// The cycle runs Rest, Raising (0.55 s), Holding (puffHoldSeconds), Lowering (0.6 s), then
        /// back to Rest. Only Raising and Holding pull the hand toward the mouth.
        /// </summary>
        private enum PuffState { Rest, Raising, Holding, Lowering }

        // ---------------------------------------------------------------
        // Façade
        // ---------------------------------------------------------------

        public bool IsSmoking => isSmoking;

        // ---------------------------------------------------------------
        // Geometry
        // ---------------------------------------------------------------

        private const float FilterLength = 0.024f;
        /// <summary>
        /// Lengths are measured along the rig's local Z, with the filter at 0 to 0.024 and the full
        /// paper from 0.024 to 0.094. The built-in cylinder mesh is 2 units tall, so these lengths
        /// are halved when used as Y scale.
        /// </summary>
        private const float PaperLength = 0.07f;
        /// <summary>
        /// This is the diameter. The cylinder mesh is 1 unit wide, so it is used directly as the X
        /// and Z scale.
        /// </summary>
        private const float Thickness = 0.0085f;

        // ---------------------------------------------------------------
        // Cached references
        // ---------------------------------------------------------------

        private Camera playerCamera;
        /// <summary>
        /// This may be null. Every use checks for that and treats a missing controller as movement
        /// never being locked.
        /// </summary>
        private FirstPersonController controller;
        /// <summary>
        /// This is the root of the cigarette rig, parented to the camera. Its active state is what
        /// shows or hides the whole cigarette.
        /// </summary>
        private Transform hand;
        /// <summary>
        /// The paper is rescaled and moved every burn step, while the filter never changes.
        /// </summary>
        private Transform paper;
        private Transform ember;
        /// <summary>
        /// This and the following texture and materials are created at runtime and released in
        /// OnDestroy.
        /// </summary>
        private Material emberMaterial;
        private Light emberLight;
        private ParticleSystem tipSmoke;
        private ParticleSystem exhaleSmoke;
        private Texture2D smokeTexture;
        /// <summary>
        /// Both particle systems share this material.
        /// </summary>
        private Material smokeMaterial;
        /// <summary>
        /// This material is created the first time a butt is thrown and then shared by every later
        /// butt.
        /// </summary>
        private Material buttMaterial;

        private bool isSmoking;
        /// <summary>
        /// The fraction of paper consumed, from 0 to 1. It can pass 1 slightly in the final frame,
        /// so ApplyBurnLength clamps it.
        /// </summary>
        private float burned01;
        private PuffState puffState;
        /// <summary>
        /// Holds the seconds left in the current puff state.
        /// </summary>
        private float puffTimer;
        /// <summary>
        /// Runs from 0 at the rest pose to 1 at the mouth pose.
        /// </summary>
        private float poseBlend;
        private AudioSource audioSource;
        private AudioClip lighterClip;
        private AudioClip inhaleClip;
        private AudioClip exhaleClip;

        // ---------------------------------------------------------------
        // Lifecycle
        // ---------------------------------------------------------------

        private void Awake()
        {
            controller = GetComponent<FirstPersonController>();
            playerCamera = GetComponentInChildren<Camera>();

            // A spatial blend of 0 makes the one-shot sounds 2D, so they do not attenuate with the
            // listener's position.
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.spatialBlend = 0f;
            lighterClip = CreateLighterClip();
            inhaleClip = CreateBreathClip("Inhale", 1.1f, true);
            exhaleClip = CreateBreathClip("Exhale", 1.3f, false);

            // Without a camera, no rig is built, and Update's early return keeps every rig
            // reference from being touched.
            if (playerCamera != null)
                BuildVisual();
        }

        private void OnDestroy()
        {
            if (emberMaterial != null) Destroy(emberMaterial);
            if (smokeMaterial != null) Destroy(smokeMaterial);
            if (buttMaterial != null) Destroy(buttMaterial);
            if (smokeTexture != null) Destroy(smokeTexture);
        }

        // ---------------------------------------------------------------
        // Update
        // ---------------------------------------------------------------

        private void Update()
        {
            if (playerCamera == null)
                return;

            // Input is read before the isSmoking check, so the same key can both light and put
            // out.
            HandleInput();

            if (!isSmoking)
                return;

            // UpdatePuff must run first, because UpdateBurn and UpdatePose both read the puffState
            // it sets this frame.
            UpdatePuff();
            UpdateBurn();
            UpdatePose();
            UpdateVisibility();
        }

        private void HandleInput()
        {
            if (!Input.GetKeyDown(smokeKey) && !GameInput.PadSmokePressed)
                return;

            // The toggle is ignored while gameplay input is blocked or the cursor is free, so key
            // presses in menus do nothing.
            if (!GameManager.IsGameplayInputAllowed || CursorController.IsCursorFree)
                return;

            // Locked movement also blocks the toggle, which matches UpdateVisibility hiding the
            // cigarette in that state.
            if (controller != null && controller.IsMovementLocked)
                return;

            // Putting out never touches the inventory.
            if (isSmoking)
            {
                PutOut();
                return;
            }

            ItemUsageManager usage = ItemUsageManager.Instance;
            // A missing manager is handled the same as a failed take: the notice is shown and
            // nothing is lit.
            if (usage == null || !usage.TryTakeCigarette())
            {
                if (PlayerHUD.Instance != null)
                    PlayerHUD.Instance.ShowNotice("OUT OF CIGARETTES");
                return;
            }

            LightUp();

            // CigarettesLeft is read after the take, so the notice shows the count that remains.
            if (PlayerHUD.Instance != null)
                PlayerHUD.Instance.ShowNotice($"{usage.CigarettesLeft} CIGARETTES LEFT");
        }

        private void LightUp()
        {
            isSmoking = true;
            burned01 = 0f;
            puffState = PuffState.Rest;
            // The first puff comes 2 to 4 s after lighting instead of using the configured
            // interval.
            puffTimer = Random.Range(2f, 4f);
            poseBlend = 0f;

            hand.gameObject.SetActive(true);
            // The previous cigarette left the paper shortened, so this resets it to full length
            // before the rig appears.
            ApplyBurnLength();

            audioSource.PlayOneShot(lighterClip, 0.7f);
            tipSmoke.Play();
        }

        private void PutOut()
        {
            isSmoking = false;
            // Stop only halts emission, so smoke already in the air keeps drifting and fades out.
            tipSmoke.Stop();
            // The butt is thrown while burned01 still holds the final burn, so its size reflects
            // what was smoked.
            FlickButt();
            hand.gameObject.SetActive(false);
        }

        private void FlickButt()
        {
            GameObject butt = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            butt.name = "CigaretteButt";
            butt.transform.position = hand.position + playerCamera.transform.forward * 0.1f;
            // The 90 degree X rotation lays the cylinder's Y axis along the rig's Z axis, as the
            // filter and paper are laid.
            butt.transform.rotation = hand.rotation * Quaternion.Euler(90f, 0f, 0f);
            // For example, burned01 = 0.5 gives 0.024 + 0.035 = 0.059 of remaining length, so the
            // Y scale is 0.0295 + 0.01 = 0.0395.
            float remaining = FilterLength + PaperLength * (1f - burned01);
            butt.transform.localScale = new Vector3(Thickness * 1.5f, remaining * 0.5f + 0.01f, Thickness * 1.5f);

            if (buttMaterial == null)
                buttMaterial = RuntimeMaterials.Lit(new Color(0.72f, 0.56f, 0.36f));
            butt.GetComponent<Renderer>().sharedMaterial = buttMaterial;

            Destroy(butt.GetComponent<Collider>());
            // The primitive's collider is replaced by a unit box, which then scales with the
            // transform.
            butt.AddComponent<BoxCollider>().size = Vector3.one;
            Rigidbody body = butt.AddComponent<Rigidbody>();
            body.mass = 0.02f;
            body.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            // With mass 0.02, an impulse of about 0.05 x 1.14 gives a launch speed near 2.8 m/s
            // when the camera is level, aimed forward, up and slightly left.
            body.AddForce((playerCamera.transform.forward + Vector3.up * 0.5f + playerCamera.transform.right * -0.2f) * 0.05f, ForceMode.Impulse);
            body.AddTorque(Random.onUnitSphere * 0.001f, ForceMode.Impulse);
            // Each butt removes itself after 25 seconds.
            Destroy(butt, 25f);
        }

        private void UpdatePuff()
        {
            // The timer is decremented once before the switch. Each state then replaces the timer
            // instead of adding to it, so at most one transition happens per frame and any
            // overshoot is dropped.
            puffTimer -= Time.deltaTime;

            switch (puffState)
            {
                case PuffState.Rest:
                    if (puffTimer <= 0f)
                    {
                        puffState = PuffState.Raising;
                        puffTimer = 0.55f;
                    }

                    break;

                case PuffState.Raising:
                    if (puffTimer <= 0f)
                    {
                        puffState = PuffState.Holding;
                        puffTimer = puffHoldSeconds;
                        audioSource.PlayOneShot(inhaleClip, 0.55f);
                    }

                    break;

                case PuffState.Holding:
                    if (puffTimer <= 0f)
                    {
                        puffState = PuffState.Lowering;
                        puffTimer = 0.6f;
                        audioSource.PlayOneShot(exhaleClip, 0.55f);
                        Exhale();
                    }

                    break;

                case PuffState.Lowering:
                    if (puffTimer <= 0f)
                    {
                        puffState = PuffState.Rest;
                        puffTimer = Random.Range(puffIntervalRange.x, puffIntervalRange.y);
                    }

                    break;
            }
        }

        private void UpdateBurn()
        {
            // At 150 s, one second at rest adds about 0.0067 to burned01, and a second while
            // holding adds 0.04.
            float multiplier = puffState == PuffState.Holding ? puffBurnMultiplier : 1f;
            burned01 += multiplier * Time.deltaTime / Mathf.Max(1f, burnSeconds);
            ApplyBurnLength();

            // Perlin noise keeps the flicker between 0.75 and 1.0, and holding raises the glow to
            // a steady 2.6.
            float flicker = 0.75f + 0.25f * Mathf.PerlinNoise(Time.time * 5f, 0.2f);
            float glow = puffState == PuffState.Holding ? 2.6f : flicker;
            Color emberColor = new Color(1f, 0.32f, 0.07f) * glow;
            emberMaterial.SetColor("_BaseColor", emberColor);
            // The light intensity is about 0.31 to 0.38 at rest and 0.828 during a puff.
            emberLight.intensity = 0.1f + 0.28f * glow;

            // A cigarette that burns out ends through PutOut, just like a manual toggle, so it
            // also throws a butt.
            if (burned01 >= 1f)
                PutOut();
        }

        private void ApplyBurnLength()
        {
            // The paper shrinks from the tip end, and its centre moves so that the filter end
            // stays fixed. For example, burned01 = 0.25 gives paperLeft 0.0525, a centre at
            // 0.05025 and the tip at 0.0765.
            float paperLeft = PaperLength * Mathf.Clamp01(1f - burned01);
            float paperCenter = FilterLength + paperLeft * 0.5f;
            paper.localPosition = new Vector3(0f, 0f, paperCenter);
            // The Y scale is floored at 0.0005 so the paper never scales to zero.
            paper.localScale = new Vector3(Thickness, Mathf.Max(0.0005f, paperLeft * 0.5f), Thickness);

            // The ember, light and tip smoke all move to the new burning end each frame.
            Vector3 tip = new Vector3(0f, 0f, FilterLength + paperLeft);
            ember.localPosition = tip;
            emberLight.transform.localPosition = tip;
            tipSmoke.transform.localPosition = tip;
        }

        private void UpdatePose()
        {
            bool mouthTarget = puffState == PuffState.Raising || puffState == PuffState.Holding;
            // At a rate of deltaTime / 0.55, a full transition takes 0.55 s, the same as the
            // Raising timer. The hand therefore reaches the mouth just as Holding begins.
            poseBlend = Mathf.MoveTowards(poseBlend, mouthTarget ? 1f : 0f, Time.deltaTime / 0.55f);
            // This is smoothstep, 3t² − 2t³: t = 0.25 gives 0.156, and t = 0.5 gives 0.5.
            float eased = poseBlend * poseBlend * (3f - 2f * poseBlend);
            // Slow Perlin noise adds a tremor of at most ±0.004 in X and Y to both poses.
            Vector3 shake = new Vector3(
                (Mathf.PerlinNoise(Time.time * 0.7f, 3f) - 0.5f) * 0.008f,
                (Mathf.PerlinNoise(9f, Time.time * 0.8f) - 0.5f) * 0.008f,
                0f);
            hand.localPosition = Vector3.Lerp(restPosition, mouthPosition, eased) + shake;
            hand.localRotation = Quaternion.Slerp(Quaternion.Euler(restEuler), Quaternion.Euler(mouthEuler), eased);
        }

        // The hand cigarette only shows while the player can move freely.
        private void UpdateVisibility()
        {
            bool show = controller == null || !controller.IsMovementLocked;
            // Returning early when nothing changes avoids calling SetActive and Play every frame.
            if (hand.gameObject.activeSelf == show)
                return;

            hand.gameObject.SetActive(show);
            // playOnAwake is off, so reactivating the rig does not restart the tip smoke by
            // itself.
            if (show)
                tipSmoke.Play();
        }

        /// <summary>
        /// The exhale system has no parent and an emission rate of 0, so it produces only these
        /// bursts. They appear 0.22 in front of and 0.06 below the camera, and the cone faces the
        /// view direction.
        /// </summary>
        private void Exhale()
        {
            exhaleSmoke.transform.SetPositionAndRotation(
                playerCamera.transform.position + playerCamera.transform.forward * 0.22f - playerCamera.transform.up * 0.06f,
                playerCamera.transform.rotation);
            exhaleSmoke.Emit(22);
        }

        // ---------------------------------------------------------------
        // Visual & Effects
        // ---------------------------------------------------------------

        private void BuildVisual()
        {
            // The code prefers URP shaders and falls back to the built-in ones. If only one of lit
            // or unlit is found, it is used for both.
            Shader lit = Shader.Find("Universal Render Pipeline/Lit") ?? Shader.Find("Standard");
            Shader unlit = Shader.Find("Universal Render Pipeline/Unlit") ?? Shader.Find("Unlit/Color");
            if (lit == null) lit = unlit;
            if (unlit == null) unlit = lit;

            GameObject rig = new GameObject("Cigarette");
            // Parenting without keeping world position lets the rest pose be applied directly as a
            // local offset from the camera.
            rig.transform.SetParent(playerCamera.transform, false);
            rig.transform.localPosition = restPosition;
            rig.transform.localRotation = Quaternion.Euler(restEuler);
            hand = rig.transform;

            Cylinder("Filter", new Vector3(0f, 0f, FilterLength * 0.5f), FilterLength, lit, new Color(0.78f, 0.55f, 0.28f));
            paper = Cylinder("Paper", new Vector3(0f, 0f, FilterLength + PaperLength * 0.5f), PaperLength, lit, new Color(0.88f, 0.87f, 0.82f));

            GameObject emberObject = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            emberObject.name = "Ember";
            Destroy(emberObject.GetComponent<Collider>());
            emberObject.transform.SetParent(hand, false);
            // The ember is slightly wider than the paper, so it caps the burning end.
            emberObject.transform.localScale = Vector3.one * Thickness * 1.15f;
            emberMaterial = new Material(unlit);
            Renderer emberRenderer = emberObject.GetComponent<Renderer>();
            emberRenderer.sharedMaterial = emberMaterial;
            emberRenderer.shadowCastingMode = ShadowCastingMode.Off;
            ember = emberObject.transform;

            GameObject lightObject = new GameObject("EmberLight");
            lightObject.transform.SetParent(hand, false);
            emberLight = lightObject.AddComponent<Light>();
            emberLight.type = LightType.Point;
            emberLight.color = new Color(1f, 0.42f, 0.14f);
            emberLight.range = 0.7f;
            emberLight.shadows = LightShadows.None;

            BuildSmoke();

            // The rig stays hidden until LightUp activates it.
            rig.SetActive(false);
        }

        /// <summary>
        /// Builds one colliderless, shadowless cylinder segment under the hand, laid along local Z.
        /// Both _BaseColor and _Color are set when present, so URP and built-in shaders each get
        /// the colour.
        /// </summary>
        private Transform Cylinder(string name, Vector3 localPosition, float length, Shader shader, Color color)
        {
            GameObject cylinder = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            cylinder.name = name;
            Destroy(cylinder.GetComponent<Collider>());
            cylinder.transform.SetParent(hand, false);
            cylinder.transform.localPosition = localPosition;
            cylinder.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            cylinder.transform.localScale = new Vector3(Thickness, length * 0.5f, Thickness);

            Material material = new Material(shader);
            if (material.HasProperty("_BaseColor"))
                material.SetColor("_BaseColor", color);
            if (material.HasProperty("_Color"))
                material.SetColor("_Color", color);
            Renderer renderer = cylinder.GetComponent<Renderer>();
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            return cylinder.transform;
        }

        private void BuildSmoke()
        {
            smokeTexture = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            // Clamp wrapping keeps the transparent edges from bleeding into the opposite side when
            // sampled.
            smokeTexture.wrapMode = TextureWrapMode.Clamp;
            for (int y = 0; y < 32; y++)
            {
                for (int x = 0; x < 32; x++)
                {
                    // Pixel centres map to −1..1, and alpha is (1 − r)². The centre pixels reach
                    // about 0.91, and anything at r ≥ 1, such as the corners, is fully
                    // transparent.
                    Vector2 p = new Vector2((x + 0.5f) / 32f * 2f - 1f, (y + 0.5f) / 32f * 2f - 1f);
                    float falloff = Mathf.Clamp01(1f - p.magnitude);
                    smokeTexture.SetPixel(x, y, new Color(1f, 1f, 1f, falloff * falloff));
                }
            }

            smokeTexture.Apply();

            Shader particleShader = Shader.Find("Sprites/Default");
            smokeMaterial = new Material(particleShader)
            {
                mainTexture = smokeTexture
            };

            // The tip smoke follows the hand and emits 9 particles per second while playing.
            tipSmoke = CreateSmokeSystem("TipSmoke", hand, 2.2f, 0.015f, 0.09f, 0.08f, 0.16f);
            var emission = tipSmoke.emission;
            emission.rateOverTime = 9f;

            exhaleSmoke = CreateSmokeSystem("ExhaleSmoke", null, 1.8f, 0.05f, 0.5f, 0.28f, 0.2f);
            var exhaleEmission = exhaleSmoke.emission;
            exhaleEmission.rateOverTime = 0f;
            var shape = exhaleSmoke.shape;
            shape.shapeType = ParticleSystemShapeType.Cone;
            shape.angle = 16f;
            shape.radius = 0.015f;
            var exhaleMain = exhaleSmoke.main;
            exhaleMain.startSpeed = new ParticleSystem.MinMaxCurve(0.25f, 0.7f);
            // The negative gravity makes exhaled smoke rise slowly after the cone's initial push.
            exhaleMain.gravityModifier = new ParticleSystem.MinMaxCurve(-0.02f);
        }

        private ParticleSystem CreateSmokeSystem(string name, Transform parent, float lifetime, float startSize, float endSize, float speed, float alpha)
        {
            GameObject smokeObject = new GameObject(name);
            if (parent != null)
                smokeObject.transform.SetParent(parent, false);

            ParticleSystem system = smokeObject.AddComponent<ParticleSystem>();
            // The system is stopped and cleared right after it is added, so it stays idle until
            // Play or Emit is called.
            system.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            var main = system.main;
            main.loop = true;
            main.playOnAwake = false;
            main.startLifetime = lifetime;
            main.startSize = startSize;
            main.startSpeed = speed;
            main.startColor = new Color(0.78f, 0.78f, 0.8f, alpha);
            // World simulation leaves emitted particles in place as the camera moves, so smoke
            // trails behind instead of sticking to the view.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.gravityModifier = -0.012f;
            main.maxParticles = 80;

            var shape = system.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 0.002f;

            var velocity = system.velocityOverLifetime;
            velocity.enabled = true;
            velocity.space = ParticleSystemSimulationSpace.World;
            velocity.x = new ParticleSystem.MinMaxCurve(-0.03f, 0.03f);
            velocity.y = new ParticleSystem.MinMaxCurve(0.02f, 0.1f);
            velocity.z = new ParticleSystem.MinMaxCurve(-0.03f, 0.03f);

            var size = system.sizeOverLifetime;
            size.enabled = true;
            float endRatio = endSize / Mathf.Max(0.001f, startSize);
            // The curve runs from 1/endRatio to 1 and is scaled by endRatio, so size goes from
            // startSize to endSize. For the tip smoke, 0.09 / 0.015 = 6, so the multiplier runs
            // from 1 to 6.
            size.size = new ParticleSystem.MinMaxCurve(endRatio, AnimationCurve.EaseInOut(0f, 1f / endRatio, 1f, 1f));

            var color = system.colorOverLifetime;
            color.enabled = true;
            Gradient gradient = new Gradient();
            gradient.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.15f), new GradientAlphaKey(0f, 1f) });
            color.color = gradient;

            ParticleSystemRenderer renderer = smokeObject.GetComponent<ParticleSystemRenderer>();
            renderer.sharedMaterial = smokeMaterial;
            renderer.renderMode = ParticleSystemRenderMode.Billboard;
            return system;
        }

        // ---------------------------------------------------------------
        // Procedural lighter & breath sounds
        // ---------------------------------------------------------------

        private static AudioClip CreateLighterClip()
        {
            const int sampleRate = 44100;
            // The clip lasts half a second, or 22050 mono samples.
            int samples = Mathf.FloorToInt(sampleRate * 0.5f);
            float[] data = new float[samples];
            float smoothed = 0f;
            for (int i = 0; i < samples; i++)
            {
                float time = i / (float)sampleRate;
                // Lerping toward fresh noise with factor 0.3 acts as a one-pole low-pass filter,
                // which softens the flame hiss.
                smoothed = Mathf.Lerp(smoothed, Random.value * 2f - 1f, 0.3f);
                // The spark is raw noise at up to 0.8 amplitude, decaying linearly to zero over
                // the first 30 ms.
                float spark = time < 0.03f ? ((Random.value * 2f - 1f) * (1f - time / 0.03f)) * 0.8f : 0f;
                // The flame starts at 80 ms and stays at full level until 0.25 s, then fades
                // linearly to zero at 0.5 s. For example, t = 0.375 gives half level.
                float flame = time > 0.08f ? smoothed * 0.2f * Mathf.Clamp01((0.5f - time) * 4f) : 0f;
                data[i] = spark + flame;
            }

            AudioClip clip = AudioClip.Create("Lighter", samples, 1, sampleRate, false);
            clip.SetData(data, 0);
            return clip;
        }

        private static AudioClip CreateBreathClip(string name, float seconds, bool inhale)
        {
            const int sampleRate = 44100;
            // For example, the 1.1 s inhale has 48510 samples.
            int samples = Mathf.FloorToInt(sampleRate * seconds);
            float[] data = new float[samples];
            float smoothed = 0f;
            for (int i = 0; i < samples; i++)
            {
                float u = i / (float)samples;
                // The inhale flag only changes the filter factor: 0.12 keeps more high frequencies
                // than the exhale's 0.07.
                smoothed = Mathf.Lerp(smoothed, Random.value * 2f - 1f, inhale ? 0.12f : 0.07f);
                // A half-sine envelope starts and ends at zero and peaks at the middle of the
                // clip, so the breath fades in and out with no clicks.
                data[i] = smoothed * 0.5f * Mathf.Sin(Mathf.PI * u);
            }

            AudioClip clip = AudioClip.Create(name, samples, 1, sampleRate, false);
            clip.SetData(data, 0);
            return clip;
        }
    }
}
