/*
 * Draws an interactive security terminal onto a monitor as one world-space canvas and drives it
 * from the SecurityTerminal's access events. Start works out where the screen sits, builds every
 * panel once, then subscribes to OnAccessStateChanged. That handler swaps the idle and logged-in
 * roots, starts a short boot fade and eases the main camera in or out. While logged in, Update
 * moves a virtual cursor or a gamepad focus over a hand-kept list of buttons that are hit-tested
 * in code rather than through UI raycasts. Every half second it re-reads the game managers to
 * rewrite the header and the visible tab. LateUpdate then applies the camera ease after
 * default-order scripts have run.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Text;
using Project.Data;
using Project.Core;
using Project.Tasks;
using Project.Campaign;
using Project.Interaction;
using Project.Player;
using Project.Inventory;
using Project.Checkpoint;

namespace Project.UI
{
    /// <summary>
    /// Budget CRT security terminal.
    ///
    /// The whole screen is ONE world-space Canvas placed on the monitor's face,
    /// 480x359 canvas units, uniformly scaled by screenWorldHeight / 359 so its
    /// height matches the screen's world height.
    ///
    /// Idle screen: logo, clock, alert lines and the [E] LOG IN prompt.
    ///
    /// Logged in:
    ///   header strip: title, day + clock
    ///   tab bar:      6 tabs
    ///   content area: one panel per tab, swapped on press
    ///   footer strip: control hints and [LOG OUT]
    ///
    /// While logged in the main camera is eased from its own pose to a fixed
    /// pose in front of the screen (with camera shake suspended), and eased
    /// back on log out.
    /// </summary>
    [DefaultExecutionOrder(500)]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(SecurityTerminal))]
    public class CRTTerminalDisplay : MonoBehaviour
    {
        /// <summary>
        /// Declaration order matters: each value's int is its slot in tabContentPanels and
        /// tabButtons, the position of its label in BuildActiveScreen's tabLabels array, and the
        /// order LB/RB cycle through. Adding a value means changing TabCount, the label array and
        /// the tab-bar spacing together.
        /// </summary>
        public enum TerminalTab
        {
            Personnel,
            ScheduleTasks,
            Emails,
            Upgrades,
            Orders,
            SystemStatus
        }

        /// <summary>
        /// Lightweight button record kept in the buttons list. There is no Selectable or raycast
        /// behind it. UpdateVirtualCursor and UpdatePadFocus test hits and focus against Rect
        /// themselves and then invoke OnClick. ApplyButtonVisual recolours Background and Label
        /// from Selected, Transparent, Enabled and the current hover.
        /// </summary>
        private class TermButton
        {
            public RectTransform Rect;
            public Image Background;
            public Text Label;
            public Action OnClick;
            /// <summary>
            /// Marks the active tab or the chosen roster or e-mail row; it overrides hover in
            /// ApplyButtonVisual and keeps the button out of DefaultFocus.
            /// </summary>
            public bool Selected;
            /// <summary>
            /// Transparent rows show no background until hovered or selected, so list rows read as
            /// plain text.
            /// </summary>
            public bool Transparent;
            /// <summary>
            /// Resting label colour, used only when the button is enabled, not selected and not
            /// hovered.
            /// </summary>
            public Color LabelColor;
            /// <summary>Disabled buttons ignore hover and clicks (orders with no wear to reset yet).</summary>
            public bool Enabled = true;
        }

        /// <summary>
        /// Canvas size in canvas units; cursor clamping, scanline tiling and the world scale all
        /// derive from these two. The 480:359 ratio converts between world width and height, so a
        /// 0.48 m wide screen is 0.359 m high.
        /// </summary>
        private const float CanvasWidth = 480f;
        private const float CanvasHeight = 359f;
        /// <summary>
        /// Row counts are fixed at build time: at most 8 roster records and 6 e-mails get rows, and
        /// later entries are not listed.
        /// </summary>
        private const int MaxRosterRows = 8;
        private const int MaxEmailRows = 6;
        private const int TabCount = 6;
        /// <summary>
        /// Upgrades are paged four at a time; ChangeUpgradePage, RefreshUpgradesTab and
        /// ExecutePurchaseUpgrade all map row i on page p to upgrade index p × 4 + i.
        /// </summary>
        private const int UpgradesPerPage = 4;

        /// <summary>
        /// Rich-text colour tags for text built at runtime. The first three spell the same values
        /// as the defaults of phosphorGreen, dimGreen and amberWarning. They are constants, so
        /// retinting those inspector colours does not change text coloured through these tags.
        /// </summary>
        private const string HexGreen = "#73ff99";
        private const string HexDim = "#45c766";
        private const string HexAmber = "#ffd14d";
        private const string HexRed = "#ff5544";

        [Header("Terminal & Database Reference")]
        [SerializeField] private SecurityTerminal terminal;

        /// <summary>
        /// Placement priority in ResolveScreenPlacement: a screenAnchor wins, then the fixed pose
        /// if it is enabled with a positive height, then an estimate from the monitor's collider
        /// bounds.
        /// </summary>
        [Header("Screen Placement")]
        [Tooltip("İsteğe bağlı: ekran yüzeyi. Forward monitörün içine bakar, localScale.x ekran genişliğidir (m). Boşsa otomatik bulunur.")]
        [SerializeField] private Transform screenAnchor;
        /// <summary>
        /// Auto placement only: caps the screen width at this fraction of the monitor face width;
        /// it is also capped by 70% of the face height.
        /// </summary>
        [Tooltip("Otomatik yerleşimde ekranın monitör ön yüzünün genişliğine oranı.")]
        [SerializeField, Range(0.4f, 1f)] private float autoScreenWidthRatio = 0.72f;
        /// <summary>
        /// Auto placement only: raises the screen centre by this fraction of the monitor height,
        /// e.g. 0.06 × 0.36 m ≈ 0.022 m.
        /// </summary>
        [Tooltip("Otomatik yerleşimde ekran merkezinin monitör merkezine göre yukarı kayması (yüksekliğin oranı).")]
        [SerializeField, Range(-0.3f, 0.3f)] private float autoScreenVerticalOffset = 0.06f;

        /// <summary>
        /// Used only when screenAnchor is empty. The rotation is stored in fixedRotation so
        /// BuildScreen uses it as is, and the face normal is taken as the rotation's back
        /// direction.
        /// </summary>
        [Header("Fixed Screen Pose (TestScene monitörü)")]
        [Tooltip("Açıksa ekran aşağıdaki dünya konumu/açısıyla kurulur (Screen Anchor boşken). Kapalıysa otomatik yerleşim.")]
        [SerializeField] private bool useFixedScreenPose = true;
        [SerializeField] private Vector3 fixedScreenPosition = new Vector3(-5.514f, 1.1066f, 1.8264f);
        [SerializeField] private Vector3 fixedScreenEuler = new Vector3(0f, -90f, 0f);
        /// <summary>
        /// Canvas world height; the canvas scale is this divided by 359. The default 0.2724 m gives
        /// about 0.000759 m per canvas unit and a screen width of about 0.364 m.
        /// </summary>
        [Tooltip("Ekranın dünyadaki yüksekliği (m). Genişlik canvas oranından gelir.")]
        [SerializeField] private float fixedScreenWorldHeight = 0.2724f;

        /// <summary>
        /// dockDistance and dockScreenFill together set the docked camera's field of view in
        /// UpdateCameraDock. dockDuration is the ease-in time in seconds, and the return takes
        /// three quarters of it.
        /// </summary>
        [Header("Camera Dock")]
        [Tooltip("Erişimde kameranın ekrana uzaklığı (m).")]
        [SerializeField] private float dockDistance = 0.55f;
        [Tooltip("Ekran yüksekliğinin görüşü doldurma oranı (1 = tam).")]
        [SerializeField, Range(0.5f, 1f)] private float dockScreenFill = 0.86f;
        [SerializeField] private float dockDuration = 0.35f;

        /// <summary>
        /// Cursor motion per frame is the raw mouse axis × this × GameSettings.MouseSensitivity ×
        /// GameSettings.TerminalCursor. With both settings at 1, a raw axis reading of 2 moves the
        /// cursor 7 canvas units.
        /// </summary>
        [Header("Virtual Cursor")]
        [Tooltip("Fare hassasiyetinin her birimi için imleç hızı (fare ekseni başına canvas birimi). Bakışla aynı açısal hız küçük düğmelerde fazla hızlı geliyordu; yarısına indirildi.")]
        [SerializeField] private float cursorSpeedPerSensitivity = 3.5f;

        /// <summary>
        /// Background and text tints are applied once at build time. tabActiveColor,
        /// tabInactiveColor and hoverColor are read again by ApplyButtonVisual on every recolour.
        /// </summary>
        [Header("Retro CRT Palette")]
        [SerializeField] private Color crtScreenBgColor = new Color(0.015f, 0.045f, 0.02f, 1f);
        [SerializeField] private Color phosphorGreen = new Color(0.45f, 1f, 0.6f, 1f);
        [SerializeField] private Color dimGreen = new Color(0.27f, 0.78f, 0.4f, 1f);
        [SerializeField] private Color amberWarning = new Color(1f, 0.82f, 0.3f, 1f);
        [SerializeField] private Color tabActiveColor = new Color(0.40f, 0.95f, 0.55f, 1f);
        [SerializeField] private Color tabInactiveColor = new Color(0.04f, 0.16f, 0.07f, 1f);
        [SerializeField] private Color hoverColor = new Color(0.12f, 0.42f, 0.2f, 1f);

        /// <summary>
        /// Key blips use a clip generated in EnsureAudioSource; keyClickVolume is passed to
        /// PlayOneShot as its volume scale.
        /// </summary>
        [Header("Audio Feedback")]
        [SerializeField] private bool playKeyClickAudio = true;
        [SerializeField] private float keyClickVolume = 0.35f;

        // ------------------------------------------------------------------
        // Runtime state
        // ------------------------------------------------------------------
        private Transform screenRoot;
        /// <summary>
        /// cursorPosition and button centres are measured in this rect's local space; it is also
        /// the layout root every panel hangs from.
        /// </summary>
        private RectTransform canvasRect;
        private Canvas screenCanvas;
        /// <summary>
        /// Filled by ResolveScreenPlacement and reused by the dock, which parks the camera at
        /// screenCenter + screenNormal × dockDistance. screenNormal points out of the face toward
        /// the viewer.
        /// </summary>
        private Vector3 screenCenter;
        private Vector3 screenNormal;
        private float screenWorldHeight;
        /// <summary>
        /// Stays null in auto placement, where BuildScreen derives the rotation from screenNormal
        /// instead.
        /// </summary>
        private Quaternion? fixedRotation;

        /// <summary>
        /// Every button ever created, in creation order. The cursor hit test takes the first match
        /// in this order, and pad navigation scans it for neighbours. Inactive or disabled entries
        /// are skipped rather than removed.
        /// </summary>
        private readonly List<TermButton> buttons = new List<TermButton>();
        /// <summary>
        /// Indexed by (int)TerminalTab. CreatePanel fills tabContentPanels and the tab-bar loop
        /// fills tabButtons.
        /// </summary>
        private readonly GameObject[] tabContentPanels = new GameObject[TabCount];
        private readonly TermButton[] tabButtons = new TermButton[TabCount];

        private GameObject idleRoot;
        private GameObject activeRoot;
        private Text idleClockText;
        private Text idleAlertText;
        private Text idlePromptText;
        private Text headerClockText;

        private CanvasGroup bootOverlay;
        private Text bootText;
        private RawImage scanlines;
        private Texture2D scanlineTexture;
        private Texture2D vignetteTexture;
        private Texture2D cursorTexture;
        private RectTransform cursorRect;
        /// <summary>
        /// Cursor tip in canvas units relative to the canvas centre, clamped to about ±240 ×
        /// ±179.5; it is reset to the centre on each log in.
        /// </summary>
        private Vector2 cursorPosition;
        /// <summary>
        /// Button drawn with hover colours, set each frame from either the cursor hit test or
        /// padFocus.
        /// </summary>
        private TermButton hoveredButton;

        private TerminalTab currentTab = TerminalTab.Personnel;
        /// <summary>
        /// Index into the database's AuthorizedPersonnel list, not into rosterRows, so it may point
        /// past the eight visible rows.
        /// </summary>
        private int currentRecordIndex;

        // Personnel panel
        private readonly TermButton[] rosterRows = new TermButton[MaxRosterRows];
        private RawImage badgePhotoImage;
        private Text recordDetailText;
        private Text recordPhysicalText;
        private Text boothStatusText;

        // Schedule panel
        private Text activeTasksText;
        private Text eventLogText;

        // Email panel
        private readonly TermButton[] emailRows = new TermButton[MaxEmailRows];
        /// <summary>
        /// The selection and the scroll offset survive tab switches; RefreshEmailsTab clamps the
        /// index and resets the scroll.
        /// </summary>
        private int selectedEmailIndex;
        private Text emailSubjectText;
        private Text emailBodyText;
        private RectTransform emailBodyViewport;
        private float emailScroll;

        // Upgrades panel
        private Text tokenBalanceText;
        private Text upgradeFeedbackText;
        private readonly List<Text> upgradeRowLabels = new List<Text>();
        private readonly List<TermButton> upgradeRowButtons = new List<TermButton>();
        private TermButton upgradePrevButton;
        private TermButton upgradeNextButton;
        private Text upgradePageText;
        /// <summary>
        /// Zero-based page, wrapped by ChangeUpgradePage and clamped on refresh in case the upgrade
        /// list has shrunk.
        /// </summary>
        private int upgradePage;

        // Orders panel
        private Text orderBalanceText;
        private Text orderFeedbackText;
        private Text orderDeliveryText;
        private readonly List<Text> orderRowLabels = new List<Text>();
        private readonly List<TermButton> orderRowButtons = new List<TermButton>();

        // System status panel
        private Text statusReportText;

        // Camera dock
        private Transform dockedCamera;
        private Camera dockedCameraComponent;
        private CameraShake dockedShake;
        /// <summary>
        /// The camera's local pose and FOV when it was first docked. The return ease aims at these,
        /// and its final frame restores them exactly.
        /// </summary>
        private Vector3 savedCameraLocalPos;
        private Quaternion savedCameraLocalRot;
        private float savedFov;
        /// <summary>
        /// World pose and FOV at the start of the current ease. Each BeginDock or EndDock restarts
        /// from wherever the camera is, so an interrupted ease does not jump.
        /// </summary>
        private Vector3 dockFromPos;
        private Quaternion dockFromRot;
        private float dockFromFov;
        /// <summary>
        /// Starts at 1 so UpdateCameraDock does nothing until BeginDock resets it to 0.
        /// </summary>
        private float dockProgress = 1f;
        /// <summary>
        /// True while easing in or holding at the screen, false while returning.
        /// </summary>
        private bool isDocking;

        // Audio & timing
        private AudioSource terminalAudioSource;
        private AudioClip proceduralKeyClickClip;
        private Font terminalFont;
        /// <summary>
        /// Counts down in unscaled time and gates the text refreshes: every 0.5 s while logged in
        /// and every 1 s on the idle screen.
        /// </summary>
        private float refreshTimer;
        /// <summary>
        /// Remaining boot-overlay time. StartBoot sets it to 0.55 s, and the overlay fades over the
        /// last 0.15 s.
        /// </summary>
        private float bootTimer;
        /// <summary>
        /// Gamepad focus target. It is cleared whenever the mouse is used or the tab changes, and
        /// DefaultFocus picks a new one when it becomes unfocusable.
        /// </summary>
        private TermButton padFocus;

        /// <summary>
        /// True from BeginDock until the return ease finishes and UpdateCameraDock clears
        /// dockedCamera, so it still reads true while the camera is easing back.
        /// </summary>
        public bool IsCameraDocked => dockedCamera != null;

        /// <summary>
        /// Runs before Start, which matters because CreateText gives every Text built in Start the
        /// terminalFont loaded here. The required SecurityTerminal is fetched only when the
        /// inspector reference is empty.
        /// </summary>
        private void Awake()
        {
            if (terminal == null)
            {
                terminal = GetComponent<SecurityTerminal>();
            }

            terminalFont = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            EnsureAudioSource();
        }

        /// <summary>
        /// Order matters: ResolveScreenPlacement must fill screenCenter, screenNormal and
        /// screenWorldHeight before BuildScreen reads them. The access event is subscribed only
        /// after all panels exist, so the handler never finds UI unbuilt. If the terminal is
        /// already being accessed here, only the visuals switch; no boot fade or camera dock
        /// starts.
        /// </summary>
        private void Start()
        {
            ResolveScreenPlacement();
            BuildScreen();

            if (terminal != null)
            {
                terminal.OnAccessStateChanged += HandleTerminalAccessStateChanged;
            }

            SetAccessVisuals(terminal != null && terminal.IsAccessing);
            RefreshIdleScreen();
        }

        /// <summary>
        /// Unsubscribes and frees what this component created at runtime: the generated clip, the
        /// three textures and the screen object. The screen was created at the scene root, not
        /// under this GameObject, so it would otherwise outlive it.
        /// </summary>
        private void OnDestroy()
        {
            if (terminal != null)
            {
                terminal.OnAccessStateChanged -= HandleTerminalAccessStateChanged;
            }

            if (proceduralKeyClickClip != null)
            {
                Destroy(proceduralKeyClickClip);
            }

            if (scanlineTexture != null)
            {
                Destroy(scanlineTexture);
            }

            if (vignetteTexture != null)
            {
                Destroy(vignetteTexture);
            }

            if (cursorTexture != null)
            {
                Destroy(cursorTexture);
            }

            if (screenRoot != null)
            {
                Destroy(screenRoot.gameObject);
            }
        }

        private void Update()
        {
            // Does nothing until BuildScreen has made the canvas. All timing below uses unscaled
            // time, so the terminal keeps animating and refreshing when timeScale is zero.
            if (terminal == null || screenCanvas == null)
            {
                return;
            }

            refreshTimer -= Time.unscaledDeltaTime;
            bool isAccessing = terminal.IsAccessing;

            if (isAccessing)
            {
                // Cursor and scroll run every frame while logged in. The data-driven text
                // refreshes only on the half-second tick and passes force = false, so the e-mail
                // tab is not rebuilt and its scroll position is not reset.
                UpdateVirtualCursor();
                UpdateEmailScroll();

                if (refreshTimer <= 0f)
                {
                    refreshTimer = 0.5f;
                    RefreshHeader();
                    RefreshCurrentTab(false);
                }
            }
            else if (refreshTimer <= 0f)
            {
                // The idle screen refreshes once a second. The timer is shared with the logged-in
                // tick, so the first refresh after a login or logout comes when the previous
                // countdown ends.
                refreshTimer = 1f;
                RefreshIdleScreen();
            }

            // Idle prompt blink (cheap — no string rebuild).
            if (!isAccessing && idlePromptText != null)
            {
                // The prompt is visible for 0.8 s and hidden for 0.4 s of each 1.2 s cycle.
                idlePromptText.enabled = Mathf.Repeat(Time.unscaledTime, 1.2f) < 0.8f;
            }

            // The overlay fade and the scanline flicker run on both the idle and the logged-in
            // screen.
            UpdateBootOverlay();
            UpdateScanlineFlicker();
        }

        /// <summary>
        /// Camera easing runs here so its pose write follows Update-driven camera movement. With
        /// execution order 500 it also follows the LateUpdate of default-order scripts.
        /// </summary>
        private void LateUpdate()
        {
            UpdateCameraDock();
        }

        // ------------------------------------------------------------------
        // Screen placement & construction
        // ------------------------------------------------------------------

        private void ResolveScreenPlacement()
        {
            // Anchor case: the anchor's lossy X scale is read as the screen width in metres (at
            // least 0.05), and the height follows the canvas ratio, e.g. 0.48 → 0.48 × 359/480 =
            // 0.359 m.
            if (screenAnchor != null)
            {
                // The anchor's forward looks into the monitor, so the monitor's face is -forward.
                screenNormal = -screenAnchor.forward;
                screenCenter = screenAnchor.position;
                fixedRotation = screenAnchor.rotation;
                float widthScale = Mathf.Max(0.05f, screenAnchor.lossyScale.x);
                screenWorldHeight = widthScale * (CanvasHeight / CanvasWidth);
                return;
            }

            // Fixed pose case; a height of zero or less falls through to auto placement. The
            // normal is the rotation's back direction because the canvas's forward faces into the
            // monitor.
            if (useFixedScreenPose && fixedScreenWorldHeight > 0f)
            {
                fixedRotation = Quaternion.Euler(fixedScreenEuler);
                screenNormal = -(fixedRotation.Value * Vector3.forward);
                screenCenter = fixedScreenPosition;
                screenWorldHeight = fixedScreenWorldHeight;
                return;
            }

            // Auto case: uses the monitor collider's bounds, or a 0.3 × 0.4 × 0.45 m box centred
            // on this transform when there is no collider.
            Collider monitorCollider = GetComponent<Collider>();
            Bounds monitorBounds = monitorCollider != null
                ? monitorCollider.bounds
                : new Bounds(transform.position, new Vector3(0.3f, 0.4f, 0.45f));

            // The face is placed on whichever horizontal world axis points most toward the main
            // camera at start, or +X with no main camera. The normal is always snapped to ±X or
            // ±Z.
            Camera cam = Camera.main;
            Vector3 facing = cam != null
                ? cam.transform.position - monitorBounds.center
                : Vector3.right;
            facing.y = 0f;

            // Ties between |x| and |z| go to the X axis.
            bool facingX = Mathf.Abs(facing.x) >= Mathf.Abs(facing.z);
            screenNormal = facingX
                ? new Vector3(Mathf.Sign(facing.x), 0f, 0f)
                : new Vector3(0f, 0f, Mathf.Sign(facing.z));

            // Depth along the facing direction (for standoff) and width across it (for sizing).
            float depth = facingX ? monitorBounds.extents.x : monitorBounds.extents.z;
            // Worked with the fallback box seen along X: depth is 0.15, width 0.45 − 0.04 = 0.41
            // and height 0.4 − 0.04 = 0.36.
            float width = (facingX ? monitorBounds.size.z : monitorBounds.size.x) - 0.04f;
            float height = monitorBounds.size.y - 0.04f;

            // Width is limited by both sides: 0.41 × 0.72 = 0.295 against 0.36 × 0.7 × 480/359 ≈
            // 0.337. So 0.295 m wins, and the height becomes about 0.221 m.
            float targetWidth = width * autoScreenWidthRatio;
            float targetHeight = height * 0.7f;
            float screenWidth = Mathf.Min(targetWidth, targetHeight * (CanvasWidth / CanvasHeight));
            screenWorldHeight = screenWidth * (CanvasHeight / CanvasWidth);

            // The centre is pushed out to the bounds' face along the normal (depth − 0.02 + 0.006,
            // or 0.136 m in the example) and raised by the vertical offset.
            screenCenter = monitorBounds.center
                           + screenNormal * (depth - 0.02f + 0.006f)
                           + Vector3.up * (height * autoScreenVerticalOffset);
        }

        private void BuildScreen()
        {
            // The screen has no parent, so it does not follow the monitor and must be destroyed
            // separately. In auto placement, LookRotation(-screenNormal) points the canvas's
            // forward into the monitor so its readable side faces out.
            GameObject screenObj = new GameObject("Terminal_Screen");
            screenObj.transform.SetPositionAndRotation(
                screenCenter,
                fixedRotation ?? Quaternion.LookRotation(-screenNormal));
            screenRoot = screenObj.transform;

            // World-space canvas sitting on the monitor's face.
            screenCanvas = screenObj.AddComponent<Canvas>();
            screenCanvas.renderMode = RenderMode.WorldSpace;
            screenCanvas.worldCamera = Camera.main;

            CanvasScaler scaler = screenObj.AddComponent<CanvasScaler>();
            // Sets the resolution at which the canvas rasterises its dynamic text.
            scaler.dynamicPixelsPerUnit = 1f;

            canvasRect = screenObj.GetComponent<RectTransform>();
            canvasRect.sizeDelta = new Vector2(CanvasWidth, CanvasHeight);

            // A uniform scale that maps 359 canvas units to screenWorldHeight; the 480 units of
            // width follow at the same scale.
            float worldScale = screenWorldHeight / CanvasHeight;
            screenObj.transform.localScale = new Vector3(worldScale, worldScale, worldScale);

            // Background fills whole screen.
            GameObject background = CreateUIObject("Background", screenObj.transform);
            Image bgImage = background.AddComponent<Image>();
            Stretch(bgImage.rectTransform);
            bgImage.color = crtScreenBgColor;
            // raycastTarget is off here and on every graphic created below, because input is never
            // routed through UI raycasts.
            bgImage.raycastTarget = false;

            // Sibling order is draw order: idle and logged-in content first, then the boot
            // overlay, scanlines and vignette on top, and the cursor last so nothing covers it.
            BuildIdleScreen(screenObj.transform);
            BuildActiveScreen(screenObj.transform);
            BuildCrtOverlay(screenObj.transform);
            BuildCursor(screenObj.transform);
        }

        // ---------------- Idle (standby) screen ----------------

        private void BuildIdleScreen(Transform parent)
        {
            // Static idle layout. Later, RefreshIdleScreen rewrites only the clock and alert
            // texts, and Update's blink toggles the prompt.
            idleRoot = CreateUIObject("Idle", parent);
            Stretch(idleRoot.GetComponent<RectTransform>());

            Text logoText = CreateText("Logo", idleRoot.transform, 34, phosphorGreen, TextAnchor.MiddleCenter);
            Place(logoText.rectTransform, 0f, 0.62f, 1f, 0.90f);
            logoText.text = "<b>OUTPOST 44</b>\n<size=15>SECURITY TERMINAL // SEC-OS 3.2</size>";

            idleClockText = CreateText("Clock", idleRoot.transform, 24, phosphorGreen, TextAnchor.MiddleCenter);
            Place(idleClockText.rectTransform, 0f, 0.48f, 1f, 0.60f);

            idleAlertText = CreateText("Alerts", idleRoot.transform, 16, amberWarning, TextAnchor.UpperCenter);
            Place(idleAlertText.rectTransform, 0.05f, 0.17f, 0.95f, 0.46f);

            idlePromptText = CreateText("Prompt", idleRoot.transform, 18, phosphorGreen, TextAnchor.MiddleCenter);
            Place(idlePromptText.rectTransform, 0f, 0.04f, 1f, 0.15f);
            idlePromptText.text = "[ E ] LOG IN";
        }

        // ---------------- Logged-in screen ----------------

        private void BuildActiveScreen(Transform parent)
        {
            // Everything under activeRoot is shown or hidden together by SetAccessVisuals.
            activeRoot = CreateUIObject("Active", parent);
            Stretch(activeRoot.GetComponent<RectTransform>());

            Text headerTitle = CreateText("Title", activeRoot.transform, 13, dimGreen, TextAnchor.MiddleLeft);
            Place(headerTitle.rectTransform, 0.02f, 0.93f, 0.6f, 0.99f);
            headerTitle.text = "OUTPOST 44 // SEC-OS 3.2";

            headerClockText = CreateText("Clock", activeRoot.transform, 13, phosphorGreen, TextAnchor.MiddleRight);
            Place(headerClockText.rectTransform, 0.5f, 0.93f, 0.98f, 0.99f);

            // Tab bar.
            string[] tabLabels = { "PERSONNEL", "SHIFT", "E-MAIL", "UPGRADES", "ORDERS", "STATUS" };
            // Tabs sit at 0.02 + i × 0.16 with width 0.155, so the sixth spans 0.82 to 0.975 of
            // the width. The index is copied on each iteration so each lambda switches to its own
            // tab.
            for (int i = 0; i < TabCount; i++)
            {
                int index = i;
                float x = 0.02f + i * 0.16f;
                tabButtons[i] = CreateButton(
                    $"Tab_{i}",
                    activeRoot.transform,
                    tabLabels[i],
                    12,
                    new Vector2(x, 0.85f),
                    new Vector2(x + 0.155f, 0.925f),
                    () => SwitchTab((TerminalTab)index));
            }

            // Content area.
            GameObject content = CreateUIObject("Content", activeRoot.transform);
            // Panels share this area between the tab bar (bottom at 0.85) and the footer (top at
            // 0.08); SwitchTab keeps only one active.
            Place(content.GetComponent<RectTransform>(), 0.02f, 0.09f, 0.98f, 0.83f);

            // Each constructor registers its panel under its enum index through CreatePanel.
            ConstructPersonnelPanel(content.transform);
            ConstructScheduleTasksPanel(content.transform);
            ConstructEmailsPanel(content.transform);
            ConstructUpgradesPanel(content.transform);
            ConstructOrdersPanel(content.transform);
            ConstructSystemStatusPanel(content.transform);

            // Footer.
            Text footerHint = CreateText("Footer", activeRoot.transform, 12, dimGreen, TextAnchor.MiddleLeft);
            Place(footerHint.rectTransform, 0.02f, 0.01f, 0.78f, 0.08f);
            footerHint.text = "[MOUSE | D-PAD] Select    [CLICK | A] Press    [LB/RB] Tabs    [ESC | B] Log out";

            // The log-out button only asks the terminal to close. The visual teardown and the
            // camera return arrive back through OnAccessStateChanged.
            CreateButton(
                "Btn_Exit",
                activeRoot.transform,
                "LOG OUT",
                13,
                new Vector2(0.8f, 0.012f),
                new Vector2(0.98f, 0.078f),
                () =>
                {
                    if (terminal != null)
                    {
                        terminal.CloseTerminal();
                    }
                });
        }

        // ---------------- Boot/scanline overlay ----------------

        private void BuildCrtOverlay(Transform parent)
        {
            // Boot overlay (full screen dark flash that fades).
            GameObject boot = CreateUIObject("Boot", parent);
            Stretch(boot.GetComponent<RectTransform>());
            Image bootImage = boot.AddComponent<Image>();
            bootImage.color = new Color(0f, 0.02f, 0f, 1f);
            bootImage.raycastTarget = false;
            // A CanvasGroup lets the overlay and its text fade through one alpha. Input code
            // treats alpha above 0.5 as still booting.
            bootOverlay = boot.AddComponent<CanvasGroup>();
            bootOverlay.blocksRaycasts = false;
            // Hidden until StartBoot.
            bootOverlay.alpha = 0f;

            bootText = CreateText("BootText", boot.transform, 14, phosphorGreen, TextAnchor.UpperLeft);
            Place(bootText.rectTransform, 0.04f, 0.05f, 0.96f, 0.95f);

            // Scanline texture (one black row at 20% in every three).
            scanlineTexture = new Texture2D(1, 3, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Repeat };
            // Point-filtered and repeating, the three-texel column tiles into hard-edged stripes.
            scanlineTexture.SetPixel(0, 0, new Color(0f, 0f, 0f, 0.20f));
            scanlineTexture.SetPixel(0, 1, new Color(0f, 0f, 0f, 0f));
            scanlineTexture.SetPixel(0, 2, new Color(0f, 0f, 0f, 0f));
            scanlineTexture.Apply();

            GameObject scan = CreateUIObject("Scanlines", parent);
            scanlines = scan.AddComponent<RawImage>();
            Stretch(scanlines.rectTransform);
            scanlines.texture = scanlineTexture;
            // Repeating the V range 359/3 ≈ 119.7 times makes each texel one canvas unit tall, so
            // one in every three canvas rows is darkened.
            scanlines.uvRect = new Rect(0f, 0f, 1f, CanvasHeight / 3f);
            scanlines.raycastTarget = false;

            // Vignette: transparent centre darkening towards the corners.
            vignetteTexture = new Texture2D(64, 48, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
            // Each pixel's alpha comes from a squircle distance |nx|⁴ + |ny|⁴ in −1..1 space,
            // smoothed into the range 0 to 0.6. At nx = 0.5, ny = 0 the alpha is about 0.007. At
            // the edge texel, nx ≈ 0.984, it is about 0.59, and corners clamp to 0.6.
            for (int y = 0; y < 48; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    float nx = (x + 0.5f) / 64f * 2f - 1f;
                    float ny = (y + 0.5f) / 48f * 2f - 1f;
                    float dist = Mathf.Clamp01(Mathf.Pow(Mathf.Abs(nx), 4f) + Mathf.Pow(Mathf.Abs(ny), 4f));
                    vignetteTexture.SetPixel(x, y, new Color(0f, 0f, 0f, Mathf.SmoothStep(0f, 0.6f, dist)));
                }
            }
            vignetteTexture.Apply();

            GameObject vignette = CreateUIObject("Vignette", parent);
            RawImage vignetteImage = vignette.AddComponent<RawImage>();
            Stretch(vignetteImage.rectTransform);
            vignetteImage.texture = vignetteTexture;
            vignetteImage.raycastTarget = false;
        }

        // ---------------- In-scene virtual cursor ----------------

        private void BuildCursor(Transform parent)
        {
            // 11x16 arrow glyph (light fill, black outline).
            cursorTexture = new Texture2D(11, 16, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point };
            // Rows are computed top-down and written to row 15 − y, because texture row 0 is the
            // bottom. The arrow widens by 0.75 texel per row over rows 0–11 (row 8 fills x 0–6),
            // then a three-texel stem fills x 3–5 on rows 12–15.
            for (int y = 0; y < 16; y++)
            {
                for (int x = 0; x < 11; x++)
                {
                    bool arrow = y <= 11 && x <= y * 0.75f;
                    bool stem = y > 11 && x >= 3 && x <= 5;
                    bool fill = arrow || stem;
                    // Outline texels are the left column, the slanted right edge and the arrow's
                    // last row; the stem has no outline.
                    bool edge = arrow && (x == 0 || x >= Mathf.Floor(y * 0.75f) || y == 11);
                    Color color = !fill ? Color.clear : edge ? Color.black : new Color(0.85f, 1f, 0.9f);
                    cursorTexture.SetPixel(x, 15 - y, color);
                }
            }
            cursorTexture.Apply();

            RawImage cursor = CreateUIObject("Cursor", parent).AddComponent<RawImage>();
            cursor.texture = cursorTexture;
            cursor.raycastTarget = false;
            cursorRect = cursor.rectTransform;
            cursorRect.anchorMin = cursorRect.anchorMax = new Vector2(0.5f, 0.5f);
            // The top-left pivot puts the arrow's tip exactly at anchoredPosition, the point that
            // gets hit-tested.
            cursorRect.pivot = new Vector2(0f, 1f);
            cursorRect.sizeDelta = new Vector2(11f, 16f);
            // Starts hidden; SetAccessVisuals and UpdateVirtualCursor show it.
            cursorRect.gameObject.SetActive(false);
        }

        // ------------------------------------------------------------------
        // Panels
        // ------------------------------------------------------------------

        private void ConstructPersonnelPanel(Transform parent)
        {
            // The left half holds the roster list and the booth line; the right half holds the
            // photo, physical details and record text. All texts stay empty until
            // RefreshPersonnelTab.
            GameObject panel = CreatePanel((int)TerminalTab.Personnel, "Panel_Personnel", parent);

            Text listHeader = CreateText("ListHeader", panel.transform, 13, amberWarning, TextAnchor.UpperLeft);
            Place(listHeader.rectTransform, 0f, 0.91f, 0.5f, 1f);
            listHeader.text = "ROSTER  ● inside  ◄ booth";

            // Rows as full-width buttons: any click inside a row selects it.
            for (int i = 0; i < MaxRosterRows; i++)
            {
                int index = i;
                // Rows step down 0.092 from 0.90 with a 0.006 gap. The eighth row ends at 0.17,
                // just above the booth line at 0–0.15.
                float rowTop = 0.90f - i * 0.092f;
                TermButton row = CreateButton(
                    $"Roster_{i}",
                    panel.transform,
                    string.Empty,
                    14,
                    new Vector2(0f, rowTop - 0.092f + 0.006f),
                    new Vector2(0.5f, rowTop),
                    () => SelectRecord(index));
                row.Transparent = true;
                row.Label.alignment = TextAnchor.MiddleLeft;
                row.LabelColor = dimGreen;
                // Insets the label 3 units from the row's left edge so the text does not touch the
                // highlight.
                row.Label.rectTransform.offsetMin = new Vector2(3f, 0f);
                rosterRows[i] = row;
            }

            boothStatusText = CreateText("Booth", panel.transform, 13, amberWarning, TextAnchor.LowerLeft);
            Place(boothStatusText.rectTransform, 0f, 0f, 0.5f, 0.15f);

            // Right detail column.
            GameObject photoObj = CreateUIObject("Photo", panel.transform);
            Place(photoObj.GetComponent<RectTransform>(), 0.53f, 0.62f, 0.69f, 1f);
            badgePhotoImage = photoObj.AddComponent<RawImage>();
            badgePhotoImage.raycastTarget = false;
            // The Outline draws a one-unit phosphor frame around the photo.
            Outline frame = photoObj.AddComponent<Outline>();
            frame.effectColor = phosphorGreen;
            frame.effectDistance = new Vector2(1f, -1f);

            recordPhysicalText = CreateText("Physical", panel.transform, 11, dimGreen, TextAnchor.UpperLeft);
            Place(recordPhysicalText.rectTransform, 0.71f, 0.62f, 1f, 1f);

            recordDetailText = CreateText("Detail", panel.transform, 13, phosphorGreen, TextAnchor.UpperLeft);
            Place(recordDetailText.rectTransform, 0.53f, 0f, 1f, 0.6f);
        }

        /// <summary>
        /// Two columns: tasks and staff inside on the left, the triggered shift log on the right,
        /// both rewritten by RefreshScheduleTasksTab.
        /// </summary>
        private void ConstructScheduleTasksPanel(Transform parent)
        {
            GameObject panel = CreatePanel((int)TerminalTab.ScheduleTasks, "Panel_Schedule", parent);

            activeTasksText = CreateText("Tasks", panel.transform, 13, phosphorGreen, TextAnchor.UpperLeft);
            Place(activeTasksText.rectTransform, 0f, 0f, 0.52f, 1f);

            eventLogText = CreateText("Log", panel.transform, 12, phosphorGreen, TextAnchor.UpperLeft);
            Place(eventLogText.rectTransform, 0.55f, 0f, 1f, 1f);
        }

        private void ConstructEmailsPanel(Transform parent)
        {
            GameObject panel = CreatePanel((int)TerminalTab.Emails, "Panel_Emails", parent);

            Text inboxHeader = CreateText("ListHeader", panel.transform, 13, amberWarning, TextAnchor.UpperLeft);
            Place(inboxHeader.rectTransform, 0f, 0.91f, 0.36f, 1f);
            inboxHeader.text = "INBOX";

            for (int i = 0; i < MaxEmailRows; i++)
            {
                int index = i;
                // Six rows 0.15 high step down from 0.90 with a 0.008 gap; the last ends at 0.008.
                float rowTop = 0.90f - i * 0.150f;
                TermButton row = CreateButton(
                    $"Mail_{i}",
                    panel.transform,
                    string.Empty,
                    12,
                    new Vector2(0f, rowTop - 0.150f + 0.008f),
                    new Vector2(0.36f, rowTop),
                    () => SelectEmail(index));
                row.Transparent = true;
                row.Label.alignment = TextAnchor.MiddleLeft;
                row.LabelColor = dimGreen;
                row.Label.rectTransform.offsetMin = new Vector2(3f, 0f);
                emailRows[i] = row;
            }

            emailSubjectText = CreateText("Subject", panel.transform, 14, amberWarning, TextAnchor.UpperLeft);
            Place(emailSubjectText.rectTransform, 0.39f, 0.82f, 1f, 1f);

            // Scrollable body: the viewport masks a top-anchored text that overflows downward.
            GameObject viewport = CreateUIObject("BodyViewport", panel.transform);
            emailBodyViewport = viewport.GetComponent<RectTransform>();
            Place(emailBodyViewport, 0.39f, 0f, 1f, 0.80f);
            // RectMask2D clips the body to the viewport so lines scrolled out of view are hidden.
            viewport.AddComponent<RectMask2D>();

            emailBodyText = CreateText("Body", viewport.transform, 13, phosphorGreen, TextAnchor.UpperLeft);
            // Overflow instead of the shared truncation lets preferredHeight exceed the rect,
            // which UpdateEmailScroll uses as the scroll range.
            emailBodyText.verticalOverflow = VerticalWrapMode.Overflow;
            RectTransform bodyRect = emailBodyText.rectTransform;
            // Pinned to the viewport top with a top pivot, so setting anchoredPosition.y to
            // emailScroll slides the text up by that many units.
            bodyRect.anchorMin = new Vector2(0f, 1f);
            bodyRect.anchorMax = new Vector2(1f, 1f);
            bodyRect.pivot = new Vector2(0.5f, 1f);
            bodyRect.anchoredPosition = Vector2.zero;
            bodyRect.sizeDelta = new Vector2(0f, 10f);
        }

        private void ConstructUpgradesPanel(Transform parent)
        {
            GameObject panel = CreatePanel((int)TerminalTab.Upgrades, "Panel_Upgrades", parent);

            tokenBalanceText = CreateText("Balance", panel.transform, 15, amberWarning, TextAnchor.MiddleLeft);
            Place(tokenBalanceText.rectTransform, 0f, 0.90f, 0.45f, 1f);

            upgradeFeedbackText = CreateText("Feedback", panel.transform, 12, phosphorGreen, TextAnchor.MiddleRight);
            Place(upgradeFeedbackText.rectTransform, 0.45f, 0.90f, 1f, 1f);

            // Clearing keeps the lists in step with the rows built here; the refresh code indexes
            // them by row.
            upgradeRowLabels.Clear();
            upgradeRowButtons.Clear();

            for (int i = 0; i < UpgradesPerPage; i++)
            {
                int row = i;
                // Rows step 0.195 down from 0.88 and are 0.18 high. The fourth spans 0.115–0.295,
                // clear of the page controls at 0–0.09.
                float rowTop = 0.88f - i * 0.195f;
                float rowBottom = rowTop - 0.18f;

                Text label = CreateText($"Item_{i}", panel.transform, 13, phosphorGreen, TextAnchor.MiddleLeft);
                Place(label.rectTransform, 0f, rowBottom, 0.72f, rowTop);
                upgradeRowLabels.Add(label);

                // The button holds only its row, not an upgrade key; ExecutePurchaseUpgrade maps
                // the row through the current page when clicked.
                TermButton buyButton = CreateButton(
                    $"Buy_{i}",
                    panel.transform,
                    "BUY",
                    12,
                    new Vector2(0.74f, rowBottom + 0.03f),
                    new Vector2(1f, rowTop - 0.03f),
                    () => ExecutePurchaseUpgrade(row));

                upgradeRowButtons.Add(buyButton);
            }

            // Both page buttons wrap around; see ChangeUpgradePage.
            upgradePrevButton = CreateButton(
                "PrevPage",
                panel.transform,
                "< PREV",
                12,
                new Vector2(0f, 0f),
                new Vector2(0.2f, 0.09f),
                () => ChangeUpgradePage(-1));

            upgradeNextButton = CreateButton(
                "NextPage",
                panel.transform,
                "NEXT >",
                12,
                new Vector2(0.8f, 0f),
                new Vector2(1f, 0.09f),
                () => ChangeUpgradePage(1));

            upgradePageText = CreateText("Page", panel.transform, 12, dimGreen, TextAnchor.MiddleCenter);
            Place(upgradePageText.rectTransform, 0.2f, 0f, 0.8f, 0.09f);
        }

        private void ConstructOrdersPanel(Transform parent)
        {
            GameObject panel = CreatePanel((int)TerminalTab.Orders, "Panel_Orders", parent);

            orderBalanceText = CreateText("Balance", panel.transform, 15, amberWarning, TextAnchor.MiddleLeft);
            Place(orderBalanceText.rectTransform, 0f, 0.90f, 0.45f, 1f);

            orderFeedbackText = CreateText("Feedback", panel.transform, 12, phosphorGreen, TextAnchor.MiddleRight);
            Place(orderFeedbackText.rectTransform, 0.45f, 0.90f, 1f, 1f);

            orderRowLabels.Clear();
            orderRowButtons.Clear();

            // Six rows step 0.112 down from 0.89 and are 0.104 high. The last spans 0.226–0.33,
            // above the delivery text at 0–0.205. Catalog entries past the sixth get no row.
            const int orderRows = 6;
            for (int i = 0; i < orderRows; i++)
            {
                int row = i;
                float rowTop = 0.89f - i * 0.112f;
                float rowBottom = rowTop - 0.104f;

                Text label = CreateText($"Order_{i}", panel.transform, 12, phosphorGreen, TextAnchor.MiddleLeft);
                Place(label.rectTransform, 0f, rowBottom, 0.72f, rowTop);
                orderRowLabels.Add(label);

                // As with upgrades, the button stores only its row; ExecuteOrder looks up the
                // catalog entry when pressed.
                TermButton buyButton = CreateButton(
                    $"OrderBuy_{i}",
                    panel.transform,
                    "ORDER",
                    12,
                    new Vector2(0.74f, rowBottom + 0.012f),
                    new Vector2(1f, rowTop - 0.012f),
                    () => ExecuteOrder(row));

                orderRowButtons.Add(buyButton);
            }

            orderDeliveryText = CreateText("Delivery", panel.transform, 11, dimGreen, TextAnchor.UpperLeft);
            Place(orderDeliveryText.rectTransform, 0f, 0f, 1f, 0.205f);
        }

        private void ConstructSystemStatusPanel(Transform parent)
        {
            GameObject panel = CreatePanel((int)TerminalTab.SystemStatus, "Panel_Status", parent);

            statusReportText = CreateText("Report", panel.transform, 14, phosphorGreen, TextAnchor.UpperLeft);
            Place(statusReportText.rectTransform, 0.01f, 0f, 0.99f, 1f);
        }

        /// <summary>
        /// Registers the panel under its tab index so SwitchTab can toggle it. Every panel is
        /// stretched over the same content area, so they overlap.
        /// </summary>
        private GameObject CreatePanel(int index, string name, Transform parent)
        {
            GameObject panel = CreateUIObject(name, parent);
            Stretch(panel.GetComponent<RectTransform>());
            tabContentPanels[index] = panel;
            return panel;
        }

        // ------------------------------------------------------------------
        // Input, visuals & tabs
        // ------------------------------------------------------------------

        private void UpdateVirtualCursor()
        {
            // Input is frozen during cutscenes: no movement, no hover change and no clicks.
            if (cursorRect == null || GameManager.IsCutscene)
            {
                return;
            }

            // The cursor glyph shows only while the gamepad is not the active device; the
            // comparison avoids calling SetActive every frame.
            bool padActive = GameInput.UsingGamepad;
            if (cursorRect.gameObject.activeSelf == padActive)
            {
                cursorRect.gameObject.SetActive(!padActive);
            }

            if (padActive)
            {
                UpdatePadFocus();
                return;
            }

            // Mouse use drops the gamepad focus, so going back to the pad starts from
            // DefaultFocus.
            padFocus = null;
            float speed = cursorSpeedPerSensitivity * GameSettings.MouseSensitivity * GameSettings.TerminalCursor;
            cursorPosition += new Vector2(Input.GetAxisRaw("Mouse X"), Input.GetAxisRaw("Mouse Y")) * speed;

            const float halfWidth = CanvasWidth * 0.5f;
            const float halfHeight = CanvasHeight * 0.5f;
            // The tip can reach the left and top edges but stays 2 units inside the right and
            // bottom edges: x in −240..238, y in −177.5..179.5.
            cursorPosition.x = Mathf.Clamp(cursorPosition.x, -halfWidth, halfWidth - 2f);
            cursorPosition.y = Mathf.Clamp(cursorPosition.y, -halfHeight + 2f, halfHeight);
            cursorRect.anchoredPosition = cursorPosition;

            // The cursor is converted to world space once, then into each button's local space, so
            // the test respects each rect's own anchors and pivot.
            Vector3 worldCursorPos = canvasRect.TransformPoint(cursorPosition);
            hoveredButton = null;
            // The first enabled button that is active in the hierarchy and contains the tip wins.
            // Hidden rows and inactive panels drop out through activeInHierarchy.
            foreach (TermButton button in buttons)
            {
                if (!button.Enabled || !button.Rect.gameObject.activeInHierarchy)
                {
                    continue;
                }

                Vector2 localPos = button.Rect.InverseTransformPoint(worldCursorPos);
                if (button.Rect.rect.Contains(localPos))
                {
                    hoveredButton = button;
                    break;
                }
            }

            // All buttons are repainted every frame so the previous hover colour is cleared.
            foreach (TermButton button in buttons)
            {
                ApplyButtonVisual(button);
            }

            // Hover keeps updating during the boot flash, but clicks wait until the overlay alpha
            // falls to 0.5 or less.
            if (bootOverlay != null && bootOverlay.alpha > 0.5f)
            {
                return;
            }

            if (hoveredButton != null && GameInput.ClickPressed)
            {
                // The click sound plays before the action, even if the action changes nothing.
                PlayClickSound();
                hoveredButton.OnClick?.Invoke();
            }
        }

        /// <summary>
        /// D-pad picks the nearest button in the pressed direction, LB/RB swap
        /// tabs, A activates.
        /// </summary>
        private void UpdatePadFocus()
        {
            // Booting blocks tab switches and activation, but not D-pad focus movement.
            bool bootBlocking = bootOverlay != null && bootOverlay.alpha > 0.5f;

            int tabDelta = GameInput.Pressed(GameInput.PadButton.LeftShoulder)
                ? -1
                : GameInput.Pressed(GameInput.PadButton.RightShoulder) ? 1 : 0;
            if (tabDelta != 0 && !bootBlocking)
            {
                int count = tabContentPanels.Length;
                // C# % keeps the sign, so count is added back. From Personnel (0) with LB, ((0 −
                // 1) % 6 + 6) % 6 = 5, wrapping to SystemStatus.
                int nextIndex = (((int)currentTab + tabDelta) % count + count) % count;
                PlayClickSound();
                SwitchTab((TerminalTab)nextIndex);
                // Focus is dropped so that it is picked again inside the new tab's panel.
                padFocus = null;
            }

            // Picks focus again when nothing is focused or a refresh hid or disabled the focused
            // button.
            if (!IsFocusable(padFocus))
            {
                padFocus = DefaultFocus();
            }

            Vector2Int nav = GameInput.PadNavigate;
            if (nav != Vector2Int.zero && padFocus != null)
            {
                // The pad's vertical component is negated before the comparison in canvas space,
                // where y grows upward. With no candidate in that direction, focus stays where it
                // is.
                TermButton next = NearestInDirection(padFocus, new Vector2(nav.x, -nav.y));
                if (next != null)
                {
                    padFocus = next;
                    PlayClickSound();
                }
            }

            // Focus is drawn with the hover colours through the shared hoveredButton.
            hoveredButton = padFocus;
            foreach (TermButton button in buttons)
            {
                ApplyButtonVisual(button);
            }

            if (!bootBlocking && padFocus != null && GameInput.ClickPressed)
            {
                PlayClickSound();
                padFocus.OnClick?.Invoke();
            }
        }

        /// <summary>
        /// Same eligibility as the mouse hit test, plus a null check for an unset focus.
        /// </summary>
        private static bool IsFocusable(TermButton button)
        {
            return button != null &&
                   button.Enabled &&
                   button.Rect != null &&
                   button.Rect.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Centre of the button's rect in canvas-local units, so buttons under different parents
        /// can be compared.
        /// </summary>
        private Vector2 CanvasCenter(TermButton button)
        {
            return canvasRect.InverseTransformPoint(
                button.Rect.TransformPoint(button.Rect.rect.center));
        }

        /// <summary>Top-left-most visible button; used when nothing is focused yet.</summary>
        private TermButton DefaultFocus()
        {
            TermButton best = null;
            float bestScore = float.MaxValue;
            foreach (TermButton button in buttons)
            {
                // Selected buttons, such as the active tab, are skipped.
                if (!IsFocusable(button) || button.Selected)
                {
                    continue;
                }

                Vector2 center = CanvasCenter(button);
                // Height weighs three times as much as x: a button at (−200, 150) scores −650 and
                // beats one at (100, 160), which scores −380.
                float score = -center.y * 3f + center.x;
                if (score < bestScore)
                {
                    bestScore = score;
                    best = button;
                }
            }

            return best;
        }

        /// <summary>
        /// Scores each candidate ahead of the origin by its distance along the pressed direction
        /// plus twice its sideways offset; the lowest score wins.
        /// </summary>
        private TermButton NearestInDirection(TermButton from, Vector2 direction)
        {
            Vector2 origin = CanvasCenter(from);
            TermButton best = null;
            float bestScore = float.MaxValue;

            foreach (TermButton candidate in buttons)
            {
                if (candidate == from || !IsFocusable(candidate))
                {
                    continue;
                }

                Vector2 delta = CanvasCenter(candidate) - origin;
                float along = Vector2.Dot(delta, direction);
                // Anything less than 2 units ahead is ignored, including buttons level with the
                // origin.
                if (along < 2f)
                {
                    continue; // not in the pressed direction
                }

                // Perpendicular offset via the 2D cross product. Pressing right from the origin, a
                // button at (40, 0) scores 40 and beats one at (20, 15), which scores 20 + 30 =
                // 50.
                float lateral = Mathf.Abs(delta.x * direction.y - delta.y * direction.x);
                float score = along + lateral * 2f; // prefer aligned neighbours
                if (score < bestScore)
                {
                    bestScore = score;
                    best = candidate;
                }
            }

            return best;
        }

        /// <summary>
        /// Background priority is selected, then hovered, then transparent, then the inactive tint.
        /// The label is black on the selected fill, half-alpha dim green when disabled, white on
        /// hover and otherwise the button's LabelColor.
        /// </summary>
        private void ApplyButtonVisual(TermButton button)
        {
            bool hovered = button == hoveredButton;
            Color bg;
            if (button.Selected)
            {
                bg = tabActiveColor;
            }
            else if (hovered)
            {
                bg = hoverColor;
            }
            else if (button.Transparent)
            {
                bg = Color.clear;
            }
            else
            {
                bg = tabInactiveColor;
            }

            button.Background.color = bg;
            button.Label.color = button.Selected
                ? Color.black
                : !button.Enabled
                    ? new Color(dimGreen.r, dimGreen.g, dimGreen.b, 0.5f)
                    : hovered ? Color.white : button.LabelColor;
        }

        /// <summary>
        /// Runs every frame on the e-mail tab. Each wheel notch or pad scroll unit moves 18 canvas
        /// units, and scrolling down (a negative delta) increases emailScroll. The range is the
        /// preferred height minus the viewport height, e.g. 400 − 212.5 = 187.5; shorter bodies
        /// cannot scroll.
        /// </summary>
        private void UpdateEmailScroll()
        {
            if (currentTab != TerminalTab.Emails || emailBodyText == null)
            {
                return;
            }

            float scroll = Input.mouseScrollDelta.y + GameInput.PadScroll;
            float maxScroll = Mathf.Max(0f, emailBodyText.preferredHeight - emailBodyViewport.rect.height);
            if (Mathf.Abs(scroll) > 0.01f)
            {
                emailScroll = Mathf.Clamp(emailScroll - scroll * 18f, 0f, maxScroll);
            }

            // The position is reapplied even without input, so a reset to zero after choosing
            // another mail takes effect.
            emailBodyText.rectTransform.anchoredPosition = new Vector2(0f, emailScroll);
        }

        /// <summary>
        /// On login: show the logged-in root, recentre the cursor, pick the booth person's record
        /// before SwitchTab so the first refresh shows it, then start the boot fade and the camera
        /// dock. On logout the camera return starts before the idle screen is redrawn.
        /// </summary>
        private void HandleTerminalAccessStateChanged(bool isAccessing)
        {
            SetAccessVisuals(isAccessing);
            PlayClickSound();

            if (isAccessing)
            {
                cursorPosition = Vector2.zero;
                hoveredButton = null;
                SelectBoothPersonRecord();
                // Shows the last-used tab again and forces a refresh, including the e-mail list.
                SwitchTab(currentTab);
                RefreshHeader();
                StartBoot();
                BeginDock();
            }
            else
            {
                EndDock();
                RefreshIdleScreen();
            }
        }

        /// <summary>
        /// The null checks allow calls before BuildScreen has run.
        /// </summary>
        private void SetAccessVisuals(bool accessing)
        {
            if (idleRoot != null) idleRoot.SetActive(!accessing);
            if (activeRoot != null) activeRoot.SetActive(accessing);
            if (cursorRect != null) cursorRect.gameObject.SetActive(accessing);
        }

        // ---------------- Camera dock ----------------

        private void BeginDock()
        {
            // Without a main camera nothing docks, and IsCameraDocked stays false.
            Camera cam = Camera.main;
            if (cam == null)
            {
                return;
            }

            // The home pose is captured only when a different camera docks. If the same camera is
            // still easing back when the player logs in again, the saved pose is kept rather than
            // overwritten with the mid-return pose.
            if (dockedCamera != cam.transform)
            {
                dockedCamera = cam.transform;
                dockedCameraComponent = cam;
                dockedShake = cam.GetComponent<CameraShake>();
                if (dockedShake != null)
                {
                    // Called before the camera's local pose is recorded.
                    dockedShake.ClearOffset();
                }

                savedCameraLocalPos = dockedCamera.localPosition;
                savedCameraLocalRot = dockedCamera.localRotation;
                savedFov = cam.fieldOfView;
            }

            if (dockedShake != null)
            {
                // Shake stays suspended for the whole session and is released only when the return
                // ease completes.
                dockedShake.IsSuspended = true;
            }

            // Each ease starts from the camera's current world pose, so an interrupted ease
            // carries on smoothly.
            dockFromPos = dockedCamera.position;
            dockFromRot = dockedCamera.rotation;
            dockFromFov = dockedCameraComponent.fieldOfView;
            dockProgress = 0f;
            isDocking = true;
        }

        /// <summary>
        /// Starts the return ease from the current pose; UpdateCameraDock completes it and releases
        /// the camera.
        /// </summary>
        private void EndDock()
        {
            if (dockedCamera == null)
            {
                return;
            }

            dockFromPos = dockedCamera.position;
            dockFromRot = dockedCamera.rotation;
            dockFromFov = dockedCameraComponent.fieldOfView;
            dockProgress = 0f;
            isDocking = false;
        }

        private void UpdateCameraDock()
        {
            // After the return ends, dockedCamera is null. While docked (isDocking true) this
            // keeps running every frame and reapplies the docked pose and FOV.
            if (dockedCamera == null || (dockProgress >= 1f && !isDocking))
            {
                return;
            }

            // Uses unscaled time: 0.35 s to dock and 0.2625 s to return at the default duration,
            // with at least 0.05 s either way.
            dockProgress = Mathf.Min(1f, dockProgress + Time.unscaledDeltaTime / Mathf.Max(0.05f, isDocking ? dockDuration : dockDuration * 0.75f));
            // Smoothstep easing: progress 0.25 gives t ≈ 0.156, and 0.5 gives 0.5.
            float t = dockProgress * dockProgress * (3f - 2f * dockProgress);

            Vector3 targetPos;
            Quaternion targetRot;
            float targetFov;

            if (isDocking)
            {
                // Sit back along the monitor's face normal and look straight at it.
                targetPos = screenCenter + screenNormal * dockDistance;
                targetRot = Quaternion.LookRotation(-screenNormal, Vector3.up);

                // Vertical FOV that makes the screen occupy dockScreenFill of the view height.
                float halfHeight = (screenWorldHeight / Mathf.Max(0.1f, dockScreenFill)) * 0.5f;
                targetFov = 2f * Mathf.Atan(halfHeight / Mathf.Max(0.05f, dockDistance)) * Mathf.Rad2Deg;
            }
            else
            {
                // The home pose is rebuilt through the current parent, so if the parent moved
                // during the session the camera returns to its place on the parent as it is now.
                Transform parent = dockedCamera.parent;
                targetPos = parent != null ? parent.TransformPoint(savedCameraLocalPos) : savedCameraLocalPos;
                targetRot = parent != null ? parent.rotation * savedCameraLocalRot : savedCameraLocalRot;
                targetFov = savedFov;
            }

            dockedCamera.SetPositionAndRotation(
                Vector3.Lerp(dockFromPos, targetPos, t),
                Quaternion.Slerp(dockFromRot, targetRot, t));
            dockedCameraComponent.fieldOfView = Mathf.Lerp(dockFromFov, targetFov, t);

            // The final frame snaps to the exact saved local values, releases the shake and clears
            // dockedCamera, which ends IsCameraDocked.
            if (!isDocking && dockProgress >= 1f)
            {
                dockedCamera.localPosition = savedCameraLocalPos;
                dockedCamera.localRotation = savedCameraLocalRot;
                dockedCameraComponent.fieldOfView = savedFov;

                if (dockedShake != null)
                {
                    dockedShake.IsSuspended = false;
                }

                dockedCamera = null;
            }
        }

        // ---------------- Boot overlay ----------------

        private void StartBoot()
        {
            // The overlay is fully opaque for 0.4 s, then fades over 0.15 s. Clicks unblock at
            // alpha 0.5, about 0.475 s after login.
            bootTimer = 0.55f;
            if (bootOverlay != null)
            {
                bootOverlay.alpha = 1f;
            }

            if (bootText != null)
            {
                bootText.text = "SEC-OS 3.2 MEMORY TEST ... OK\n" +
                                $"NIGHT GUARD VERIFIED // DAY {CurrentDay()}\n" +
                                "LOADING PERSONNEL DATABASE ...";
            }
        }

        private void UpdateBootOverlay()
        {
            // Stops once faded out; the alpha reaches exactly 0 because it is clamped there.
            if (bootOverlay == null || bootOverlay.alpha <= 0f)
            {
                return;
            }

            bootTimer -= Time.unscaledDeltaTime;
            if (bootTimer < 0.15f)
            {
                // For example, bootTimer 0.075 gives alpha 0.5.
                bootOverlay.alpha = Mathf.Max(0f, bootTimer / 0.15f);
            }
        }

        private void UpdateScanlineFlicker()
        {
            if (scanlines == null)
            {
                return;
            }

            // Alpha stays mostly between 0.85 and 1, driven by Perlin noise sampled at eight times
            // unscaled time.
            scanlines.color = new Color(1f, 1f, 1f, 0.85f + Mathf.PerlinNoise(Time.unscaledTime * 8f, 0f) * 0.15f);
        }

        // ---------------- Tabs & refresh ----------------

        public void SwitchTab(TerminalTab targetTab)
        {
            // Public, and also used by the tab buttons and LB/RB. It activates only the matching
            // panel, marks only the matching tab Selected and forces a full refresh.
            currentTab = targetTab;
            for (int i = 0; i < tabContentPanels.Length; i++)
            {
                if (tabContentPanels[i] != null)
                {
                    tabContentPanels[i].SetActive(i == (int)currentTab);
                }

                if (tabButtons[i] != null)
                {
                    tabButtons[i].Selected = (i == (int)currentTab);
                }
            }

            RefreshCurrentTab(true);
        }

        /// <summary>
        /// Rebuilds only the visible tab. The e-mail tab is rebuilt only when forced, because
        /// RefreshEmailsTab resets the scroll to the top; the other tabs redraw on every
        /// half-second tick.
        /// </summary>
        private void RefreshCurrentTab(bool force)
        {
            switch (currentTab)
            {
                case TerminalTab.Personnel:
                    RefreshPersonnelTab();
                    break;
                case TerminalTab.ScheduleTasks:
                    RefreshScheduleTasksTab();
                    break;
                case TerminalTab.Emails:
                    if (force)
                    {
                        RefreshEmailsTab();
                    }
                    break;
                case TerminalTab.Upgrades:
                    RefreshUpgradesTab();
                    break;
                case TerminalTab.Orders:
                    RefreshOrdersTab();
                    break;
                case TerminalTab.SystemStatus:
                    RefreshSystemStatusTab();
                    break;
            }
        }

        private void RefreshHeader()
        {
            if (headerClockText == null)
            {
                return;
            }

            // Shows --:-- when there is no TimeManager.
            string clock = TimeManager.Instance != null ? TimeManager.Instance.FormattedTime : "--:--";
            headerClockText.text = $"DAY {CurrentDay()}  //  {clock}";
        }

        private void RefreshIdleScreen()
        {
            if (idleClockText != null)
            {
                string clock = TimeManager.Instance != null ? TimeManager.Instance.FormattedTime : "--:--";
                idleClockText.text = $"{clock}   DAY {CurrentDay()}";
            }

            if (idleAlertText == null)
            {
                return;
            }

            // Alerts stack in a fixed order: generator, feeding, booth, packages, e-mail. If none
            // apply, the nominal line is shown instead.
            StringBuilder sb = new StringBuilder();

            TaskManager taskManager = TaskManager.Instance;
            if (taskManager != null && taskManager.GeneratorTask != null && taskManager.GeneratorTask.IsActive)
            {
                sb.Append($"<color=#ff5544>! GENERATOR FAILURE — DUE {taskManager.GeneratorTask.FormattedDeadline}</color>\n");
            }

            if (taskManager != null && taskManager.FeedingTask != null && taskManager.FeedingTask.IsActive)
            {
                sb.Append($"! FEEDING DUE ({taskManager.FeedingTask.FedCount}/{taskManager.FeedingTask.CellCount}) — {taskManager.FeedingTask.FormattedDeadline}\n");
            }

            CheckpointManager checkpoint = CheckpointManager.Instance;
            // A staff member waiting to exit takes precedence, so PERSON AT BOOTH shows only when
            // nobody is waiting.
            if (checkpoint != null && checkpoint.IsNPCWaitingToExit)
            {
                sb.Append("! STAFF WAITING TO EXIT\n");
            }
            else if (checkpoint != null && checkpoint.HasNPCAtBooth)
            {
                sb.Append("<color=#73ff99>PERSON AT BOOTH</color>\n");
            }

            int packages = OrderManager.Instance != null ? OrderManager.Instance.PackagesAtDoor : 0;
            if (packages > 0)
            {
                sb.Append($"<color={HexGreen}>{packages} PACKAGE(S) AT EXIT DOOR</color>\n");
            }

            // Counts all of today's campaign e-mails, whether or not they have been opened.
            int emailCount = EmailCountForToday();
            if (emailCount > 0)
            {
                sb.Append($"<color={HexDim}>{emailCount} NEW E-MAIL</color>\n");
            }

            idleAlertText.text = sb.Length > 0 ? sb.ToString() : "<color=#45c766>ALL SYSTEMS NOMINAL</color>";
        }

        // ---------------- Personnel tab ----------------

        private void SelectRecord(int index)
        {
            // Roster rows pass their row index, which equals the database index because rows map
            // one-to-one onto the first eight records.
            currentRecordIndex = index;
            RefreshPersonnelTab();
        }

        /// <summary>
        /// Selects the roster record matching the person standing at the booth, so
        /// the guard never has to hunt for which employee just walked in.
        /// </summary>
        private void SelectBoothPersonRecord()
        {
            PersonnelDatabaseSO db = terminal != null ? terminal.Database : null;
            CheckpointManager checkpoint = CheckpointManager.Instance;
            // Leaves the previous selection unchanged when there is no database, no checkpoint,
            // nobody at the booth or no card.
            if (db == null || checkpoint == null || !checkpoint.HasNPCAtBooth || checkpoint.CurrentNPC.CardData == null)
            {
                return;
            }

            string boothName = checkpoint.CurrentNPC.CardData.EmployeeName;
            for (int i = 0; i < db.AuthorizedPersonnel.Count; i++)
            {
                IDCardData card = db.AuthorizedPersonnel[i]?.ExpectedCardData;
                // Names are compared trimmed and case-insensitively, and the first matching record
                // wins; with no match the previous index is kept.
                if (card != null && string.Equals(card.EmployeeName?.Trim(), boothName?.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    currentRecordIndex = i;
                    return;
                }
            }
        }

        private void RefreshPersonnelTab()
        {
            // Redraws the booth line, the roster rows and the detail column for
            // currentRecordIndex.
            PersonnelDatabaseSO db = terminal != null ? terminal.Database : null;
            CheckpointManager checkpoint = CheckpointManager.Instance;

            if (boothStatusText != null)
            {
                if (checkpoint != null && checkpoint.HasNPCAtBooth && checkpoint.CurrentNPC.CardData != null)
                {
                    boothStatusText.text = $"AT BOOTH: {checkpoint.CurrentNPC.CardData.EmployeeName}";
                }
                else if (checkpoint != null && checkpoint.IsNPCWaitingToExit)
                {
                    boothStatusText.text = "STAFF WAITING TO EXIT";
                }
                else
                {
                    boothStatusText.text = $"<color={HexDim}>Booth is empty.</color>";
                }
            }

            // An empty or null database hides every row and shows the red notice in place of the
            // details.
            int count = db != null ? db.AuthorizedPersonnel.Count : 0;
            if (count == 0)
            {
                foreach (TermButton row in rosterRows)
                {
                    row.Rect.gameObject.SetActive(false);
                }

                if (recordDetailText != null)
                {
                    recordDetailText.text = $"<color={HexRed}>NO PERSONNEL DATA LOADED FOR THIS SHIFT.</color>";
                }

                if (badgePhotoImage != null)
                {
                    badgePhotoImage.texture = null;
                }

                return;
            }

            // Keeps the index valid if the roster shrank: index 9 with 5 records becomes 4.
            currentRecordIndex = Mathf.Clamp(currentRecordIndex, 0, count - 1);

            // Names of staff now inside, matched to the roster with exact string equality for the
            // ● marker.
            HashSet<string> insideNames = new HashSet<string>();
            if (checkpoint != null)
            {
                foreach (InsideNPCRecord inside in checkpoint.InsideFacilityNPCs)
                {
                    if (inside?.npc != null && inside.npc.CardData != null)
                    {
                        insideNames.Add(inside.npc.CardData.EmployeeName);
                    }
                }
            }

            string boothName = checkpoint != null && checkpoint.HasNPCAtBooth && checkpoint.CurrentNPC.CardData != null
                ? checkpoint.CurrentNPC.CardData.EmployeeName
                : null;

            for (int i = 0; i < rosterRows.Length; i++)
            {
                TermButton row = rosterRows[i];
                // Row i shows record i; rows past the count, or with a null record or card, are
                // hidden. Records past the eighth have no row, but a record chosen by the booth
                // match still fills the details below.
                IDCardData card = i < count ? db.AuthorizedPersonnel[i]?.ExpectedCardData : null;
                row.Rect.gameObject.SetActive(card != null);
                if (card == null)
                {
                    continue;
                }

                string markers = (insideNames.Contains(card.EmployeeName) ? " ●" : string.Empty)
                                 + (card.EmployeeName == boothName ? " ◄" : string.Empty);
                string inTime = db.AuthorizedPersonnel[i].ScheduledIn;
                // The label is the scheduled in time when there is one, then the name and any
                // markers, e.g. "07:30 NAME ● ◄".
                row.Label.text = (string.IsNullOrEmpty(inTime) ? string.Empty : inTime + " ") + card.EmployeeName + markers;
                row.Selected = (i == currentRecordIndex);
                ApplyButtonVisual(row);
            }

            // If the selected record or its card is null, the detail column keeps what it showed
            // before.
            PersonnelRecord record = db.AuthorizedPersonnel[currentRecordIndex];
            IDCardData selected = record?.ExpectedCardData;
            if (selected == null)
            {
                return;
            }

            if (badgePhotoImage != null)
            {
                badgePhotoImage.texture = IDPhotoGenerator.Get(selected);
            }

            if (recordDetailText != null)
            {
                // The schedule line is left out when there is no in time, and the feature line
                // appears only when the card has a distinguishing feature.
                string times = string.IsNullOrEmpty(record.ScheduledIn)
                    ? string.Empty
                    : $"<color={HexGreen}>IN {record.ScheduledIn}  /  OUT {record.ScheduledOut}</color>\n";
                recordDetailText.text = $"<size=15><b>{selected.EmployeeName}</b></size>\n"
                                      + $"ID NO: {selected.EmployeeId}   {selected.ShiftDate}\n"
                                      + $"DEPT: {selected.Department}\n"
                                      + times
                                      + $"<color={HexAmber}>{record.SecurityNotes}</color>"
                                      + (string.IsNullOrEmpty(selected.DistinguishingFeature)
                                          ? string.Empty
                                          : $"\n<color={HexDim}>{selected.DistinguishingFeature}</color>");
            }

            if (recordPhysicalText != null)
            {
                // Without physical details, the column shows a comparison hint instead.
                recordPhysicalText.text = selected.HasPhysicalDetails
                    ? $"{selected.Gender}, {selected.Age}\nBorn {selected.BirthYear}\n{selected.Height}\nSkin: {selected.SkinTone}\nEyes: {selected.EyeColor}\nHair: {selected.HairColor}"
                    : "Compare photo, ID no, department and date with the card.";
            }
        }

        // ---------------- Schedule & Tasks tab ----------------

        private void RefreshScheduleTasksTab()
        {
            // The left column lists generator and feeding state, then staff inside with their
            // expected exit times; the right column lists triggered schedule entries.
            TaskManager taskManager = TaskManager.Instance;
            StringBuilder tasks = new StringBuilder($"<color={HexAmber}>ACTIVE TASKS</color>\n");

            if (taskManager != null && taskManager.GeneratorTask != null)
            {
                GeneratorTask generator = taskManager.GeneratorTask;
                // An active task shows its deadline and directions; an inactive one shows the
                // state word from TaskStateText.
                tasks.Append(generator.IsActive
                    ? $"<color=#ff5544>■ GENERATOR DOWN</color> — due {generator.FormattedDeadline}\n  Floor -1, generator room.\n  Hold E at the panel to repair.\n"
                    : $"<color=#45c766>■ Generator: {TaskStateText(generator.CurrentState)}</color>\n");
            }

            if (taskManager != null && taskManager.FeedingTask != null)
            {
                FeedingTask feeding = taskManager.FeedingTask;
                tasks.Append(feeding.IsActive
                    ? $"<color={HexAmber}>■ FEEDING {feeding.FedCount}/{feeding.CellCount}</color> — due {feeding.FormattedDeadline}\n  Take a crate from storage (-1),\n  fill each cell slot.\n"
                    : $"<color=#45c766>■ Feeding: {TaskStateText(feeding.CurrentState)}</color>\n");
            }

            CheckpointManager checkpoint = CheckpointManager.Instance;
            if (checkpoint != null)
            {
                tasks.Append($"\n<color={HexAmber}>STAFF INSIDE</color>\n");
                // The "none" line is added only for an empty list; null records in a non-empty
                // list are skipped.
                if (checkpoint.InsideFacilityNPCs.Count == 0)
                {
                    tasks.Append($"<color={HexDim}>  none</color>\n");
                }

                foreach (InsideNPCRecord inside in checkpoint.InsideFacilityNPCs)
                {
                    if (inside?.npc == null)
                    {
                        continue;
                    }

                    // Exit times are shift minutes formatted by TimeManager, or "?" when there is
                    // none.
                    string outTime = TimeManager.Instance != null
                        ? TimeManager.Instance.FormatShiftMinutes(inside.scheduledExitShiftMinute)
                        : "?";
                    tasks.Append($"  {inside.npc.CardData?.EmployeeName} — out ~{outTime}\n");
                }
            }

            if (activeTasksText != null)
            {
                activeTasksText.text = tasks.ToString();
            }

            StringBuilder log = new StringBuilder($"<color={HexAmber}>SHIFT LOG</color>\n");
            DailyScheduleSO schedule = ScheduleManager.Instance != null ? ScheduleManager.Instance.ActiveSchedule : null;
            List<string> logLines = new List<string>();
            if (schedule != null && schedule.Entries != null)
            {
                // Only entries that have already triggered are logged, in schedule order.
                foreach (ScheduleEntry entry in schedule.Entries)
                {
                    if (entry == null || !entry.hasTriggered)
                    {
                        continue;
                    }

                    logLines.Add($"{entry.FormattedTime} {DescribeEntry(entry)}");
                }
            }

            int firstVisible = Mathf.Max(0, logLines.Count - 13);
            for (int i = firstVisible; i < logLines.Count; i++)
            {
                log.Append(logLines[i]).Append('\n');
            }

            if (logLines.Count == 0)
            {
                log.Append($"<color={HexDim}>No entries yet.</color>\n");
            }

            // The count of queued arrivals is appended after the log.
            int queued = ScheduleManager.Instance != null ? ScheduleManager.Instance.QueuedNPCCount : 0;
            if (queued > 0)
            {
                log.Append($"<color={HexAmber}>In queue: {queued}</color>");
            }

            if (eventLogText != null)
            {
                eventLogText.text = log.ToString();
            }
        }

        /// <summary>
        /// Arrival names come from the scientist's identity data when present, else from the custom
        /// card; if both are absent the name is blank. Facility tasks other than generator failure
        /// read as feeding, and any other event type reads as an anomaly.
        /// </summary>
        private static string DescribeEntry(ScheduleEntry entry)
        {
            switch (entry.EventType)
            {
                case ScheduleEventType.NPCArrival:
                    string name = entry.ScientistData != null && entry.ScientistData.IdentityData != null
                        ? entry.ScientistData.IdentityData.EmployeeName
                        : entry.CustomCardData?.EmployeeName;
                    return $"Entry: {name}";
                case ScheduleEventType.FacilityTask:
                    return entry.TaskType == ScheduleTaskType.GeneratorFailure
                        ? "<color=#ff5544>Generator failure</color>"
                        : "Feeding order";
                default:
                    return "<color=#ff5544>Anomaly detected</color>";
            }
        }

        /// <summary>
        /// Any state other than Active, Completed or Failed is shown as STANDBY.
        /// </summary>
        private static string TaskStateText(TaskState state)
        {
            switch (state)
            {
                case TaskState.Active: return "ACTIVE";
                case TaskState.Completed: return "DONE";
                case TaskState.Failed: return "FAILED";
                default: return "STANDBY";
            }
        }

        // ---------------- E-Mails tab ----------------

        private void SelectEmail(int index)
        {
            // The row index equals the index in today's list, since rows map onto the first six
            // e-mails.
            selectedEmailIndex = index;
            RefreshEmailsTab();
        }

        /// <summary>
        /// A null list counts as zero.
        /// </summary>
        private int EmailCountForToday()
        {
            List<CampaignEmail> emails = CampaignEmailDatabase.GetEmailsForDay(CurrentDay());
            return emails != null ? emails.Count : 0;
        }

        /// <summary>
        /// Fetches today's list, keyed by CurrentDay, on every rebuild; rows beyond the list are
        /// hidden.
        /// </summary>
        private void RefreshEmailsTab()
        {
            List<CampaignEmail> emails = CampaignEmailDatabase.GetEmailsForDay(CurrentDay());
            int count = emails != null ? emails.Count : 0;

            for (int i = 0; i < emailRows.Length; i++)
            {
                TermButton row = emailRows[i];
                bool visible = i < count;
                row.Rect.gameObject.SetActive(visible);
                if (!visible)
                {
                    continue;
                }

                row.Label.text = emails[i].title;
                row.Selected = (i == selectedEmailIndex);
                ApplyButtonVisual(row);
            }

            if (count == 0)
            {
                if (emailSubjectText != null) emailSubjectText.text = "INBOX EMPTY";
                if (emailBodyText != null) emailBodyText.text = string.Empty;
                return;
            }

            // The clamp covers an inbox that shrank after a day change: index 5 with 3 mails
            // becomes 2.
            selectedEmailIndex = Mathf.Clamp(selectedEmailIndex, 0, count - 1);
            CampaignEmail current = emails[selectedEmailIndex];

            if (emailSubjectText != null)
            {
                emailSubjectText.text = $"<b>{current.title}</b>\n<color={HexDim}>From: {current.sender}</color>";
            }

            if (emailBodyText != null)
            {
                emailBodyText.text = current.body;
            }

            // Every rebuild starts the body at the top, which is why the periodic refresh skips
            // this tab.
            emailScroll = 0f;
        }

        // ---------------- Upgrades tab ----------------

        private void ChangeUpgradePage(int delta)
        {
            // The page count is ceil(count / 4) with a minimum of 1, and the page wraps both ways.
            // With 9 upgrades there are 3 pages, and PREV from page 0 lands on page 2.
            UpgradeManager manager = UpgradeManager.Instance;
            if (manager == null)
            {
                return;
            }

            int pageCount = Mathf.Max(1, Mathf.CeilToInt(manager.AllUpgrades.Count / (float)UpgradesPerPage));
            upgradePage = (upgradePage + delta + pageCount) % pageCount;
            RefreshUpgradesTab();
        }

        private void RefreshUpgradesTab()
        {
            // The balance shows even without an UpgradeManager; in that case the rows are left as
            // they are.
            int tokens = EconomyManager.Instance != null ? EconomyManager.Instance.CurrentTokens : 0;
            if (tokenBalanceText != null)
            {
                tokenBalanceText.text = $"BALANCE: {tokens} T";
            }

            UpgradeManager manager = UpgradeManager.Instance;
            if (manager == null)
            {
                return;
            }

            IReadOnlyList<UpgradeManager.UpgradeData> all = manager.AllUpgrades;
            int pageCount = Mathf.Max(1, Mathf.CeilToInt(all.Count / (float)UpgradesPerPage));
            // The clamp covers an upgrade list that shrank since the last page change.
            upgradePage = Mathf.Clamp(upgradePage, 0, pageCount - 1);

            if (upgradePageText != null)
            {
                upgradePageText.text = $"PAGE {upgradePage + 1}/{pageCount}";
            }

            for (int i = 0; i < UpgradesPerPage; i++)
            {
                // Page 2, row 1 maps to upgrade 9; rows past the end hide both label and button.
                int dataIndex = upgradePage * UpgradesPerPage + i;
                bool visible = dataIndex < all.Count;

                upgradeRowLabels[i].gameObject.SetActive(visible);
                upgradeRowButtons[i].Rect.gameObject.SetActive(visible);
                if (!visible)
                {
                    continue;
                }

                UpgradeManager.UpgradeData data = all[dataIndex];
                upgradeRowLabels[i].text = $"<b>{data.displayName}</b> <color=#7fd4ff>[{data.currentTier}/{data.maxTier}]</color>\n<color={HexDim}>{data.description}</color>";

                TermButton button = upgradeRowButtons[i];
                // Maxed upgrades disable the button, so it ignores hover, clicks and pad focus.
                // Unaffordable ones stay enabled with a red price, so TryPurchase supplies the
                // refusal message.
                button.Enabled = !data.IsMaxed;
                button.Label.text = data.IsMaxed
                    ? "MAXED"
                    : tokens >= data.CurrentCost
                        ? $"BUY [{data.CurrentCost} T]"
                        : $"<color={HexRed}>BUY [{data.CurrentCost} T]</color>";
            }
        }

        private void ExecutePurchaseUpgrade(int row)
        {
            UpgradeManager manager = UpgradeManager.Instance;
            if (manager == null)
            {
                if (upgradeFeedbackText != null)
                {
                    upgradeFeedbackText.text = $"<color={HexRed}>SUPPLY SYSTEM OFFLINE</color>";
                }

                return;
            }

            // The row is mapped through the page at click time; a row past the end of the list
            // does nothing.
            int dataIndex = upgradePage * UpgradesPerPage + row;
            if (dataIndex >= manager.AllUpgrades.Count)
            {
                return;
            }

            // The message from TryPurchase is shown whatever the outcome, then the tab is redrawn
            // with the new balance and tiers.
            manager.TryPurchase(manager.AllUpgrades[dataIndex].key, out string message);
            if (upgradeFeedbackText != null)
            {
                upgradeFeedbackText.text = message;
            }

            RefreshUpgradesTab();
        }

        // ---------------- Orders tab ----------------

        private void RefreshOrdersTab()
        {
            // Works like the upgrades tab without paging: row i shows catalog entry i.
            int tokens = EconomyManager.Instance != null ? EconomyManager.Instance.CurrentTokens : 0;
            if (orderBalanceText != null)
            {
                orderBalanceText.text = $"BALANCE: {tokens} T";
            }

            OrderManager manager = OrderManager.Instance;
            if (manager == null)
            {
                return;
            }

            IReadOnlyList<OrderManager.CatalogEntry> catalog = manager.Catalog;
            for (int i = 0; i < orderRowLabels.Count; i++)
            {
                bool visible = i < catalog.Count;
                orderRowLabels[i].gameObject.SetActive(visible);
                orderRowButtons[i].Rect.gameObject.SetActive(visible);
                if (!visible)
                {
                    continue;
                }

                OrderManager.CatalogEntry entry = catalog[i];
                int price = manager.PriceOf(entry);
                TermButton button = orderRowButtons[i];
                // Availability comes from OrderManager.IsAvailable; disabled buttons read NO WEAR
                // and cannot be clicked or focused.
                button.Enabled = manager.IsAvailable(entry);

                string wearTag = string.Empty;
                if (entry.isService)
                {
                    // Services show condition as 100 − wear%. Wear 0.35 gives 65% in green, 0.45
                    // gives 55% in amber and 0.75 gives 25% in red; exactly 60 or 30 falls into
                    // the lower band.
                    int condition = Mathf.RoundToInt((1f - manager.WearOf(entry)) * 100f);
                    string color = condition <= 30 ? HexRed : condition <= 60 ? HexAmber : HexGreen;
                    wearTag = $" <color={color}>[{condition}%]</color>";
                }

                orderRowLabels[i].text = $"<b>{entry.displayName}</b>{wearTag}\n<color={HexDim}>{entry.description}</color>";

                string verb = entry.isService ? "SERVICE" : "ORDER";
                button.Label.text = !button.Enabled
                    ? "NO WEAR"
                    : tokens >= price
                        ? $"{verb} [{price} T]"
                        : $"<color={HexRed}>{verb} [{price} T]</color>";
            }

            if (orderDeliveryText != null)
            {
                // Lists the current delivery time, any packages already at the door, then each
                // pending order with its arrival time.
                StringBuilder delivery = new StringBuilder($"<color={HexAmber}>DELIVERY</color> — {manager.CurrentDeliveryMinutes} min, to the booth exit door\n");

                int packages = manager.PackagesAtDoor;
                if (packages > 0)
                {
                    delivery.Append($"<color={HexGreen}>{packages} package(s) waiting at the door</color>\n");
                }

                foreach (OrderManager.PendingOrder pending in manager.PendingOrders)
                {
                    string eta = TimeManager.Instance != null
                        ? TimeManager.Instance.FormatShiftMinutes(pending.DueShiftMinute)
                        : "?";
                    delivery.Append($"{pending.Item.ItemName} — arrives {eta}\n");
                }

                orderDeliveryText.text = delivery.ToString();
            }
        }

        private void ExecuteOrder(int row)
        {
            OrderManager manager = OrderManager.Instance;
            // Does nothing for a row beyond the catalog or when there is no manager.
            if (manager == null || row >= manager.Catalog.Count)
            {
                return;
            }

            manager.TryOrder(manager.Catalog[row], out string message);
            if (orderFeedbackText != null)
            {
                orderFeedbackText.text = message;
            }

            RefreshOrdersTab();
        }

        // ---------------- System status tab ----------------

        private void RefreshSystemStatusTab()
        {
            // Builds one text block from every manager, each with a fallback: a --:-- clock, zero
            // progress, 0 of 3 errors, zero tokens and a closed door.
            if (statusReportText == null)
            {
                return;
            }

            TimeManager time = TimeManager.Instance;
            string clock = time != null ? time.FormattedTime : "--:--";
            float shiftProgress = time != null ? time.ShiftProgress01 : 0f;

            int errors = ErrorManager.Instance != null ? ErrorManager.Instance.CurrentErrors : 0;
            int maxErrors = ErrorManager.Instance != null ? ErrorManager.Instance.MaxErrorCapacity : 3;

            int tokens = EconomyManager.Instance != null ? EconomyManager.Instance.CurrentTokens : 0;
            TaskManager taskManager = TaskManager.Instance;
            bool generatorDown = taskManager != null && taskManager.GeneratorTask != null && taskManager.GeneratorTask.IsActive;
            bool feedingDue = taskManager != null && taskManager.FeedingTask != null && taskManager.FeedingTask.IsActive;

            CheckpointManager checkpoint = CheckpointManager.Instance;
            bool doorOpen = checkpoint != null && checkpoint.SecurityDoor != null && checkpoint.SecurityDoor.IsOpen;
            int insideCount = checkpoint != null ? checkpoint.InsideFacilityNPCs.Count : 0;

            // The shift bar is 16 cells wide, and the whole error line turns red as soon as there
            // is one error.
            statusReportText.text =
                $"<color={HexAmber}>OUTPOST 44 // FACILITY STATUS</color>\n\n" +
                $"TIME: {clock}   DAY {CurrentDay()}\n" +
                $"SHIFT: {Bar(shiftProgress, 16)} {shiftProgress * 100f:F0}%\n" +
                $"ERRORS: <color={(errors > 0 ? HexRed : HexGreen)}>{Pips(errors, maxErrors)} {errors}/{maxErrors}</color>\n" +
                $"GENERATOR: {(generatorDown ? "<color=#ff5544>DOWN — REPAIR NOW</color>" : "ONLINE")}\n" +
                $"CELL FEEDING: {(feedingDue ? $"<color={HexAmber}>DUE ({taskManager.FeedingTask.FedCount}/{taskManager.FeedingTask.CellCount})</color>" : "NORMAL")}\n" +
                $"SECURITY DOOR: {(doorOpen ? "<color=#ff5544>OPEN — BREACH RISK</color>" : "CLOSED")}\n" +
                $"STAFF INSIDE: {insideCount}\n" +
                "EQUIPMENT: SHOTGUN " + EquipmentPercent(ItemType.Shotgun) + "  UV " + EquipmentPercent(ItemType.UVDetector) + "\n" +
                $"TOKENS: {tokens}\n\n" +
                $"<color={HexDim}>Check every card against the roster. Scan with UV when in doubt. End the shift at 09:00 at the booth exit door.</color>";
        }

        /// <summary>
        /// Condition is 100 − wear%, so absent usage data reads 100%.
        /// </summary>
        private static string EquipmentPercent(ItemType type)
        {
            ItemUsageManager usage = ItemUsageManager.Instance;
            float wear = usage != null ? usage.WearOf(type) : 0f;
            return $"{Mathf.RoundToInt((1f - wear) * 100f)}%";
        }

        /// <summary>
        /// Rounds t × width and clamps, so out-of-range progress still fits: t = 0.5 at width 16
        /// gives 8 blocks and 8 dots, and t = 1.2 gives 16 blocks.
        /// </summary>
        private static string Bar(float t, int width)
        {
            int filled = Mathf.Clamp(Mathf.RoundToInt(t * width), 0, width);
            return "[" + new string('█', filled) + new string('·', width - filled) + "]";
        }

        /// <summary>
        /// Fills one square per error up to max, so values above max show every square filled, e.g.
        /// (1, 3) gives ■□□.
        /// </summary>
        private static string Pips(int value, int max)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < max; i++)
            {
                sb.Append(i < value ? '■' : '□');
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns day 1 when GameManager or its DayManager is null; every day label and the e-mail
        /// lookup use this.
        /// </summary>
        private static int CurrentDay()
        {
            return GameManager.Instance != null && GameManager.Instance.DayManager != null
                ? GameManager.Instance.DayManager.CurrentDay
                : 1;
        }

        // ---------------- Audio ----------------

        private void EnsureAudioSource()
        {
            // Reuses an existing AudioSource as it is configured; only a source added here gets
            // playOnAwake off and a half-3D blend.
            terminalAudioSource = GetComponent<AudioSource>();
            if (terminalAudioSource == null)
            {
                terminalAudioSource = gameObject.AddComponent<AudioSource>();
                terminalAudioSource.playOnAwake = false;
                terminalAudioSource.spatialBlend = 0.5f;
            }

            // Soft 35ms sine blip with a linear fade-out.
            const int sampleRate = 44100;
            // 1543 samples at 44100 Hz is about 35 ms, or about 31.5 cycles of the 900 Hz tone.
            // The amplitude starts at 0.35 and falls linearly to zero.
            int sampleCount = 1543;
            float[] samples = new float[sampleCount];
            for (int i = 0; i < sampleCount; i++)
            {
                float t = i / (float)sampleRate;
                samples[i] = Mathf.Sin(2f * Mathf.PI * 900f * t) * (1f - i / (float)sampleCount) * 0.35f;
            }

            // A mono clip created at runtime, so OnDestroy frees it.
            proceduralKeyClickClip = AudioClip.Create("CRT_KeyBlip", sampleCount, 1, sampleRate, false);
            proceduralKeyClickClip.SetData(samples, 0);
        }

        private void PlayClickSound()
        {
            // Skipped when muted in the inspector or before Awake has built the clip.
            if (!playKeyClickAudio || terminalAudioSource == null || proceduralKeyClickClip == null)
            {
                return;
            }

            terminalAudioSource.PlayOneShot(proceduralKeyClickClip, keyClickVolume);
        }

        // ------------------------------------------------------------------
        // UI factory helpers
        // ------------------------------------------------------------------

        private static GameObject CreateUIObject(string name, Transform parent)
        {
            // Passing false to SetParent keeps the new object's local values, so it is laid out
            // relative to its parent instead of holding a world pose.
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go;
        }

        private static void Stretch(RectTransform rt)
        {
            // Fills the parent exactly, with no margins.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }

        /// <summary>Places a rect by normalized anchors (0..1 of the parent).</summary>
        private static void Place(RectTransform rt, float x0, float y0, float x1, float y1)
        {
            rt.anchorMin = new Vector2(x0, y0);
            rt.anchorMax = new Vector2(x1, y1);
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }

        private Text CreateText(string name, Transform parent, int size, Color color, TextAnchor alignment)
        {
            // Shared text defaults: the built-in font, rich text on, horizontal wrapping, vertical
            // truncation and no raycast target.
            GameObject go = CreateUIObject(name, parent);
            Text text = go.AddComponent<Text>();
            text.font = terminalFont;
            text.fontSize = size;
            text.color = color;
            text.alignment = alignment;
            text.supportRichText = true;
            text.horizontalOverflow = HorizontalWrapMode.Wrap;
            text.verticalOverflow = VerticalWrapMode.Truncate;
            text.raycastTarget = false;
            return text;
        }

        private TermButton CreateButton(string name, Transform parent, string label, int size, Vector2 anchorMin, Vector2 anchorMax, Action onClick)
        {
            // Adding the button to the buttons list is what makes it clickable and focusable; its
            // background is not a raycast target. The first ApplyButtonVisual runs with default
            // flags, so callers that set Transparent or Selected afterwards rely on a later
            // recolour.
            GameObject go = CreateUIObject(name, parent);
            RectTransform rt = go.GetComponent<RectTransform>();
            Place(rt, anchorMin.x, anchorMin.y, anchorMax.x, anchorMax.y);

            Image background = go.AddComponent<Image>();
            background.raycastTarget = false;

            Text text = CreateText("Label", go.transform, size, phosphorGreen, TextAnchor.MiddleCenter);
            Stretch(text.rectTransform);
            text.text = label;

            TermButton button = new TermButton
            {
                Rect = rt,
                Background = background,
                Label = text,
                OnClick = onClick,
                LabelColor = phosphorGreen
            };

            buttons.Add(button);
            ApplyButtonVisual(button);
            return button;
        }
    }
}
