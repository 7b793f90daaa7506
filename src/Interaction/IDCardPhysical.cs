/*
 * Drives a physical ID badge on a counter through a small state machine. The card is handed over
 * from an NPC's hand to a rest pose, can be lifted in front of the camera for inspection and
 * lowered again, and can be slid back out of sight. Awake builds the whole card in code (plastic
 * cube, world-space canvas face, barcode, hidden UV stain, sound clips), and the rest pose is
 * fixed once. Public calls such as SetCardData, PresentFrom, ReturnTo, Interact and HideCard only
 * set mode, modeTimer and target points; Update then animates by mode each frame. The static
 * ActiveBadge and JustClosedThisFrame expose an open inspection to other code, and a CameraDock is
 * started on open, ended on close and ticked in LateUpdate.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Project.Core;
using Project.Data;
using Project.UI;
using Project.Player;

namespace Project.Interaction
{
    /// <summary>
    /// The Collider is required because SetVisible enables it only while the card is shown, so a
    /// hidden card cannot be targeted. ResolveRestPose also resizes it when it is a BoxCollider.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Collider))]
    public class IDCardPhysical : MonoBehaviour, IInteractable
    {
        /// <summary>
        /// Starts as an empty instance. HasData needs a non-empty EmployeeName, so the card cannot
        /// be inspected until named data is applied. HideCard and a finished hand-back set this
        /// field to null.
        /// </summary>
        [Header("Card Identity Data")]
        [Tooltip("The ID card credentials attached to this physical badge.")]
        [SerializeField] private IDCardData cardData = new IDCardData();

        /// <summary>
        /// Returned by GetInteractionPrompt only while CanInteract holds; otherwise the prompt is
        /// an empty string.
        /// </summary>
        [Header("Prompts")]
        [SerializeField] private string inspectPrompt = "E - Inspect ID Card";

        // Standart 86 x 54 mm kart, gerçek ölçüde.
        private const float CardWidth = 0.086f;
        /// <summary>
        /// Width maps to the body cube's local X, length to local Z and thickness to local Y, so
        /// the card lies flat with its face pointing up.
        /// </summary>
        private const float CardLength = 0.054f;
        private const float CardThickness = 0.003f;
        /// <summary>
        /// The face canvas is scaled by 1/5000, so its 430 x 270 canvas units become 0.086 x 0.054
        /// m, the exact card size.
        /// </summary>
        private const float CanvasUnitsPerMeter = 5000f;

        [Header("Inspection (elde tutma)")]
        [Tooltip("İncelemede kartın gözden uzaklığı (m): elde tutup bakar gibi.")]
        [SerializeField] private float holdDistance = 0.11f;
        [Tooltip("Kartın bakış merkezinin ne kadar altında tutulduğu (m).")]
        [SerializeField] private float holdDrop = 0.012f;
        [Tooltip("Kartın üst kenarının geriye yatma açısı (0 = tam dik, kameraya paralel).")]
        [SerializeField] private float holdTiltDegrees = 14f;
        [Tooltip("Odaklanırken görüş açısı çarpanı (hafif yakınlaşma).")]
        [Range(0.5f, 1f)]
        [SerializeField] private float focusFovMultiplier = 0.82f;
        [Tooltip("İnceleme süresince kameranın yakın kırpma düzlemi (kart göze yakın olduğu için).")]
        [SerializeField] private float holdNearClip = 0.03f;

        [Header("Hand-over")]
        [Tooltip("Kartın NPC elinden teslim gözüne ve tezgaha kayma süresi (sn).")]
        [SerializeField] private float handOverSeconds = 0.9f;

        /// <summary>
        /// Hidden means invisible with the collider off. Arriving and Leaving run the hand-over
        /// slide, Resting lies on the counter and is the only interactable state, Lifting and
        /// Inspecting rise to and hold the lift pose, and Lowering returns to rest.
        /// </summary>
        private enum CardMode
        {
            Hidden,
            Arriving,
            Resting,
            Lifting,
            Inspecting,
            Lowering,
            Leaving
        }

        /// <summary>
        /// Set in OpenInspection. CloseInspection and OnDestroy clear it only when it still points
        /// to this card, so closing one card never clears another card's open inspection.
        /// </summary>
        public static IDCardPhysical ActiveBadge { get; private set; }
        public static bool IsAnyInspecting => ActiveBadge != null && ActiveBadge.IsInspecting;
        /// <summary>
        /// Static and shared by every card. CloseInspection sets it, and the next LateUpdate of any
        /// card instance resets it.
        /// </summary>
        public static bool JustClosedThisFrame { get; private set; }

        public IDCardData CardData => cardData;
        /// <summary>
        /// Lifting counts as inspecting, so close input and forced closes also apply while the card
        /// is still rising.
        /// </summary>
        public bool IsInspecting => mode == CardMode.Lifting || mode == CardMode.Inspecting;
        public bool CanInteract => mode == CardMode.Resting && HasData;
        private bool HasData => cardData != null && !string.IsNullOrEmpty(cardData.EmployeeName);

        /// <summary>
        /// Computed once in OpenInspection from the camera pose at that moment. The held card
        /// therefore stays where it was placed and does not follow later camera motion.
        /// </summary>
        private Vector3 holdPosition;
        private Quaternion holdRotation;
        private CardMode mode = CardMode.Hidden;
        /// <summary>
        /// Reset to zero on entry to each animated mode. Update adds deltaTime in every mode,
        /// including idle ones.
        /// </summary>
        private float modeTimer;

        private Vector3 restPosition;
        private Quaternion restRotation;
        /// <summary>
        /// Hand-over endpoints computed by ComputeHandOverPoints relative to restPosition.
        /// </summary>
        private Vector3 handPoint;
        private Vector3 hatchPoint;
        /// <summary>
        /// Makes ResolveRestPose run once. Later calls keep the first pose even after the transform
        /// has been moved by animations.
        /// </summary>
        private bool restResolved;
        /// <summary>
        /// Makes UpdateInspecting ignore close input during the first Update after opening.
        /// </summary>
        private bool openedThisFrame;
        /// <summary>
        /// Taken from the interactor in Interact. It locks movement for the inspection and unlocks
        /// it in CloseInspection; when it is absent, movement is left alone.
        /// </summary>
        private FirstPersonController cachedPlayerController;
        private readonly CameraDock cameraDock = new CameraDock();

        private const float UVStainRevealSeconds = 1.5f;
        /// <summary>
        /// Seconds of continuous qualifying UV scanning. The stain shows once this reaches
        /// UVStainRevealSeconds.
        /// </summary>
        private float uvStainExposure;
        /// <summary>
        /// Found lazily and cached by UpdateUVStain.
        /// </summary>
        private PlayerUVScanner uvScanner;

        private Collider cardCollider;
        private GameObject visualRoot;
        private Material plasticMaterial;
        private RawImage photoImage;
        private Text nameText;
        private Text idText;
        private Text deptText;
        private Text dateText;
        private Text physicalText;
        private RawImage uvStainImage;
        private Texture2D barcodeTexture;
        private Texture2D uvStainTexture;

        /// <summary>
        /// Order matters. SetupAudio must create the source and clips before anything plays, and
        /// BuildCardVisual must create visualRoot so that SetVisible(false) can hide it and disable
        /// the collider.
        /// </summary>
        private void Awake()
        {
            cardCollider = GetComponent<Collider>();
            SetupAudio();
            BuildCardVisual();
            SetVisible(false);
        }

        /// <summary>
        /// SetCardData and PresentFrom also call ResolveRestPose, so if either runs before Start,
        /// the first caller fixes the pose and this call returns early.
        /// </summary>
        private void Start()
        {
            ResolveRestPose();
        }

        // Kart bulunduğu yüzeye çok küçük bir boşlukla oturur ve kameraya dönük yatar.
        private void ResolveRestPose()
        {
            if (restResolved)
            {
                return;
            }

            restResolved = true;

            Vector3 scale = transform.lossyScale;
            // The surface height is the object's world Y minus half its world Y scale. For
            // example, an object at y 1.05 with Y scale 0.1 gives a surface at 1.0.
            float surfaceY = transform.position.y - scale.y * 0.5f;

            Camera cam = Camera.main;
            // Yaw comes from the horizontal direction from the main camera to the card. With no
            // camera, or with the camera straight above (near-zero horizontal length), it falls
            // back to the object's own forward.
            Vector3 toCamera = cam != null ? transform.position - cam.transform.position : transform.forward;
            toCamera.y = 0f;
            if (toCamera.sqrMagnitude < 0.0001f)
            {
                toCamera = transform.forward;
            }

            // Parent scale resolved in world space; we build with local identity scale.
            transform.localScale = Vector3.one;
            // The card is raised 0.0025 m above the surface: half the 0.003 m thickness (0.0015)
            // plus a 0.001 m gap, so the flat body just clears the surface.
            restPosition = new Vector3(
                transform.position.x,
                surfaceY + 0.0015f + 0.001f,
                transform.position.z);
            restRotation = Quaternion.LookRotation(toCamera.normalized, Vector3.up);
            transform.SetPositionAndRotation(restPosition, restRotation);

            // Etkileşim kutusu ince karttan geniş tutulur, kolay hedeflensin.
            if (cardCollider is BoxCollider box)
            {
                // This is the 0.086 x 0.054 m card footprint plus 0.04 m on each axis, with 0.04 m
                // of height. The unit scale set above keeps these values in metres.
                box.size = new Vector3(0.126f, 0.04f, 0.094f);
                box.center = Vector3.zero;
            }

            // Yer tutucu mesh gizlenir; kart görseli ayrıca kurulur.
            var meshRenderer = GetComponent<MeshRenderer>();
            if (meshRenderer != null)
            {
                meshRenderer.enabled = false;
            }
        }

        /// <summary>
        /// Reuses an existing AudioSource or adds one. spatialBlend 0.6 mixes 3D positioning with a
        /// 2D part, with distance range 1 to 12 m. All three clips are synthesized in code.
        /// </summary>
        private void SetupAudio()
        {
            audioSource = GetComponent<AudioSource>();
            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
            }

            audioSource.playOnAwake = false;
            audioSource.spatialBlend = 0.6f;
            audioSource.minDistance = 1f;
            audioSource.maxDistance = 12f;

            pickupClip = GenerateCardAudioClip(true);
            putdownClip = GenerateCardAudioClip(false);
            slideClip = GenerateSlideClip();
        }

        /// <summary>
        /// Every visual part is parented under visualRoot, so SetVisible shows or hides the whole
        /// card with one SetActive call. Because the cube's own collider is destroyed, only this
        /// component's collider receives interaction hits.
        /// </summary>
        private void BuildCardVisual()
        {
            visualRoot = new GameObject("Card_Visual");
            visualRoot.transform.SetParent(transform, false);

            // Plastik gövde — kendi çarpıştırıcısı kaldırılmış küp.
            GameObject body = GameObject.CreatePrimitive(PrimitiveType.Cube);
            body.name = "Card_Body";
            Destroy(body.GetComponent<Collider>());
            body.transform.SetParent(visualRoot.transform, false);
            body.transform.localScale = new Vector3(CardWidth, CardThickness, CardLength);

            Renderer bodyRenderer = body.GetComponent<Renderer>();
            bodyRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // Prefers the URP unlit shader and falls back to the built-in Unlit/Color; if neither
            // is found, the cube keeps its default material. _BaseColor and _Color are each set
            // when present because the two shaders name their colour property differently.
            Shader unlit = Shader.Find("Universal Render Pipeline/Unlit") ?? Shader.Find("Unlit/Color");
            if (unlit != null)
            {
                plasticMaterial = new Material(unlit);
                Color plastic = new Color(0.68f, 0.67f, 0.62f); // soluk plastik, ortamla uyumlu
                if (plasticMaterial.HasProperty("_BaseColor"))
                {
                    plasticMaterial.SetColor("_BaseColor", plastic);
                }

                if (plasticMaterial.HasProperty("_Color"))
                {
                    plasticMaterial.SetColor("_Color", plastic);
                }

                bodyRenderer.sharedMaterial = plasticMaterial;
            }

            // Yüz — gövdenin üstüne vurulmuş world-space Canvas.
            var faceGo = new GameObject("Card_Face", typeof(RectTransform));
            faceGo.transform.SetParent(visualRoot.transform, false);
            // The face sits 0.0004 m above the body's top (half thickness 0.0015 m), which keeps
            // the canvas from z-fighting with the cube. The 90-degree X rotation lays the canvas
            // flat, facing up.
            faceGo.transform.localPosition = new Vector3(0f, CardThickness * 0.5f + 0.0004f, 0f);
            faceGo.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            faceGo.transform.localScale = Vector3.one / CanvasUnitsPerMeter;

            var canvas = faceGo.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.WorldSpace;
            var scaler = faceGo.AddComponent<CanvasScaler>();
            scaler.dynamicPixelsPerUnit = 1f;
            // All layout below uses Place with normalized anchors, so every position is a fraction
            // of this 430 x 270 area.
            faceGo.GetComponent<RectTransform>().sizeDelta = new Vector2(430f, 270f);

            Font font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            Color accentBlue = new Color(0.08f, 0.14f, 0.28f);
            Color captionGray = new Color(0.25f, 0.25f, 0.27f);
            Color inkDark = new Color(0.02f, 0.02f, 0.03f);

            Image header = AddImage(faceGo.transform, "Header", accentBlue);
            // The top 17% of the face is a dark band, with the title text stretched across it.
            Place(header.rectTransform, 0f, 0.83f, 1f, 1f);
            Text headerText = AddText(header.transform, "HeaderText", font, 20, new Color(0.85f, 0.85f, 0.85f),
                TextAnchor.MiddleCenter, FontStyle.Bold);
            Stretch(headerText.rectTransform);
            headerText.text = "OUTPOST 44 // SECURITY ID";

            Image frame = AddImage(faceGo.transform, "PhotoFrame", new Color(0.10f, 0.10f, 0.12f));
            // The left column spans 3% to 28% of the width, leaving 0.31 onward for the text
            // fields.
            Place(frame.rectTransform, 0.03f, 0.22f, 0.28f, 0.79f);

            var photoGo = new GameObject("Photo", typeof(RectTransform));
            photoImage = photoGo.AddComponent<RawImage>();
            photoImage.transform.SetParent(frame.transform, false);
            photoImage.raycastTarget = false;
            Place(photoImage.rectTransform, 0.05f, 0.04f, 0.95f, 0.96f);

            // Each field takes the band from y to y + 0.16, value below and caption above. Rows at
            // 0.64, 0.46, 0.28 and 0.10 are 0.18 apart, leaving 0.02 gaps, and the physical line
            // fills 0 to 0.10 below the last row.
            nameText = AddField(faceGo.transform, font, "NAME", 0.64f, 24, inkDark, captionGray);
            idText = AddField(faceGo.transform, font, "ID NO", 0.46f, 24, new Color(0.02f, 0.25f, 0.08f), captionGray);
            deptText = AddField(faceGo.transform, font, "DEPARTMENT", 0.28f, 22, inkDark, captionGray);
            // 'Special Programs' gibi uzun isimler ayrıntı kolonunu taşırmasın:
            deptText.resizeTextForBestFit = true;
            deptText.resizeTextMinSize = 11;
            deptText.resizeTextMaxSize = 22;
            deptText.horizontalOverflow = HorizontalWrapMode.Wrap;
            deptText.verticalOverflow = VerticalWrapMode.Truncate;
            dateText = AddField(faceGo.transform, font, "CARD DATE", 0.10f, 22, inkDark, captionGray);

            // Fiziksel betimleme alt kenarda küçük yazıyla, kartın alt satırı gibi durur.
            physicalText = AddText(faceGo.transform, "Physical", font, 12, captionGray,
                TextAnchor.UpperLeft, FontStyle.Normal);
            physicalText.horizontalOverflow = HorizontalWrapMode.Wrap;
            Place(physicalText.rectTransform, 0.31f, 0f, 0.99f, 0.10f);

            // Kuru dekorasyon: barkod şeridi + UV mürekkep izi.
            barcodeTexture = new Texture2D(64, 4) { filterMode = FilterMode.Point };
            for (int x = 0; x < 64; x++)
            {
                bool bar = ((x * 7 + 3) % 5 == 0) || (x * 11 % 7 == 0);
                for (int y = 0; y < 4; y++)
                {
                    barcodeTexture.SetPixel(x, y, bar ? inkDark : new Color(0.68f, 0.67f, 0.62f));
                }
            }

            barcodeTexture.Apply();

            var barcodeGo = new GameObject("Barcode", typeof(RectTransform));
            var barcode = barcodeGo.AddComponent<RawImage>();
            barcode.transform.SetParent(faceGo.transform, false);
            barcode.texture = barcodeTexture;
            barcode.raycastTarget = false;
            Place(barcode.rectTransform, 0.03f, 0.04f, 0.28f, 0.17f);

            // UV sızıntı izi — başlangıçta gizli; yalnızca UV taraması koşulda açar.
            uvStainTexture = CreateUVStainTexture();
            var stainGo = new GameObject("UVStain", typeof(RectTransform));
            uvStainImage = stainGo.AddComponent<RawImage>();
            uvStainImage.transform.SetParent(faceGo.transform, false);
            uvStainImage.texture = uvStainTexture;
            uvStainImage.raycastTarget = false;
            // Covers the left half of the face over the photo and fields. Only UpdateUVStain
            // enables it.
            Place(uvStainImage.rectTransform, 0.02f, 0.10f, 0.55f, 0.85f);
            uvStainImage.enabled = false;
        }

        /// <summary>
        /// Returns only the value Text so ApplyData can fill it; captions stay fixed.
        /// </summary>
        private Text AddField(Transform parent, Font font, string caption,
            float y, int valueSize, Color valueColor, Color captionColor)
        {
            Text label = AddText(parent, caption + "_Label", font, 12, captionColor,
                TextAnchor.LowerLeft, FontStyle.Normal);
            Place(label.rectTransform, 0.31f, y + 0.10f, 0.98f, y + 0.16f);
            label.text = caption;

            Text value = AddText(parent, caption + "_Value", font, valueSize, valueColor,
                TextAnchor.UpperLeft, FontStyle.Bold);
            Place(value.rectTransform, 0.31f, y, 0.98f, y + 0.10f);
            return value;
        }

        /// <summary>
        /// Each element gets a RectTransform and raycastTarget off, so the card never intercepts UI
        /// raycasts.
        /// </summary>
        private static Image AddImage(Transform parent, string name, Color color)
        {
            var go = new GameObject(name, typeof(RectTransform));
            var image = go.AddComponent<Image>();
            image.transform.SetParent(parent, false);
            image.color = color;
            image.raycastTarget = false;
            return image;
        }

        /// <summary>
        /// Text overflows both ways by default, so long values are never cut off; deptText
        /// overrides this for wrapping and best fit.
        /// </summary>
        private static Text AddText(Transform parent, string name, Font font, int size,
            Color color, TextAnchor anchor, FontStyle style)
        {
            var go = new GameObject(name, typeof(RectTransform));
            var text = go.AddComponent<Text>();
            text.transform.SetParent(parent, false);
            text.font = font;
            text.fontSize = size;
            text.color = color;
            text.alignment = anchor;
            text.fontStyle = style;
            text.horizontalOverflow = HorizontalWrapMode.Overflow;
            text.verticalOverflow = VerticalWrapMode.Overflow;
            text.raycastTarget = false;
            return text;
        }

        /// <summary>
        /// Zero offsets make the rect match its anchors exactly. For example, (0.31, 0.64)-(0.98,
        /// 0.74) on the 430 x 270 face is about 288 x 27 units.
        /// </summary>
        private static void Place(RectTransform rt, float x0, float y0, float x1, float y1)
        {
            rt.anchorMin = new Vector2(x0, y0);
            rt.anchorMax = new Vector2(x1, y1);
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }

        private static void Stretch(RectTransform rt)
        {
            Place(rt, 0f, 0f, 1f, 1f);
        }

        // ---- Veri -------------------------------------------------------

        // Kartı doğrudan tezgahta gösterir; geçerli veri yoksa gizler.
        public void SetCardData(IDCardData newCardData)
        {
            // Invalid data goes to HideCard, which also clears cardData. Valid data skips the
            // hand-over and lands straight in Resting. An open inspection is force-closed first,
            // releasing the movement lock and ending the camera dock.
            if (newCardData == null || string.IsNullOrEmpty(newCardData.EmployeeName))
            {
                HideCard();
                return;
            }

            if (IsInspecting)
            {
                ForceCloseInspection();
            }

            ApplyData(newCardData);
            ResolveRestPose();
            transform.SetPositionAndRotation(restPosition, restRotation);
            SetVisible(true);
            mode = CardMode.Resting;
        }

        // Kart NPC'nin elinden "teslim edilir": kart elin yanında belirir,
        // deliğe kayar, burada rest-pose'a iner.
        public void PresentFrom(IDCardData newCardData, Transform holder)
        {
            // Only null is rejected here. With an empty EmployeeName the card still animates in,
            // but HasData keeps it non-interactable. ResolveRestPose runs before
            // ComputeHandOverPoints because the hand-over points are offsets from restPosition.
            if (newCardData == null)
            {
                return;
            }

            if (IsInspecting)
            {
                ForceCloseInspection();
            }

            ResolveRestPose();
            ApplyData(newCardData);
            ComputeHandOverPoints(holder);
            transform.SetPositionAndRotation(handPoint, HandRotation());
            SetVisible(true);
            mode = CardMode.Arriving;
            modeTimer = 0f;
            PlayClip(slideClip, 0.6f);
        }

        // Kart geri alınır: elden deliğe kayar, görünmez olur.
        public void ReturnTo(Transform holder)
        {
            // Does nothing when already hidden. From any other mode, Leaving replays the hand-over
            // curve backwards, so its first frame snaps the card to restPosition wherever it
            // currently is.
            if (mode == CardMode.Hidden)
            {
                return;
            }

            if (IsInspecting)
            {
                ForceCloseInspection();
            }

            ComputeHandOverPoints(holder);
            mode = CardMode.Leaving;
            modeTimer = 0f;
            PlayClip(slideClip, 0.6f);
        }

        // Kartı anında gizler.
        public void HideCard()
        {
            if (IsInspecting)
            {
                ForceCloseInspection();
            }

            mode = CardMode.Hidden;
            SetVisible(false);
            // Clearing the data keeps CanInteract false until new data is applied.
            cardData = null;
        }

        public string GetInteractionPrompt()
        {
            if (!CanInteract)
            {
                return string.Empty;
            }

            return inspectPrompt;
        }

        public void Interact(GameObject interactor)
        {
            if (!CanInteract)
            {
                return;
            }

            // A missing FirstPersonController is allowed; movement is then simply not locked.
            cachedPlayerController = interactor.GetComponent<FirstPersonController>();
            OpenInspection();
        }

        /// <summary>
        /// Public so other code can end an inspection. The dock ends over 0.28 s, matching the 0.28
        /// s Lowering animation in Update.
        /// </summary>
        public void CloseInspection()
        {
            if (!IsInspecting)
            {
                return;
            }

            mode = CardMode.Lowering;
            modeTimer = 0f;
            if (ActiveBadge == this)
            {
                ActiveBadge = null;
            }

            JustClosedThisFrame = true;
            PlayClip(putdownClip, 0.65f);
            cameraDock.End(0.28f);

            if (cachedPlayerController != null)
            {
                cachedPlayerController.IsMovementLocked = false;
            }
        }

        /// <summary>
        /// Mode, ActiveBadge, sound and movement lock are set even without a main camera; the hold
        /// pose and camera dock are only updated when one exists.
        /// </summary>
        private void OpenInspection()
        {
            mode = CardMode.Lifting;
            modeTimer = 0f;
            openedThisFrame = true;
            ActiveBadge = this;
            PlayClip(pickupClip, 0.7f);

            if (cachedPlayerController != null)
            {
                cachedPlayerController.IsMovementLocked = true;
            }

            Camera mainCam = Camera.main;
            if (mainCam == null)
            {
                return;
            }

            // Kart gözün önünde, bakış merkezinin biraz altında tutulur.
            Transform cam = mainCam.transform;
            // With the defaults, the card sits 0.11 m ahead of the eye and 0.012 m below its
            // centre.
            holdPosition = cam.position + cam.forward * holdDistance - cam.up * holdDrop;

            // Baz poz: kartın yüzü kameraya dönük, üst kenarı yukarıda.
            Quaternion basePose = Quaternion.LookRotation(cam.up, -cam.forward);
            // Üst kenar geriye devrik: önden bakılınca metin hafif perspektifli yatar.
            holdRotation = Quaternion.AngleAxis(holdTiltDegrees, cam.right) * basePose;
            // Looks from the camera to the hold point with the camera's up, giving the dock a view
            // centred on the card.
            var cardPose = Quaternion.LookRotation(holdPosition - cam.position, cam.up);
            cameraDock.Begin(cam.position, cardPose, mainCam.fieldOfView * focusFovMultiplier, 0.4f, holdNearClip);
        }

        /// <summary>
        /// Skips the Lowering animation. CloseInspection sets Lowering, then the card is snapped to
        /// rest and Resting overwrites the mode, so callers can immediately move, reload or hide
        /// the card.
        /// </summary>
        private void ForceCloseInspection()
        {
            CloseInspection();
            transform.SetPositionAndRotation(restPosition, restRotation);
            mode = CardMode.Resting;
        }

        private void Update()
        {
            // Each animated mode measures its progress from the zero set when it was entered. The
            // UV stain is updated every frame after the pose.
            modeTimer += Time.deltaTime;

            switch (mode)
            {
                case CardMode.Arriving:
                    UpdateHandOver(true);
                    break;
                case CardMode.Leaving:
                    UpdateHandOver(false);
                    break;
                case CardMode.Lifting:
                case CardMode.Inspecting:
                    UpdateInspecting();
                    break;
                case CardMode.Lowering:
                    // Lowering lasts 0.28 s. Smooth clamps its input, so the final frame lands
                    // exactly on the rest pose before the switch to Resting.
                    float t = Smooth(modeTimer / 0.28f);
                    LiftPose(out Vector3 holdPose, out Quaternion holdRot);
                    transform.SetPositionAndRotation(
                        ArcBetween(holdPose, restPosition, t),
                        Quaternion.Slerp(holdRot, restRotation, t));
                    if (t >= 1f)
                    {
                        mode = CardMode.Resting;
                    }

                    break;
            }

            UpdateUVStain();
        }

        /// <summary>
        /// The lift lasts 0.35 s; in Inspecting, t stays clamped at 1, which holds the card at the
        /// lift pose. A close during Lifting starts Lowering from the stored hold pose, not from
        /// the card's current point on the arc.
        /// </summary>
        private void UpdateInspecting()
        {
            float t = Smooth(modeTimer / 0.35f);
            LiftPose(out Vector3 holdPose, out Quaternion holdRot);
            transform.SetPositionAndRotation(
                ArcBetween(restPosition, holdPose, t),
                Quaternion.Slerp(restRotation, holdRot, t));

            if (mode == CardMode.Lifting && t >= 1f)
            {
                mode = CardMode.Inspecting;
            }

            if (openedThisFrame)
            {
                openedThisFrame = false;
                return;
            }

            if (GameInput.ClosePressed)
            {
                CloseInspection();
            }
        }

        /// <summary>
        /// Unscaled time keeps the camera blend running even when timeScale is zero. Clearing the
        /// flag here keeps it true for the rest of the Update phase of the frame in which it was
        /// set.
        /// </summary>
        private void LateUpdate()
        {
            cameraDock.Tick(Time.unscaledDeltaTime);
            if (JustClosedThisFrame)
            {
                JustClosedThisFrame = false;
            }
        }

        /// <summary>
        /// Returns the pose stored by OpenInspection; it is not recomputed from the current camera.
        /// </summary>
        private void LiftPose(out Vector3 position, out Quaternion rotation)
        {
            position = holdPosition;
            rotation = holdRotation;
        }

        // Rest ↔ tutma arası dünya eğrisi.
        private Vector3 ArcBetween(Vector3 from, Vector3 to, float t)
        {
            Vector3 apex = Vector3.Lerp(from, to, 0.5f) + Vector3.up * 0.06f;
            Vector3 a = Vector3.Lerp(from, apex, t);
            Vector3 b = Vector3.Lerp(apex, to, t);
            return Vector3.Lerp(a, b, t);
        }

        private void ComputeHandOverPoints(Transform holder)
        {
            // By default this is the rest pose's forward, which points away from the camera. A
            // holder more than 0.01 m away horizontally replaces it with the flat direction to
            // that holder.
            Vector3 towardHolder = restRotation * Vector3.forward;
            if (holder != null)
            {
                Vector3 holderOffset = holder.position - restPosition;
                holderOffset.y = 0f;
                if (holderOffset.sqrMagnitude > 0.0001f)
                {
                    towardHolder = holderOffset.normalized;
                }
            }

            // Example: a holder 1 m away horizontally puts the hatch 0.24 m from rest and the hand
            // point 0.65 m from rest, 0.08 m above it. Without a holder, the hand point lies 0.4 m
            // beyond the hatch.
            hatchPoint = restPosition + towardHolder * 0.24f + Vector3.up * 0.02f;
            handPoint = holder != null
                ? new Vector3(holder.position.x, restPosition.y + 0.08f, holder.position.z) - towardHolder * 0.35f
                : hatchPoint + towardHolder * 0.4f;
        }

        // Kart NPC elindeyken hafif dik tutulur.
        private Quaternion HandRotation()
        {
            // A -60 degree pitch about the rest pose's local X axis.
            return restRotation * Quaternion.Euler(-60f, 0f, 0f);
        }

        /// <summary>
        /// Leaving runs the same path with progress reversed, so it starts at rest and ends at the
        /// hand. Elapsed time t, not progress, decides when either direction is finished.
        /// </summary>
        private void UpdateHandOver(bool arriving)
        {
            // The 0.1 s floor prevents division by zero when handOverSeconds is zero or negative.
            float t = Mathf.Clamp01(modeTimer / Mathf.Max(0.1f, handOverSeconds));
            float progress = arriving ? t : 1f - t;

            Vector3 position;
            Quaternion rotation;
            // The first 55% of the time moves hand to hatch while flattening, and the rest slides
            // flat to the counter. With 0.9 s that is 0.495 s and 0.405 s. Both halves meet at
            // hatchPoint at progress = 0.55.
            if (progress < 0.55f)
            {
                float v = Smooth(progress / 0.55f);
                position = Vector3.Lerp(handPoint, hatchPoint, v);
                rotation = Quaternion.Slerp(HandRotation(), restRotation, v);
            }
            else
            {
                float v = Smooth((progress - 0.55f) / 0.45f);
                position = Vector3.Lerp(hatchPoint, restPosition, v);
                rotation = restRotation;
            }

            transform.SetPositionAndRotation(position, rotation);

            // Nothing else happens until the full duration has elapsed.
            if (t < 1f)
            {
                return;
            }

            if (arriving)
            {
                // The card snaps to the exact rest pose so small interpolation errors never
                // remain.
                transform.SetPositionAndRotation(restPosition, restRotation);
                mode = CardMode.Resting;
                PlayClip(putdownClip, 0.5f);
            }
            else
            {
                // Finishing a return hides the card and clears its data, so CanInteract stays
                // false until new data arrives.
                mode = CardMode.Hidden;
                SetVisible(false);
                cardData = null;
            }
        }

        // UV taraması sürdükçe ve sıradaki NPC UV izi taşıyan bir taklitçiyse mürekkep izi belirir.
        private void UpdateUVStain()
        {
            // While hidden, the stain's enabled state and the exposure are left unchanged.
            if (uvStainImage == null || mode == CardMode.Hidden)
            {
                return;
            }

            bool uvSkinWalkerExposed = false;

            if (uvScanner == null)
            {
                // Searched again each frame until a scanner exists, then cached.
                uvScanner = FindFirstObjectByType<PlayerUVScanner>();
            }

            // Exposure needs all of the following: the scanner is scanning, CheckpointManager has
            // a current NPC, and that NPC's SkinwalkerComponent reports both IsSkinwalker and
            // HasUVTrace.
            if (uvScanner != null && uvScanner.IsScanning)
            {
                var npc = Project.Checkpoint.CheckpointManager.Instance != null ? Project.Checkpoint.CheckpointManager.Instance.CurrentNPC : null;
                if (npc != null)
                {
                    var skinwalker = npc.GetComponent<Project.Skinwalker.SkinwalkerComponent>();
                    uvSkinWalkerExposed = skinwalker != null && skinwalker.IsSkinwalker && skinwalker.HasUVTrace;
                }
            }

            // Exposure must be continuous because any failing frame resets it to zero. For
            // example, 1.2 s of scanning followed by a one-frame gap starts the count over.
            uvStainExposure = uvSkinWalkerExposed ? uvStainExposure + Time.deltaTime : 0f;
            bool show = uvStainExposure >= UVStainRevealSeconds;

            if (uvStainImage.enabled != show)
            {
                uvStainImage.enabled = show;
            }
        }

        /// <summary>
        /// Built lazily inside OnGUI because GUI.skin can only be read during GUI calls.
        /// </summary>
        private GUIStyle hintStyle;

        /// <summary>
        /// The hint shows only in Inspecting, not while lifting. It is a full-width, 24 px high
        /// strip 46 px above the screen bottom, with the text switched between gamepad and keyboard
        /// labels.
        /// </summary>
        private void OnGUI()
        {
            if (mode != CardMode.Inspecting)
            {
                return;
            }

            if (hintStyle == null)
            {
                hintStyle = new GUIStyle(GUI.skin.label)
                {
                    alignment = TextAnchor.MiddleCenter,
                    fontSize = 15,
                    fontStyle = FontStyle.Bold
                };
                hintStyle.normal.textColor = new Color(0.85f, 0.85f, 0.80f, 0.85f);
            }

            GUI.Label(
                new Rect(0f, Screen.height - 46f, Screen.width, 24f),
                GameInput.UsingGamepad
                    ? "[" + GameInput.Label(GameInput.PadButton.East) + "] Put card down     [" + GameInput.Label(GameInput.PadButton.LeftTrigger) + "] UV scan (with UV flashlight)"
                    : "[ESC] Put card down     [RMB] UV scan (with UV flashlight)",
                hintStyle);
        }

        // ---- Helpers ----------------------------------------------------

        private void ApplyData(IDCardData data)
        {
            // Each UI reference is null-checked, so this works even if part of the visual was not
            // built. The photo texture comes from IDPhotoGenerator.Get for this data.
            cardData = data;
            if (photoImage != null)
            {
                photoImage.texture = IDPhotoGenerator.Get(data);
            }

            if (nameText != null)
            {
                nameText.text = data.EmployeeName;
            }

            if (idText != null)
            {
                idText.text = data.EmployeeId;
            }

            if (deptText != null)
            {
                deptText.text = data.Department;
            }

            if (dateText != null)
            {
                dateText.text = data.ShiftDate;
            }

            if (physicalText != null)
            {
                // With physical details the text is two lines, gender, age, birth year, height and
                // skin tone, then eye and hair colour. Without them the line is left empty.
                physicalText.text = data.HasPhysicalDetails
                    ? data.Gender + ", " + data.Age + " (b." + data.BirthYear + "), "
                      + data.Height + ", " + data.SkinTone
                      + "\nEyes: " + data.EyeColor + ". Hair: " + data.HairColor
                    : string.Empty;
            }
        }

        /// <summary>
        /// The collider follows visibility, so a hidden card can neither be targeted nor show a
        /// prompt.
        /// </summary>
        private void SetVisible(bool visible)
        {
            if (visualRoot != null)
            {
                visualRoot.SetActive(visible);
            }

            if (cardCollider != null)
            {
                cardCollider.enabled = visible;
            }
        }

        /// <summary>
        /// Smoothstep on a clamped input, with slow start and end. For example, 0.25 gives 0.15625,
        /// 0.5 gives 0.5 and anything at or past 1 gives 1.
        /// </summary>
        private static float Smooth(float x)
        {
            x = Mathf.Clamp01(x);
            return x * x * (3f - 2f * x);
        }

        // ---- Sound ------------------------------------------------------

        private AudioSource audioSource;
        private AudioClip pickupClip;
        private AudioClip putdownClip;
        private AudioClip slideClip;

        /// <summary>
        /// PlayOneShot lets clips overlap on the one source instead of cutting each other off.
        /// </summary>
        private void PlayClip(AudioClip clip, float volume)
        {
            if (audioSource != null && clip != null)
            {
                audioSource.PlayOneShot(clip, volume);
            }
        }

        /// <summary>
        /// Alpha is non-zero only within 30 px of (32, 32) and where the noise exceeds 0.35. For
        /// example, the centre pixel with noise 0.6 gives (1 - 0) * 0.4 * 2.5 = 1.0. Fixed noise
        /// coordinates make the pattern the same on every build.
        /// </summary>
        private static Texture2D CreateUVStainTexture()
        {
            var tex = new Texture2D(64, 64);
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    // Merkezden uzaklaşan lekeli fosfor sızıntısı desen
                    float dist = Vector2.Distance(new Vector2(x, y), new Vector2(32, 32)) / 30f;
                    
                    // Perlin gürültüsüyle düzensiz bir yayılım
                    float noise = Mathf.PerlinNoise(x * 0.15f, y * 0.15f);
                    float alpha = dist < 1f && noise > 0.35f ? Mathf.Clamp01((1f - dist) * (noise - 0.2f) * 2.5f) : 0f;
                    
                    // Neon yeşil / yosun rengi
                    tex.SetPixel(x, y, new Color(0.2f, 1f, 0.45f, alpha));
                }
            }
            tex.Apply();
            return tex;
        }

        // Kısa kart sesi: kaldırılırken frekans yükselir, bırakılırken düşer.
        private AudioClip GenerateCardAudioClip(bool pickup)
        {
            int sampleRate = 44100;
            int length = Mathf.FloorToInt(0.25f * sampleRate);
            float[] samples = new float[length];
            for (int i = 0; i < length; i++)
            {
                float t = i / (float)sampleRate;
                float freq = pickup ? 240f + t * 300f : 400f - t * 250f;
                float noise = (UnityEngine.Random.value * 2f - 1f) * 0.3f;
                float tone = Mathf.Sin(Mathf.PI * 2f * freq * t) * 0.4f;
                samples[i] = (noise + tone) * Mathf.Exp(-t * 16f) * 0.45f;
            }

            var clip = AudioClip.Create(pickup ? "CardPickup" : "CardPutdown", length, 1, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }

        // Elden deliğe kayma sesi: kısa, filtrelenmiş bir sıyırıntı.
        private static AudioClip GenerateSlideClip()
        {
            int sampleRate = 44100;
            int length = Mathf.FloorToInt(0.5f * sampleRate);
            float[] samples = new float[length];
            float smooth = 0f;
            for (int i = 0; i < length; i++)
            {
                float t = i / (float)sampleRate;
                smooth = Mathf.Lerp(smooth, UnityEngine.Random.value * 2f - 1f, 0.35f);
                float envelope = Mathf.Sin(Mathf.PI * Mathf.Clamp01(t / 0.5f));
                samples[i] = smooth * envelope * 0.25f;
            }

            var clip = AudioClip.Create("CardSlide", length, 1, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }

        /// <summary>
        /// The material and textures were created at runtime and are not freed with the GameObject,
        /// so they are destroyed explicitly. ActiveBadge is cleared only if it still points to this
        /// card.
        /// </summary>
        private void OnDestroy()
        {
            if (ActiveBadge == this)
            {
                ActiveBadge = null;
            }

            if (plasticMaterial != null)
            {
                Destroy(plasticMaterial);
            }

            if (barcodeTexture != null)
            {
                Destroy(barcodeTexture);
            }

            if (uvStainTexture != null)
            {
                Destroy(uvStainTexture);
            }
        }
    }
}
