/*
 * Shows whether an NPC is waiting at the security door, driven by CheckpointManager's waiting
 * flags polled every frame. CreateAbove places a new object over the door on the booth side, and
 * Awake then builds the bulb cube, a point light and a synthesized chime clip. Update sets the
 * lamp from IsNPCWaitingToExit (blinking, with a repeating chime while gameplay input is allowed)
 * or IsNPCWaitingToEnter (steady, half intensity). OnGUI draws a matching banner naming the
 * waiting NPC. If the scene has a FluorescentLamp in the ExitWaitIndicator role, Start hides the
 * bulb and light, but chime and banner keep running.
 */
using Project.Core;
using Project.Environment;
using Project.Interaction;
using Project.UI;
using UnityEngine;

namespace Project.Checkpoint
{
    /// <summary>
    /// Bekleyen NPC göze çarpsın diye güvenlik kapısının üzerine eklenir:
    ///   - hiç kimse beklemiyorsa sönük,
    ///   - NPC girmek için beklediğinde sakin yeşil + ekranda bilgi metni,
    ///   - ÇIKMAK için beklediğinde turuncu yanıp söner + ekranda uyarı metni,
    ///   - çıkış beklenirken periyodik bir uyarı sesi verir.
    /// Oyun içinden kurulur.
    /// </summary>
    [DisallowMultipleComponent]
    public class DoorWaitIndicator : MonoBehaviour
    {
        /// <summary>
        /// The exit colour is multiplied by 2.5 for the bulb when lit; idle is used unchanged as
        /// the unlit state.
        /// </summary>
        [Header("Colors")]
        [SerializeField] private Color exitWaitingColor = new(1f, 0.55f, 0.05f);
        [SerializeField] private Color enterWaitingColor = new(0.25f, 1f, 0.4f);
        [SerializeField] private Color idleColor = new(0.08f, 0.08f, 0.08f);

        [Header("Behaviour")]
        [Tooltip("Çıkış bekleyen varken lambanın saniyedeki yanıp sönme sayısı.")]
        [SerializeField] private float blinkRate = 2f;
        [Tooltip("Çıkış bekleyen varken uyarı sesinin aralığı (sn). 0 = ses yok.")]
        [SerializeField] private float chimeInterval = 5f;
        [SerializeField] private float lightIntensity = 2.5f;
        [SerializeField] private bool showScreenBanner = true;

        private Light lamp;
        private Material bulbMaterial;
        private AudioSource audioSource;
        private AudioClip chimeClip;
        /// <summary>
        /// Starts at 0 so the first chime plays on the first frame of an exit wait. It counts down
        /// only while gameplay input is allowed, so a pause freezes it, and it resets to 0 once no
        /// one waits to exit.
        /// </summary>
        private float chimeTimer;

        private GUIStyle bannerStyle;
        private Texture2D bannerBackground;

        /// <summary>
        /// With a door collider, the indicator sits 0.22 m above its top and 0.16 m out toward the
        /// booth. Without one it uses 1 m above ClosedCenter instead. Its forward faces the booth
        /// side.
        /// </summary>
        public static DoorWaitIndicator CreateAbove(Door door, Transform boothSide)
        {
            // Kapının normali yatay düzleme indirilir ve kabin tarafına çevrilir; gösterge
            // kapının üst kenarının biraz üstüne, kabin tarafına yerleştirilir.
            Vector3 center = door.ClosedCenter;
            Vector3 normal = door.ClosedNormal;
            normal.y = 0f;
            // A near-vertical normal has no horizontal part left, so world forward is used.
            normal = normal.sqrMagnitude > 0.0001f ? normal.normalized : Vector3.forward;
            // The normal is flipped when the booth lies behind it, so the indicator always ends up
            // on the booth's side.
            if (boothSide != null && Vector3.Dot(boothSide.position - center, normal) < 0f)
            {
                normal = -normal;
            }
            var collider = door.GetComponent<Collider>();
            float topY = collider != null ? collider.bounds.max.y : center.y + 1f;

            var go = new GameObject("DoorWaitIndicator");
            go.transform.SetPositionAndRotation(
                new Vector3(center.x, topY + 0.22f, center.z) + normal * 0.16f,
                Quaternion.LookRotation(normal));
            return go.AddComponent<DoorWaitIndicator>();
        }

        /// <summary>
        /// AddComponent on an active object runs Awake at once, so the visuals and audio exist as
        /// soon as CreateAbove returns.
        /// </summary>
        private void Awake()
        {
            BuildVisual();
            SetupAudio();
        }

        private void Start()
        {
            // Sahnede çıkış bekleme göstergesi olarak işaretlenmiş bir floresan lamba varsa
            // kendi lambamız gizlenir.
            foreach (var fluorescent in Object.FindObjectsByType<FluorescentLamp>(
                         FindObjectsSortMode.None))
            {
                if (fluorescent.Role != FluorescentLamp.LampRole.ExitWaitIndicator)
                {
                    continue;
                }
                // "Lamp" is the bulb cube named in BuildVisual. The loop stops at the first
                // fluorescent lamp with the matching role.
                var stale = transform.Find("Lamp");
                if (stale != null)
                {
                    stale.gameObject.SetActive(false);
                }
                if (lamp != null)
                {
                    lamp.gameObject.SetActive(false);
                }
                return;
            }
        }

        /// <summary>Işıklı lamba gövdesini ve önündeki ışık kaynağını kurar.</summary>
        private void BuildVisual()
        {
            // A 0.36 × 0.12 × 0.08 m block with its collider removed.
            var bulb = GameObject.CreatePrimitive(PrimitiveType.Cube);
            bulb.name = "Lamp";
            bulb.transform.SetParent(transform, false);
            bulb.transform.localScale = new Vector3(0.36f, 0.12f, 0.08f);
            var bulbCollider = bulb.GetComponent<Collider>();
            if (bulbCollider != null) Destroy(bulbCollider);

            // If neither unlit shader is found, renderer.material gives this renderer its own
            // material instance. Either way bulbMaterial belongs to this component and is
            // destroyed in OnDestroy.
            var shader = Shader.Find("Universal Render Pipeline/Unlit") ?? Shader.Find("Unlit/Color");
            var renderer = bulb.GetComponent<Renderer>();
            if (shader != null)
            {
                bulbMaterial = new Material(shader);
                renderer.sharedMaterial = bulbMaterial;
            }
            else
            {
                bulbMaterial = renderer.material;
            }
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

            var lightObject = new GameObject("Lamp_Light");
            lightObject.transform.SetParent(transform, false);
            // 0.25 m in front along local z, toward the booth, and starting dark.
            lightObject.transform.localPosition = new Vector3(0f, -0.05f, 0.25f);
            lamp = lightObject.AddComponent<Light>();
            lamp.type = LightType.Point;
            lamp.range = 4.5f;
            lamp.shadows = LightShadows.None;
            lamp.intensity = 0f;

            SetColor(idleColor, 0f);
        }

        private void SetupAudio()
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.spatialBlend = 0.6f;
            audioSource.minDistance = 3f;
            audioSource.maxDistance = 25f;

            // Kısa, iki notalı bir uyarı sesi: ding-DONG.
            const int count = 39690;
            var samples = new float[count];
            for (int i = 0; i < count; i++)
            {
                float t = i / 44100f;
                float envelope = t < 0.38f
                    ? Mathf.Sin(5529.203f * t) * Mathf.Exp(-t * 6f)
                    : Mathf.Sin(4146.9023f * t) * Mathf.Exp(-(t - 0.38f) * 5f);
                samples[i] = envelope * 0.35f;
            }
            chimeClip = AudioClip.Create("DoorWaitChime", count, 1, 44100, false);
            chimeClip.SetData(samples, 0);
        }

        private void Update()
        {
            var manager = CheckpointManager.Instance;
            bool waitingExit = manager != null && manager.IsNPCWaitingToExit;
            bool waitingEnter = manager != null && manager.IsNPCWaitingToEnter;

            if (waitingExit)
            {
                // Repeat wraps time × rate into [0, 1), and the first half counts as the bright
                // phase.
                bool bright = Mathf.Repeat(Time.time * blinkRate, 1f) < 0.5f;
                SetColor(bright ? exitWaitingColor : idleColor, bright ? lightIntensity : 0f);

                if (chimeInterval > 0f && GameManager.IsGameplayInputAllowed)
                {
                    chimeTimer -= Time.deltaTime;
                    if (chimeTimer <= 0f)
                    {
                        audioSource.PlayOneShot(chimeClip);
                        chimeTimer = chimeInterval;
                    }
                }
            }
            else
            {
                // Leaving the exit wait re-arms the chime, so the next exit wait sounds at once.
                chimeTimer = 0f;
                SetColor(waitingEnter ? enterWaitingColor : idleColor,
                    waitingEnter ? lightIntensity * 0.5f : 0f);
            }
        }

        private void SetColor(Color color, float intensity)
        {
            if (bulbMaterial != null)
            {
                // When lit, the unlit bulb colour is scaled 2.5×, for example the exit colour
                // becomes (2.5, 1.375, 0.125). When idle, the raw dark colour is used.
                var emissive = intensity > 0f ? color * 2.5f : color;
                if (bulbMaterial.HasProperty("_BaseColor")) bulbMaterial.SetColor("_BaseColor", emissive);
                if (bulbMaterial.HasProperty("_Color")) bulbMaterial.SetColor("_Color", emissive);
            }
            if (lamp != null)
            {
                lamp.color = color;
                lamp.intensity = intensity;
            }
        }

        private void OnGUI()
        {
            // The banner is hidden when disabled, when gameplay input is not allowed, or while the
            // cursor is free.
            if (!showScreenBanner || !GameManager.IsGameplayInputAllowed
                                  || CursorController.IsCursorFree)
            {
                return;
            }
            var manager = CheckpointManager.Instance;
            if (manager == null)
            {
                return;
            }
            bool waitingExit = manager.IsNPCWaitingToExit;
            bool waitingEnter = manager.IsNPCWaitingToEnter;
            if (!waitingExit && !waitingEnter)
            {
                return;
            }

            EnsureStyle();
            // An exit wait names ExitWaiter, an entry wait names CurrentNPC, and "Staff" is used
            // when that NPC or its card data is missing.
            var npc = waitingExit ? manager.ExitWaiter : manager.CurrentNPC;
            string who = npc != null && npc.CardData != null
                ? npc.CardData.EmployeeName
                : "Staff";

            string message;
            if (waitingExit)
            {
                bool bright = Mathf.Repeat(Time.time * blinkRate, 1f) < 0.5f;
                // The dim phase lowers alpha to 0.55 instead of hiding the text, so the message
                // stays readable while it blinks.
                bannerStyle.normal.textColor = bright
                    ? exitWaitingColor
                    : new Color(exitWaitingColor.r, exitWaitingColor.g, exitWaitingColor.b, 0.55f);
                message = "WAITING TO EXIT — " + who + " is behind the security door. Open it from the booth.";
            }
            else
            {
                bannerStyle.normal.textColor = enterWaitingColor;
                message = "WAITING TO ENTER — " + who + " is at the door. Open it from the booth.";
            }

            // A 760 × 34 px strip centred horizontally, 54 px below the top of the screen.
            var rect = new Rect(Screen.width * 0.5f - 380f, 54f, 760f, 34f);
            GUI.DrawTexture(rect, bannerBackground);
            GUI.Label(rect, message, bannerStyle);
        }

        /// <summary>
        /// Built lazily from OnGUI because GUI.skin can only be read inside OnGUI. The 1×1 texture
        /// is 60% black and stretched behind the text.
        /// </summary>
        private void EnsureStyle()
        {
            if (bannerStyle != null)
            {
                return;
            }
            bannerStyle = new GUIStyle(GUI.skin.label)
            {
                alignment = TextAnchor.MiddleCenter,
                fontSize = 17,
                fontStyle = FontStyle.Bold
            };
            bannerBackground = new Texture2D(1, 1);
            bannerBackground.SetPixel(0, 0, new Color(0f, 0f, 0f, 0.6f));
            bannerBackground.Apply();
        }

        /// <summary>
        /// Destroys the material and texture this component created; the bulb and light objects are
        /// children and go with the GameObject.
        /// </summary>
        private void OnDestroy()
        {
            if (bulbMaterial != null) Destroy(bulbMaterial);
            if (bannerBackground != null) Destroy(bannerBackground);
        }
    }
}
