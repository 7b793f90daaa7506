/*
 * Makes hidden UV stains appear on a character while a UV light is held on it. Each Illuminate
 * call records the strongest intensity seen that frame. Update turns this into an exposure value
 * that climbs toward 1 over revealSeconds and falls back over fadeDuration. Exposure below
 * revealThreshold shows nothing; the rest of the range maps to an alpha written into one material
 * shared by every stain. The stains are small flattened spheres created in Start, either around
 * humanoid bones or around one anchor, and they are enabled only while that alpha is visible.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Project.Skinwalker;

namespace Project.UV
{
    [DisallowMultipleComponent]
    public class UVTraceComponent : MonoBehaviour, IUVDetectable
    {
        [Header("Trace Configuration")]
        [Tooltip("Eski tek parça iz. Lekeler bunun malzemesini kullanır; kendisi gizlenir.")]
        [SerializeField] private Renderer traceRenderer;

        [Header("Override Settings")]
        [Tooltip("Manually forces UV trace regardless of Skinwalker component presence.")]
        [SerializeField] private bool forceHasTrace;

        [Tooltip("Color tint emitted when illuminated by UV scanner.")]
        [SerializeField] private Color uvGlowColor = new Color(0.20f, 1.00f, 0.40f, 1.00f);
        [Tooltip("How fast the glow fades when UV light moves away.")]
        [SerializeField] private float fadeDuration = 0.8f;

        [Tooltip("Sabit tutulan ışıkla izin tam belirme süresi (sn).")]
        [SerializeField] private float revealSeconds = 2.0f;
        /// <summary>
        /// With the defaults and full intensity, exposure takes 2 s to reach 1. Nothing shows for
        /// the first 0.8 s, and at exposure 0.7 the glow is (0.7 − 0.4) / 0.6 = 0.5.
        /// </summary>
        [Tooltip("Birikimin bu orana kadarı görünmez: kısa bakışta hiçbir şey çıkmaz.")]
        [SerializeField, Range(0f, 0.9f)] private float revealThreshold = 0.4f;

        [Header("Stains")]
        [Tooltip("Leke kümesi sayısı (her küme birkaç küçük damladır).")]
        [SerializeField] private int clusterCount = 7;
        /// <summary>
        /// x is the smallest and y the largest base stain size in world units; each stain picks its
        /// own size.
        /// </summary>
        [SerializeField] private Vector2 stainSizeRange = new Vector2(0.018f, 0.05f);

        // Vücutta leke çıkabilecek kemikler ve lekelerin kemikten uzaklığı.
        private static readonly (HumanBodyBones bone, float weight)[] StainBones =
        {
            (HumanBodyBones.Chest, 0.13f), (HumanBodyBones.Spine, 0.13f),
            (HumanBodyBones.Neck, 0.055f), (HumanBodyBones.Head, 0.095f),
            (HumanBodyBones.LeftUpperArm, 0.05f), (HumanBodyBones.RightUpperArm, 0.05f),
            (HumanBodyBones.LeftLowerArm, 0.04f), (HumanBodyBones.RightLowerArm, 0.04f),
            (HumanBodyBones.LeftHand, 0.04f), (HumanBodyBones.RightHand, 0.04f),
            (HumanBodyBones.Hips, 0.13f),
            (HumanBodyBones.LeftUpperLeg, 0.08f), (HumanBodyBones.RightUpperLeg, 0.08f),
            (HumanBodyBones.LeftLowerLeg, 0.055f), (HumanBodyBones.RightLowerLeg, 0.055f)
        };

        /// <summary>
        /// Glow above 0.3 means exposure above 0.58 with the default threshold of 0.4.
        /// </summary>
        public bool IsRevealed => currentGlow > 0.3f;
        public bool HasActiveTrace 
        {
            get 
            {
                if (forceHasTrace) return true;
                // Needs a SkinwalkerComponent found on this object or a parent in Awake; without
                // one, only forceHasTrace enables the trace.
                return cachedSkinwalker != null && cachedSkinwalker.IsSkinwalker && cachedSkinwalker.HasUVTrace;
            }
        }

        private Material traceMaterial;
        private float currentGlow;
        private float exposure;
        private float incomingPower;
        /// <summary>
        /// Starts far in the past so the first frames are not treated as lit.
        /// </summary>
        private int lastLitFrame = -10;
        private readonly List<Renderer> stainRenderers = new List<Renderer>();
        private Skinwalker.SkinwalkerComponent cachedSkinwalker;

        private void Awake()
        {
            cachedSkinwalker = GetComponentInParent<Project.Skinwalker.SkinwalkerComponent>();
            
            if (traceRenderer != null)
            {
                // A copy, so glow changes do not alter the renderer's shared asset; OnDestroy
                // destroys it.
                traceMaterial = new Material(traceRenderer.sharedMaterial);
                // Tek parça iz görseli artık yok: lekeler CİLDE spor spor çıkıyor.
                traceRenderer.enabled = false;
            }
            else
            {
                // No trace renderer: stains use a default sprite material.
                traceMaterial = new Material(Shader.Find("Sprites/Default"));
            }
        }

        private void Start()
        {
            BuildStains();
            // Writes alpha 0 and disables the new stains until exposure builds.
            SetMaterialGlow(0f);
        }

        /// İnsan görünümlü katilde (animatörlü) kemiklerin çevresine leke;
        /// prosedürel modelde gövde çevresinde kümeler. Malzeme paylaşımlı;
        /// görünürlük birikimle.
        private void BuildStains()
        {
            if (traceMaterial == null) return;

            // Bones are searched from the skinwalker root when one exists, so stains can sit on a
            // model above this object.
            Transform root = cachedSkinwalker != null ? cachedSkinwalker.transform : transform;
            Animator animator = root.GetComponentInChildren<Animator>();
            bool humanoid = animator != null && animator.isHuman;

            for (int c = 0; c < clusterCount; c++)
            {
                Transform anchor;
                float radius;
                if (humanoid)
                {
                    (HumanBodyBones bone, float weight) = StainBones[UnityEngine.Random.Range(0, StainBones.Length)];
                    // Each bone is equally likely. The paired value is used as the cluster radius,
                    // not as a selection weight.
                    anchor = animator.GetBoneTransform(bone);
                    radius = weight;
                }
                else
                {
                    // Without a humanoid, every cluster shares one anchor and a 0.2 radius.
                    anchor = traceRenderer != null ? traceRenderer.transform.parent : root;
                    radius = 0.2f;
                }
                // GetBoneTransform returns null for a bone the avatar does not map; that cluster
                // is skipped, so fewer than clusterCount clusters can appear.
                if (anchor == null) continue;

                // Küme yönü rastgele; damlalar bu yön çevresinde kemikten yarıçap kadar uzakta.
                Vector3 clusterDir = UnityEngine.Random.onUnitSphere;
                // The integer Range excludes its upper bound, giving 2 to 4 drops per cluster.
                int dots = UnityEngine.Random.Range(2, 5);
                for (int i = 0; i < dots; i++)
                {
                    // The shared direction is bent by up to 0.35 and normalized again, so every
                    // drop sits exactly radius from the anchor before the small vertical offset of
                    // ±0.03.
                    Vector3 jitter = (clusterDir + UnityEngine.Random.insideUnitSphere * 0.35f).normalized * radius;
                    AddStain(anchor, anchor.position + jitter + Vector3.up * UnityEngine.Random.Range(-0.03f, 0.03f));
                }
            }
        }

        private void AddStain(Transform anchor, Vector3 worldPosition)
        {
            GameObject stain = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            stain.name = "UV_Stain";
            // The collider is removed so the stains take no part in physics or raycasts.
            UnityEngine.Object.Destroy(stain.GetComponent<Collider>());

            Renderer stainRenderer = stain.GetComponent<Renderer>();
            stainRenderer.sharedMaterial = traceMaterial; // Paylaşımlı: glow malzemeye yazılır.
            stainRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            stainRenderer.enabled = false;

            float size = UnityEngine.Random.Range(stainSizeRange.x, stainSizeRange.y);
            stain.transform.position = worldPosition;
            // Random rotation combined with the uneven scale below gives each drop a different
            // flattened shape. For example, size 0.04 gives about 0.04 × 0.015 × 0.036.
            stain.transform.rotation = UnityEngine.Random.rotation;
            // Yassılık: saç teli olmasın, cilde basma/damla hissi olsun.
            stain.transform.localScale = new Vector3(size, size * UnityEngine.Random.Range(0.25f, 0.5f), size * UnityEngine.Random.Range(0.6f, 1.2f));
            
            // Keeps the world position just set while parenting, so the stain then follows the
            // bone's animation.
            stain.transform.SetParent(anchor, true);

            // Tracked so SetMaterialGlow can show or hide all stains at once.
            stainRenderers.Add(stainRenderer);
        }

        private void Update()
        {
            UpdateExposure();
        }

        /// UV ışığı her kare çağırır; aynı karedeki en güçlü değer tutulur.
        public void Illuminate(float intensity)
        {
            if (!HasActiveTrace) return;
            // Within one frame the largest value wins: lights of 0.5 and 0.8 give 0.8. The first
            // call in a new frame overwrites the last frame's value.
            incomingPower = lastLitFrame == Time.frameCount
                ? Mathf.Max(incomingPower, intensity)
                : intensity;
            lastLitFrame = Time.frameCount;
        }

        /// Birikim: ışık tutuldukça dolar, çekilince söner.
        private void UpdateExposure()
        {
            // Allows a gap of one frame, since Illuminate may run after this Update in the frame
            // order.
            bool litThisFrame = Time.frameCount - lastLitFrame <= 1;
            // Exposure rises at a rate scaled by intensity: 0.5 with revealSeconds 2 takes 4 s to
            // fill. It falls from 1 to 0 in fadeDuration seconds. The 0.05 floor avoids division
            // by zero. Scaled deltaTime is used, so exposure freezes while timeScale is zero.
            float next = litThisFrame && incomingPower > 0.01f
                ? Mathf.MoveTowards(exposure, 1f, incomingPower * Time.deltaTime / Mathf.Max(0.05f, revealSeconds))
                : Mathf.MoveTowards(exposure, 0f, Time.deltaTime / Mathf.Max(0.05f, fadeDuration));

            // Once exposure rests at 0 or 1, this skips rewriting the material every frame.
            if (Mathf.Approximately(next, exposure)) return;
            exposure = next;
            // Maps exposure at or below the threshold to 0 and exposure of 1 to full glow.
            currentGlow = Mathf.InverseLerp(revealThreshold, 1f, exposure);
            SetMaterialGlow(currentGlow);
        }

        private void SetMaterialGlow(float alpha)
        {
            if (traceMaterial == null) return;
            // Tüm lekeler (paylaşımlı malzeme) aynı alpha'yı alır, görünürlük buradan.
            bool visible = alpha > 0.01f;
            foreach (Renderer stain in stainRenderers)
            {
                if (stain != null) stain.enabled = visible;
            }
            Color finalColor = uvGlowColor;
            finalColor.a = alpha;
            // Setting the colour on the shared copy gives every stain the same tint and alpha at
            // once.
            traceMaterial.color = finalColor;
        }

        /// <summary>
        /// Destroys the material copy made in Awake; the stain objects under their anchors are not
        /// destroyed here.
        /// </summary>
        private void OnDestroy()
        {
            // Bu bileşenin oluşturduğu malzemeyi temizle.
            if (traceMaterial != null) Destroy(traceMaterial);
        }
    }
}
