/*
 * Plays the held shotgun's firing and pump feedback. Initialize stores the camera and item holder
 * and builds the shared particle systems, shell materials and clink clip, so it has to run before
 * the other calls. PlayFire finds the held visual through the holder and puts a muzzle point on
 * the camera-facing side of its bounds. It emits flash, sparks and smoke there and restarts a
 * recoil coroutine on that visual. PlayPump finds the pump part inside the same visual by name and
 * restarts a coroutine that slides it back and forward along the camera axis, optionally spawning
 * a physics shell between the strokes. Both animations compute each frame's pose from a rest pose
 * cached per visual, so restarting an animation never accumulates offset.
 */
using System.Collections;
using UnityEngine;

namespace Project.Player
{
    /// <summary>
    /// Av tüfeğinin ateş/pompa efektleri: her ateşte namlu ucundan çıkan alev, kıvılcım ve duman;
    /// elde tutulan modelin geri tepmesi; pompa parçasının strok animasyonu ve fişek kovanı.
    /// Namlu ucu = görselin AABB birleşiminin kamera yönündeki yüzeyi; pompa animasyonu =
    /// "Cylinder.002" parçasının kamera eksenine göre elle strok hareketi.
    /// Partikül = standart ParticleSystem; fişek = primitiflerden prosedürel kovan.
    /// </summary>
    [DisallowMultipleComponent]
    public class ShotgunEffects : MonoBehaviour
    {
        // Pompa animasyon hedefi: mekanizma gövdesinin parçası.
        private const string PumpPartName = "Cylinder.002";

        /// <summary>
        /// Recoil offsets are in the visual's parent-local space. At the peak the model moves
        /// recoilKickBack back and a quarter of that up, and pitches recoilPitch degrees.
        /// recoilRecoverSeconds is the whole kick-and-recover duration, which Recoil floors at 0.05
        /// s.
        /// </summary>
        [Header("Recoil")]
        [SerializeField] private float recoilKickBack = 0.09f;
        [SerializeField] private float recoilPitch = 13f;           // derece, gövde üstü
        [SerializeField] private float recoilRecoverSeconds = 0.28f;

        [Header("Pump")]
        [Tooltip("Pompa kolunun geri çekilme mesafesi (m, dünya ölçeğinde).")]
        [SerializeField] private float pumpTravel = 0.075f;
        /// <summary>
        /// These are the durations of the back and forward strokes. Stroke floors each at 0.01 s,
        /// and Pump waits a fixed 0.04 s between them.
        /// </summary>
        [SerializeField] private float pumpBackSeconds = 0.12f;
        [SerializeField] private float pumpForwardSeconds = 0.14f;

        /// <summary>
        /// Each shell is destroyed shellLifetime seconds after it spawns. shellEjectSpeed sets its
        /// rightward speed, and 0.7 of it is added upward.
        /// </summary>
        [Header("Shell")]
        [SerializeField] private float shellLifetime = 8f;
        [SerializeField] private float shellEjectSpeed = 1.9f;

        // durum
        private Camera playerCamera;
        private PlayerItemHolder holder;

        /// <summary>
        /// These are three emit-only systems under one shared root object. EmitMuzzle moves that
        /// root to the muzzle before each burst, and OnDestroy reaches it through the flash
        /// system's parent.
        /// </summary>
        private ParticleSystem flashParticles;
        private ParticleSystem sparkParticles;
        private ParticleSystem smokeParticles;
        private Texture2D particleTexture;
        private Material particleMaterial;

        private Material shellHullMaterial;
        private Material shellBrassMaterial;
        /// <summary>
        /// A single clip is generated in Initialize and handed to every ejected shell.
        /// </summary>
        private AudioClip shellClinkClip;

        // geri tepme/pompa animasyon durumu (visual başına)
        private GameObject recoilTarget;
        /// <summary>
        /// The rest pose of recoilTarget is captured only when a different visual is fired for the
        /// first time, so firing again mid-recoil never records the kicked pose as rest.
        /// </summary>
        private Vector3 recoilRestPosition;
        private Quaternion recoilRestRotation;
        private Coroutine recoilRoutine;

        /// <summary>
        /// This is the visual whose pump part was last looked up. pump can be null when that visual
        /// has no part with the name, and pumpRestPosition then keeps its old value.
        /// </summary>
        private GameObject pumpOwner;
        private Transform pump;
        private Vector3 pumpRestPosition;
        private Coroutine pumpRoutine;

        /// <summary>Kamera ve holder çözüldükten sonra çağrılır.</summary>
        public void Initialize(Camera camera, PlayerItemHolder itemHolder)
        {
            // Without this call holder stays null, so PlayFire uses the camera-relative fallback
            // muzzle and EmitMuzzle returns early because no particles exist.
            playerCamera = camera;
            holder = itemHolder;
            BuildParticles();
            shellHullMaterial = Project.Core.RuntimeMaterials.Lit(new Color(0.62f, 0.08f, 0.06f));
            shellBrassMaterial = Project.Core.RuntimeMaterials.Lit(new Color(0.78f, 0.62f, 0.25f));
            shellClinkClip = CreateClinkClip();
        }

        private void OnDestroy()
        {
            // The runtime texture and materials are released together with the component. The
            // particle root was created outside this object's hierarchy, so it is destroyed
            // explicitly through the flash system's parent.
            if (particleMaterial != null) Destroy(particleMaterial);
            if (particleTexture != null) Destroy(particleTexture);
            if (shellHullMaterial != null) Destroy(shellHullMaterial);
            if (shellBrassMaterial != null) Destroy(shellBrassMaterial);
            // parçacıkların ortak kök nesnesi de temizlenir
            if (flashParticles != null) Destroy(flashParticles.transform.parent.gameObject);
        }

        /// <summary>Tetik anı: namlu ucunda alev/duman, elde modele kickback. Namlu ucu dünya pozisyonu döner.</summary>
        public Vector3 PlayFire()
        {
            // The muzzle is recomputed from the currently held visual on every shot. With nothing
            // held, the fallback position is used and no recoil plays, but particles are still
            // emitted.
            GameObject visual = holder != null ? holder.CurrentHeldVisual : null;
            Vector3 muzzle = MuzzlePosition(visual);

            EmitMuzzle(muzzle);

            if (visual != null)
            {
                if (recoilTarget != visual)
                {
                    recoilTarget = visual;
                    recoilRestPosition = visual.transform.localPosition;
                    recoilRestRotation = visual.transform.localRotation;
                }
                // Stopping the running recoil first keeps a single coroutine writing the
                // transform. The new one starts again from kick 0 against the cached rest pose.
                if (recoilRoutine != null) StopCoroutine(recoilRoutine);
                recoilRoutine = StartCoroutine(Recoil(visual.transform));
            }
            return muzzle;
        }

        /// <summary>Pompa strokunu oynatir; ejectShell=true ise kovan da atilir.</summary>
        public void PlayPump(bool ejectShell)
        {
            GameObject visual = holder != null ? holder.CurrentHeldVisual : null;
            // When no visual is held nothing happens, not even shell ejection.
            if (visual == null) return;

            if (pumpOwner != visual)
            {
                pumpOwner = visual;
                // FindDeep searches the whole visual hierarchy. If the part is missing, pump stays
                // null and Pump only ejects the shell.
                pump = FindDeep(visual.transform, PumpPartName);
                if (pump != null) pumpRestPosition = pump.localPosition;
            }
            if (pumpRoutine != null) StopCoroutine(pumpRoutine);
            pumpRoutine = StartCoroutine(Pump(visual, ejectShell));
        }

        /// <summary>Geri tepme: hızlı kick + yumuşak toparlanma.</summary>
        private IEnumerator Recoil(Transform target)
        {
            float t = 0f;
            while (t < 1f && target != null)
            {
                // With recoilRecoverSeconds at 0.28, t reaches 1 after 0.28 s. kick rises linearly
                // to 1 at t = 0.15, so t = 0.075 gives 0.5. It then falls along a smoothstep: t =
                // 0.575 gives 1 - SmoothStep(0.5) = 0.5, and t = 1 gives 0.
                t += Time.deltaTime / Mathf.Max(0.05f, recoilRecoverSeconds);
                // ilk %15'te zirve, sonra smooth toparlanma
                float kick = t < 0.15f ? t / 0.15f : 1f - Mathf.SmoothStep(0f, 1f, (t - 0.15f) / 0.85f);
                // At kick 1 with the defaults, the model sits 0.09 back and 0.0225 up from rest.
                // The negative X angle, applied in parent space, tips the parent's forward
                // direction upward by 13 degrees.
                target.localPosition = recoilRestPosition + Vector3.back * (recoilKickBack * kick)
                                    + Vector3.up * (recoilKickBack * 0.25f * kick);
                target.localRotation = Quaternion.Euler(-recoilPitch * kick, 0f, 0f) * recoilRestRotation;
                yield return null;
            }
            // The last frame can stop short of kick 0, so the rest pose is written back exactly.
            // If the target was destroyed, the loop ends and nothing is written.
            if (target != null)
            {
                target.localPosition = recoilRestPosition;
                target.localRotation = recoilRestRotation;
            }
            recoilRoutine = null;
        }

        /// <summary>Pompa kolu arkaya çekilip öne kayar; kovan geri strokun sonunda atılır.</summary>
        private IEnumerator Pump(GameObject visual, bool ejectShell)
        {
            // Without a pump part, the shell, if requested, is ejected at once, skipping all
            // stroke timing.
            if (pump == null)
            {
                // pompa parçası bulunamadı: sadece fisegi at, baska animasyon yok
                if (ejectShell) EjectShell(visual);
                pumpRoutine = null;
                yield break;
            }
            // Stroke is yielded as a nested coroutine, so the shell leaves only after the pump
            // reaches full travel.
            yield return Stroke(0f, 1f, pumpBackSeconds);
            if (ejectShell && visual != null) EjectShell(visual);
            yield return new WaitForSeconds(0.04f);
            yield return Stroke(1f, 0f, pumpForwardSeconds);
            // This restores the exact rest position in case Stroke exited early because the camera
            // went null.
            if (pump != null) pump.localPosition = pumpRestPosition;
            pumpRoutine = null;
        }

        private IEnumerator Stroke(float from, float to, float seconds)
        {
            float t = 0f;
            while (t < 1f)
            {
                if (pump == null || playerCamera == null) yield break;
                // t is clamped to 1 so the last frame lands exactly on 'to'. With pumpBackSeconds
                // at 0.12 and 60 fps, t grows by about 0.139 per frame, so the back stroke takes 8
                // frames.
                t = Mathf.Min(1f, t + Time.deltaTime / Mathf.Max(0.01f, seconds));
                float travelFraction = Mathf.Lerp(from, to, Mathf.SmoothStep(0f, 1f, t));
                // The offset follows the camera's current backward direction in world units.
                // InverseTransformVector then converts it into the parent's local space, undoing
                // the parent's rotation and scale, so pumpTravel stays 0.075 m in the world at any
                // model scale. The offset is added to the fixed rest position rather than
                // accumulated.
                Vector3 worldBack = -playerCamera.transform.forward * (pumpTravel * travelFraction);
                Vector3 localBack = pump.parent != null ? pump.parent.InverseTransformVector(worldBack) : worldBack;
                pump.localPosition = pumpRestPosition + localBack;
                yield return null;
            }
        }

        /// <summary>Primitiflerden prosedürel fişek kovanı: kırmızı gövde + pirinç kapsül, gerçek rigidbody,
        /// kamerayla çakışmadan hafif sağ/yukarı/geride doğar; ömrün sonunda yok edilir.</summary>
        private void EjectShell(GameObject visual)
        {
            if (playerCamera == null || visual == null) return;
            Transform cam = playerCamera.transform;
            Bounds visualBounds = VisualBounds(visual);

            // The shell spawns 5 cm right, 3 cm up and 5 cm behind the centre of the visual's
            // world bounds, measured along the camera axes.
            Vector3 spawn = visualBounds.center + cam.right * 0.05f + cam.up * 0.03f - cam.forward * 0.05f;
            GameObject shell = new GameObject("ShotgunShell");
            // The 90-degree roll about the view axis lays the shell's local Y, which is the
            // cylinder axis, sideways across the view.
            shell.transform.SetPositionAndRotation(spawn, Quaternion.LookRotation(cam.forward) * Quaternion.Euler(0f, 0f, 90f));

            GameObject hull = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            hull.name = "Hull";
            // The primitives' own colliders are removed so that the capsule on the root is the
            // shape the rigidbody uses.
            Destroy(hull.GetComponent<Collider>());
            hull.transform.SetParent(shell.transform, false);
            // The cylinder primitive is 2 units tall with radius 0.5. The hull therefore becomes
            // 22 mm wide and 52 mm tall, spanning Y -0.026 to 0.026. The brass, 16 mm tall and
            // centred at -0.026, covers -0.034 to -0.018.
            hull.transform.localScale = new Vector3(0.022f, 0.026f, 0.022f);
            hull.GetComponent<Renderer>().sharedMaterial = shellHullMaterial;

            GameObject brass = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            brass.name = "Brass";
            Destroy(brass.GetComponent<Collider>());
            brass.transform.SetParent(shell.transform, false);
            brass.transform.localPosition = new Vector3(0f, -0.026f, 0f);
            brass.transform.localScale = new Vector3(0.0235f, 0.008f, 0.0235f);
            brass.GetComponent<Renderer>().sharedMaterial = shellBrassMaterial;

            CapsuleCollider cap = shell.AddComponent<CapsuleCollider>();
            // The capsule spans Y -0.0385 to 0.0265, enclosing the hull and brass (about -0.034 to
            // 0.026), and its radius of 0.011 matches the hull.
            cap.direction = 1; // Y: fişek şekli
            cap.radius = 0.011f;
            cap.height = 0.065f;
            cap.center = new Vector3(0f, -0.006f, 0f);
            // oyuncu/NPC gövdesine çarpmasın diye kök collider'larla collision ignore
            foreach (Collider c in cam.root.GetComponentsInChildren<Collider>())
            {
                // Each collider under the camera's root object is ignored, so a shell spawning
                // close to the player doesn't collide with that body.
                Physics.IgnoreCollision(cap, c);
            }

            Rigidbody body = shell.AddComponent<Rigidbody>();
            body.mass = 0.02f;
            body.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            // With speed 1.9 the shell moves 1.9 right, 1.33 up and 0.3 back along the camera
            // axes. A random jitter of up to 0.25 m/s makes successive shells differ.
            body.linearVelocity = cam.right * shellEjectSpeed + cam.up * (shellEjectSpeed * 0.7f) - cam.forward * 0.3f
                                + Random.insideUnitSphere * 0.25f;
            body.angularVelocity = Random.insideUnitSphere * 25f;

            shell.AddComponent<ShellClink>().Clip = shellClinkClip;
            // The delayed Destroy removes the whole shell, children included.
            Destroy(shell, shellLifetime);
        }

        private void EmitMuzzle(Vector3 muzzle)
        {
            if (flashParticles == null || playerCamera == null) return;
            // Moving the shared root places the cone emitters at the muzzle, aimed along the
            // camera forward. Particles already alive stay where they are because each system
            // simulates in world space.
            flashParticles.transform.parent.SetPositionAndRotation(muzzle, Quaternion.LookRotation(playerCamera.transform.forward));

            // One large, very short-lived particle is placed exactly at the muzzle, bypassing the
            // cone shape, before the randomized bursts.
            var flash = new ParticleSystem.EmitParams
            {
                position = muzzle,
                applyShapeToPosition = false,
                velocity = playerCamera.transform.forward * 0.5f,
                startSize = 0.42f,
                startLifetime = 0.05f,
                startColor = new Color(1f, 0.95f, 0.75f, 1f)
            };
            flashParticles.Emit(flash, 1);
            // These counts use each system's own lifetime, speed, size and cone settings. Each
            // shot therefore adds 15 flash particles in total, 12 sparks and 9 smoke particles.
            flashParticles.Emit(14);
            sparkParticles.Emit(12);
            smokeParticles.Emit(9);
        }

        /// <summary>Alev (billboard), kıvılcım (stretch) ve duman (billboard) — tek yumuşak yuvarlak
        /// sprite dokusu, ortak materyal.</summary>
        private void BuildParticles()
        {
            particleTexture = new Texture2D(32, 32, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Point
            };
            for (int y = 0; y < 32; y++)
            {
                for (int x = 0; x < 32; x++)
                {
                    // Pixel centres map to p in -1..1 across the 32 pixels: x = 0 gives -0.96875
                    // and x = 31 gives 0.96875. Alpha is (1 - |p|) squared, so the centre pixel is
                    // about 0.91 opaque and pixels outside the inscribed circle are fully
                    // transparent.
                    Vector2 p = new Vector2((x + 0.5f) / 16f - 1f, (y + 0.5f) / 16f - 1f);
                    float r = Mathf.Clamp01(1f - p.magnitude);
                    particleTexture.SetPixel(x, y, new Color(1f, 1f, 1f, r * r));
                }
            }
            particleTexture.Apply();

            Shader shader = Shader.Find("Sprites/Default");
            particleMaterial = new Material(shader)
            {
                mainTexture = particleTexture
            };

            var root = new GameObject("Shotgun_MuzzleParticles");
            // The arguments after the name are the lifetime, speed and size ranges, cone angle,
            // gravity modifier and two start colours. Flash lives 0.04-0.09 s, sparks fall under
            // gravity 0.6 and stretch, and smoke lives up to 1.6 s and drifts up under gravity
            // -0.05.
            flashParticles = CreateSystem(root.transform, "Flash", 0.04f, 0.09f, 2f, 6f, 0.1f, 0.3f, 14f, 0f,
                new Color(1f, 0.85f, 0.4f, 1f), new Color(1f, 0.45f, 0.1f, 1f), ParticleSystemRenderMode.Billboard);
            sparkParticles = CreateSystem(root.transform, "Sparks", 0.15f, 0.35f, 6f, 12f, 0.015f, 0.03f, 18f, 0.6f,
                new Color(1f, 0.9f, 0.5f, 1f), new Color(1f, 0.55f, 0.15f, 1f), ParticleSystemRenderMode.Stretch);
            smokeParticles = CreateSystem(root.transform, "Smoke", 0.9f, 1.6f, 0.4f, 1.2f, 0.12f, 0.22f, 20f, -0.05f,
                new Color(0.55f, 0.55f, 0.55f, 0.32f), new Color(0.4f, 0.4f, 0.4f, 0.22f), ParticleSystemRenderMode.Billboard);
            var smokeSize = smokeParticles.sizeOverLifetime;
            smokeSize.enabled = true;
            // Smoke size is multiplied by a curve running from 1 to 3.2, so a puff starting at
            // 0.12-0.22 ends at about 0.38-0.70.
            smokeSize.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 1f, 1f, 3.2f));
        }

        private ParticleSystem CreateSystem(Transform parent, string name, float lifeMin, float lifeMax,
            float speedMin, float speedMax, float sizeMin, float sizeMax, float coneAngle, float gravity,
            Color colorA, Color colorB, ParticleSystemRenderMode renderMode)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var ps = go.AddComponent<ParticleSystem>();

            // Önce Stop: AddComponent play modunda otomatik oynatabiliyor; parçacıklar yalnızca Emit ile üretilir.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            var main = ps.main;
            main.playOnAwake = false;
            main.loop = false;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startLifetime = new ParticleSystem.MinMaxCurve(lifeMin, lifeMax);
            main.startSpeed = new ParticleSystem.MinMaxCurve(speedMin, speedMax);
            main.startSize = new ParticleSystem.MinMaxCurve(sizeMin, sizeMax);
            // Each particle's start colour is picked between the two colours. colorOverLifetime
            // then multiplies its alpha from 1 down to 0.
            main.startColor = new ParticleSystem.MinMaxGradient(colorA, colorB);
            main.gravityModifier = gravity;
            main.maxParticles = 120;

            var emission = ps.emission;
            // With emission off, particles exist only through the Emit calls in EmitMuzzle.
            emission.enabled = false;

            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Cone;
            shape.angle = coneAngle;
            shape.radius = 0.02f;

            var colorOverLifetime = ps.colorOverLifetime;
            colorOverLifetime.enabled = true;
            var fade = new Gradient();
            fade.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
            colorOverLifetime.color = new ParticleSystem.MinMaxGradient(fade);

            var renderer = go.GetComponent<ParticleSystemRenderer>();
            renderer.sharedMaterial = particleMaterial;
            renderer.renderMode = renderMode;
            if (renderMode == ParticleSystemRenderMode.Stretch)
            {
                // Stretched sparks are 3.5 times their size long, plus 0.02 per unit of speed, so
                // faster sparks draw as longer streaks.
                renderer.lengthScale = 3.5f;
                renderer.velocityScale = 0.02f;
            }
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            return ps;
        }

        /// <summary>Kamera yönündeki görsel AABB yüzeyi — visual rotasyonundan bağımsız namlu ucu.</summary>
        private Vector3 MuzzlePosition(GameObject visual)
        {
            Transform cam = playerCamera != null ? playerCamera.transform : transform;
            // With nothing held, the muzzle falls back to 1 m ahead, 0.2 m right and 0.15 m below
            // the camera. Without a camera, the component's own transform is used instead.
            if (visual == null) return cam.position + cam.forward * 1f + cam.right * 0.2f - cam.up * 0.15f;

            Bounds b = VisualBounds(visual);
            Vector3 f = cam.forward;
            // projected is the half-extent of the bounds along f, so the result is pushed from the
            // centre to the box's farthest reach in the camera direction, whatever the visual's
            // rotation. For example, extents (0.05, 0.05, 0.3) with f = (0.6, 0, 0.8) give 0.03 +
            // 0.24 = 0.27.
            float projected = Mathf.Abs(f.x) * b.extents.x + Mathf.Abs(f.y) * b.extents.y + Mathf.Abs(f.z) * b.extents.z;
            return b.center + f * projected;
        }

        private static Bounds VisualBounds(GameObject visual)
        {
            Renderer[] renderers = visual.GetComponentsInChildren<Renderer>();
            // A visual with no renderers on active objects yields a 0.1 m box at its pivot, so the
            // centre is still usable.
            if (renderers.Length == 0) return new Bounds(visual.transform.position, Vector3.one * 0.1f);
            Bounds b = renderers[0].bounds;
            // Renderer bounds are world-space axis-aligned boxes, so their union is one as well.
            for (int i = 1; i < renderers.Length; i++) b.Encapsulate(renderers[i].bounds);
            return b;
        }

        private static Transform FindDeep(Transform root, string name)
        {
            // This is a pre-order depth-first search. The root is checked first and the first
            // match in child order wins, so with duplicate names the earliest one is returned.
            if (root.name == name) return root;
            foreach (Transform child in root)
            {
                Transform hit = FindDeep(child, name);
                if (hit != null) return hit;
            }
            return null;
        }

        /// <summary>Prosedürel fişek kapak sesi: metalik iki sinüs + hızlı üstel söndürme, 0.18 sn.</summary>
        private static AudioClip CreateClinkClip()
        {
            const int sampleRate = 44100;
            // 0.18 s at 44100 Hz gives 7938 mono samples.
            int samples = Mathf.FloorToInt(sampleRate * 0.18f);
            var data = new float[samples];
            for (int i = 0; i < samples; i++)
            {
                float t = i / (float)sampleRate;
                float tone = Mathf.Sin(2f * Mathf.PI * 3100f * t) * 0.5f + Mathf.Sin(2f * Mathf.PI * 4700f * t) * 0.3f;
                // Peak amplitude is at most (0.5 + 0.3) * 0.6 = 0.48. exp(-32t) has fallen to
                // about 0.003 by the last sample, so the clip ends near silence.
                data[i] = tone * Mathf.Exp(-t * 32f) * 0.6f;
            }
            var clip = AudioClip.Create("ShellClink", samples, 1, sampleRate, false);
            clip.SetData(data, 0);
            return clip;
        }
    }
}
