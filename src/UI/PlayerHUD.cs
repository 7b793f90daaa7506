/*
 * Draws the first-person gameplay HUD with IMGUI, polling other singletons and player components
 * for its data instead of keeping scene UI objects. Update binds item events, ticks the subtitle
 * and notice timers and calls UpdateScreenEffects, which finds the player components and eases the
 * fade and flash values that OnGUI reads later in the frame. OnGUI first draws the full-screen
 * effects in real pixels. It then sets a uniform scale matrix so HUD elements are laid out in a
 * virtual space 1080 units tall whose width follows the aspect ratio, and restores the matrix
 * before the scanlines. Textures are built in Awake and released in OnDestroy, and each text
 * helper mutates one shared GUIStyle before it draws.
 */
using UnityEngine;
using System.Collections.Generic;
using Project.Core;
using Project.Data;
using Project.Player;
using Project.Inventory;

namespace Project.UI
{
    /// <summary>
    /// Programmatic first-person gameplay HUD drawn with IMGUI, no Canvas required.
    /// All drawing is scaled against a 1080px reference height.
    /// </summary>
    [DisallowMultipleComponent]
    public class PlayerHUD : MonoBehaviour
    {
        /// <summary>
        /// OnGUI divides Screen.height by this to get the scale, so on a 1440-pixel screen the
        /// scale is 1.333 and a virtual y of 1080 lands on the bottom edge.
        /// </summary>
        private const float ReferenceHeight = 1080f;
        /// <summary>
        /// Inset in virtual units for the clock, strike lamps and token labels; DrawItemTip also
        /// uses it as the height of its row.
        /// </summary>
        private const float EdgeMargin = 34f;
        /// <summary>
        /// Seconds the name-and-controls tip stays up after the selection changes; DrawItemTip
        /// fades it over the final second by clamping the timer to 0..1.
        /// </summary>
        private const float ItemTipSeconds = 3.5f;

        [Header("Crosshair Settings")]
        [SerializeField] private bool showCrosshair = true;
        /// <summary>
        /// Measured in virtual units, so the scale matrix grows the dot with screen height.
        /// </summary>
        [SerializeField] private float crosshairDotSize = 4f;
        /// <summary>
        /// The idle dot uses this colour; the interact colour replaces it, together with corner
        /// brackets, while the interaction component reports a target.
        /// </summary>
        [SerializeField] private Color normalCrosshairColor = new Color(0.9f, 0.9f, 0.85f, 0.55f);
        [SerializeField] private Color interactCrosshairColor = new Color(0.95f, 0.92f, 0.75f, 0.95f);

        [Header("Retro Atmosphere")]
        [SerializeField] private bool enableRetroScanlines = true;

        /// <summary>
        /// Set by the first instance to wake; any later copy destroys its whole GameObject in
        /// Awake.
        /// </summary>
        public static PlayerHUD Instance { get; private set; }
        /// <summary>
        /// Runtime toggle that DrawRetroScanlines reads on each OnGUI pass.
        /// </summary>
        public bool EnableRetroScanlines { get => enableRetroScanlines; set => enableRetroScanlines = value; }

        [Header("HUD Styling")]
        [SerializeField] private Color inkColor = new Color(0.9f, 0.88f, 0.78f, 1f);
        [SerializeField] private Color dimInkColor = new Color(0.62f, 0.6f, 0.52f, 1f);
        [SerializeField] private Color amberWarning = new Color(1f, 0.72f, 0.2f, 1f);
        [SerializeField] private Color dangerColor = new Color(0.95f, 0.2f, 0.15f, 1f);
        [SerializeField] private Color uvColor = new Color(0.72f, 0.42f, 1f, 1f);

        /// <summary>
        /// Found lazily by FindReferences and possibly null; each drawing path that needs one of
        /// these returns early or falls back when it is missing.
        /// </summary>
        private Player.PlayerInteraction playerInteraction;
        private Player.PlayerHealth playerHealth;
        private Player.PlayerUVScanner uvScanner;
        /// <summary>
        /// Unity's shared built-in white texture, tinted through GUI.color for every flat fill;
        /// OnDestroy leaves it alone because this component does not own it.
        /// </summary>
        private Texture2D whiteTex;
        /// <summary>
        /// Textures this component creates in CreateTextures and must destroy in OnDestroy.
        /// </summary>
        private Texture2D scanlineTex;
        private Texture2D softVignetteTex;
        // Round lamps for the strike counter.
        private Texture2D lampTex;
        private Texture2D lampGlowTex;
        /// <summary>
        /// Items with no entry here are drawn as their name in text inside the slot.
        /// </summary>
        private readonly Dictionary<ItemType, Texture2D> itemIcons = new Dictionary<ItemType, Texture2D>();

        /// <summary>
        /// Fade and flash levels in 0..1, eased in UpdateScreenEffects with unscaled time so they
        /// keep moving while Time.timeScale is zero.
        /// </summary>
        private float uvOverlayBlend;
        private float damageFlash;
        private float jumpscareFlash;
        /// <summary>
        /// -1 means no reading yet, so the first sample only sets the baseline and cannot trigger a
        /// damage flash.
        /// </summary>
        private float lastKnownHealth = -1f;
        private float healthAlpha;
        private float staminaAlpha;
        private FirstPersonController playerController;

        private float itemTipTimer;
        private ItemDataSO lastSelectedItem;
        /// <summary>
        /// Strike count from the previous frame; a rise sets strikeFlash to 1, which then decays
        /// over two seconds.
        /// </summary>
        private int lastStrikes;
        private float strikeFlash;

        /// <summary>
        /// Created in the first OnGUI pass because GUI.skin is only readable inside OnGUI; Label,
        /// MeasureWidth and DrawPrompt overwrite its size, weight, alignment and colour on each
        /// call.
        /// </summary>
        private GUIStyle textStyle;
        /// <summary>
        /// The ItemUsageManager currently subscribed to, kept so BindItemEvents can detach from an
        /// old instance when the singleton changes.
        /// </summary>
        private ItemUsageManager boundUsage;
        private string subtitleSpeaker = string.Empty;
        private string subtitleLine = string.Empty;
        /// <summary>
        /// Both timers count down in Update with scaled Time.deltaTime, so they freeze while
        /// Time.timeScale is zero, unlike the eased effects.
        /// </summary>
        private float subtitleTimer;
        /// <summary>
        /// Top-right notice text; save events, load events and ShowNotice all write here, so a
        /// newer notice replaces an older one.
        /// </summary>
        private string activeSaveToast = string.Empty;
        private float saveToastTimer;

        private void Awake()
        {
            // A duplicate removes its entire GameObject, not just this component, so any other
            // components on that object go with it.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            // Building textures here means they exist before the first OnGUI call.
            CreateTextures();
        }

        private void Start()
        {
            // Runs after the Awake calls of scene objects, so the singletons have set their
            // Instance; save and load toasts bind only here and are not retried later.
            FindReferences();
            BindSaveEvents();
        }

        private void BindSaveEvents()
        {
            if (Save.SaveManager.Instance != null)
            {
                Save.SaveManager.Instance.OnGameSaved += HandleSaveEvent;
                Save.SaveManager.Instance.OnGameLoaded += HandleLoadEvent;
            }
        }

        /// <summary>
        /// Replaces any current subtitle and gives it five seconds; DrawSubtitle fades it out over
        /// the last of them.
        /// </summary>
        public void ShowSubtitle(string speaker, string line)
        {
            subtitleSpeaker = speaker;
            subtitleLine = line;
            subtitleTimer = 5f;
        }

        private void DrawSubtitle(float width)
        {
            // An empty line hides the subtitle even when a speaker name and time remain.
            if (subtitleTimer <= 0f || string.IsNullOrEmpty(subtitleLine))
            {
                return;
            }

            // A timer of 0.4 gives alpha 0.4, while anything above 1 is fully opaque, so the fade
            // covers only the final second.
            float alpha = Mathf.Clamp01(subtitleTimer);

            // Above the inventory bar, clear of the crosshair.
            float y = 780f;
            Label(new Rect(0f, y, width, 30f), subtitleSpeaker, 22, new Color(0.86f, 0.75f, 0.52f, alpha), TextAnchor.MiddleCenter);
            // Wrapping is switched on just for the line and then reset, because every other label
            // shares textStyle and expects single-line text.
            textStyle.wordWrap = true;
            // The line is boxed into the middle 60% of the width and wraps within 70 units below
            // the speaker.
            Label(new Rect(width * 0.2f, y + 30f, width * 0.6f, 70f), subtitleLine, 24, new Color(inkColor.r, inkColor.g, inkColor.b, alpha), TextAnchor.UpperCenter);
            textStyle.wordWrap = false;
        }

        /// <summary>
        /// Shares the save-toast slot but gives four seconds, against three for save and load
        /// events.
        /// </summary>
        public void ShowNotice(string message)
        {
            activeSaveToast = message;
            saveToastTimer = 4f;
        }

        private void BindItemEvents()
        {
            // Called every frame from Update; it does nothing when already bound to the current
            // singleton or when none exists, so a manager that appears later or is replaced still
            // gets bound.
            if (boundUsage == ItemUsageManager.Instance || ItemUsageManager.Instance == null)
            {
                return;
            }

            if (boundUsage != null)
            {
                // Detaching first stops HandleItemBroken from being called by both the old and new
                // managers.
                boundUsage.OnItemBroken -= HandleItemBroken;
            }

            boundUsage = ItemUsageManager.Instance;
            boundUsage.OnItemBroken += HandleItemBroken;
        }

        private void HandleItemBroken(ItemType type)
        {
            // Any broken type other than Shotgun gets the UV detector message.
            ShowNotice(type == ItemType.Shotgun
                ? "THE SHOTGUN FELL APART"
                : "THE UV DETECTOR BURNED OUT");
        }

        private void HandleSaveEvent()
        {
            activeSaveToast = "PROGRESS SAVED";
            saveToastTimer = 3f;
        }

        private void HandleLoadEvent(Save.SaveData data)
        {
            // The loaded save's currentDay is shown as the night number.
            activeSaveToast = $"NIGHT {data.currentDay} RESTORED";
            saveToastTimer = 3f;
        }

        private void Update()
        {
            BindItemEvents();
            // Effects are eased before the timers tick, and OnGUI reads the results later in the
            // same frame.
            UpdateScreenEffects();

            if (subtitleTimer > 0f)
            {
                subtitleTimer -= Time.deltaTime;
            }

            if (saveToastTimer > 0f)
            {
                saveToastTimer -= Time.deltaTime;
                if (saveToastTimer <= 0f)
                {
                    // Clearing the text once time runs out empties the slot until the next notice
                    // sets both text and timer.
                    activeSaveToast = string.Empty;
                }
            }
        }

        /// <summary>
        /// Each lookup runs only while its field is null, so the scene search stops once found.
        /// Because destroyed Unity objects compare equal to null and this runs every frame from
        /// UpdateScreenEffects, a player that spawns late or is replaced is picked up again.
        /// </summary>
        private void FindReferences()
        {
            if (playerInteraction == null)
            {
                playerInteraction = FindFirstObjectByType<PlayerInteraction>();
            }

            if (playerHealth == null)
            {
                playerHealth = FindFirstObjectByType<PlayerHealth>();
            }

            if (uvScanner == null)
            {
                uvScanner = FindFirstObjectByType<PlayerUVScanner>();
            }

            if (playerController == null)
            {
                // FindAnyObjectByType does not promise which instance it returns when several
                // exist, unlike the FindFirstObjectByType lookups above.
                playerController = FindAnyObjectByType<FirstPersonController>();
            }
        }

        private void UpdateScreenEffects()
        {
            // Unscaled delta keeps flashes and fades moving when Time.timeScale is zero.
            float delta = Time.unscaledDeltaTime;
            FindReferences();

            float targetBlend = uvScanner != null && uvScanner.IsScanning ? 1f : 0f;
            // At 4 per second, the UV glow fades fully in or out in 0.25 seconds.
            uvOverlayBlend = Mathf.MoveTowards(uvOverlayBlend, targetBlend, delta * 4f);

            if (playerHealth != null)
            {
                // A drop of more than 0.01 since the last frame counts as a hit, and the -1 start
                // value skips the first frame.
                if (lastKnownHealth >= 0f && playerHealth.CurrentHealth < lastKnownHealth - 0.01f)
                {
                    // Example: with max 100, health falling from 100 to 80 gives hitFraction 0.2,
                    // so the flash rises by 0.55 + 0.3 = 0.85 before the 0..1 clamp; Max(1, ...)
                    // avoids dividing by a zero maximum.
                    float hitFraction = (lastKnownHealth - playerHealth.CurrentHealth) / Mathf.Max(1f, playerHealth.MaxHealth);
                    damageFlash = Mathf.Clamp01(damageFlash + 0.55f + hitFraction * 1.5f);
                }

                lastKnownHealth = playerHealth.CurrentHealth;
                // Being more than half a point below max counts as injured; the vitals then fade
                // in or out at 2.5 per second, taking 0.4 seconds.
                bool isInjured = playerHealth.CurrentHealth < playerHealth.MaxHealth - 0.5f;
                healthAlpha = Mathf.MoveTowards(healthAlpha, isInjured ? 1f : 0f, delta * 2.5f);
            }

            if (playerController != null)
            {
                // Stamina is treated as a 0..1 fraction, as DrawStamina clamps it; the bar fades
                // in at 6 per second (about 0.17 s) and lingers as it fades out at 1.4 per second
                // (about 0.7 s).
                bool showStamina = playerController.IsSprinting || playerController.Stamina < 0.995f;
                staminaAlpha = Mathf.MoveTowards(staminaAlpha, showStamina ? 1f : 0f, delta * (showStamina ? 6f : 1.4f));
            }

            // From full strength, damageFlash decays in about 0.63 seconds and jumpscareFlash in
            // about 0.38 seconds.
            damageFlash = Mathf.MoveTowards(damageFlash, 0f, delta * 1.6f);
            jumpscareFlash = Mathf.MoveTowards(jumpscareFlash, 0f, delta * 2.6f);

            // Item pick-up gets a brief name + controls tip above the inventory bar.
            ItemDataSO selected = InventoryManager.Instance != null ? InventoryManager.Instance.SelectedItem : null;
            // Any change, including a switch to no selection, restarts the timer; DrawItemTip
            // returns on null, so only real selections show a tip.
            if (selected != lastSelectedItem)
            {
                lastSelectedItem = selected;
                itemTipTimer = ItemTipSeconds;
            }

            if (itemTipTimer > 0f)
            {
                // The timer may go below zero; DrawItemTip clamps it before use.
                itemTipTimer -= delta;
            }

            // A fresh system error strike pulses the counter bright red once.
            int strikes = ErrorManager.Instance != null ? ErrorManager.Instance.CurrentErrors : 0;
            // Only a rise triggers the pulse; a falling count, such as a reset, just updates the
            // baseline.
            if (strikes > lastStrikes)
            {
                strikeFlash = 1f;
            }

            lastStrikes = strikes;
            // At 0.5 per second, the pulse takes two seconds to fade from full.
            strikeFlash = Mathf.MoveTowards(strikeFlash, 0f, delta * 0.5f);
        }

        private void CreateTextures()
        {
            whiteTex = Texture2D.whiteTexture;
            CreateScanlineTexture();

            softVignetteTex = CreateSoftVignetteTexture(128);
            // The lamp disc is opaque out to 0.82 of the half-width and clear by 0.95; the glow
            // falls off smoothly from the centre to the edge.
            lampTex = CreateDiscTexture(32, 0.82f, 0.95f);
            lampGlowTex = CreateDiscTexture(64, 0f, 1f);
            BuildItemIcons();
        }

        /// <summary>
        /// Hand-drawn 16x16 pixel icons for each inventory item, magnified with point filtering.
        /// </summary>
        private void BuildItemIcons()
        {
            // Each art block needs rows of equal length, and any character other than '#' becomes
            // transparent.
            itemIcons[ItemType.Shotgun] = IconFromArt(
                "................",
                "................",
                "................",
                "................",
                "##############..",
                "###############.",
                "..#..#####.#####",
                ".......###..####",
                "..........#..###",
                "...........#.###",
                "..............##",
                "................",
                "................",
                "................",
                "................",
                "................");

            itemIcons[ItemType.Ammo] = IconFromArt( // a column of shells
                "................",
                "...###....###...",
                "...###....###...",
                "...###....###...",
                "...###....###...",
                "...###....###...",
                "...###....###...",
                "...###....###...",
                "...###....###...",
                "..#####..#####..",
                "..#...#..#...#..",
                "..#####..#####..",
                "..#####..#####..",
                "................",
                "................",
                "................");

            itemIcons[ItemType.GeneratorTool] = IconFromArt( // wrench
                "................",
                "..........##.##.",
                ".........###.##.",
                ".........#######",
                ".........#######",
                "........#######.",
                ".......#######..",
                "......####......",
                ".....####.......",
                "....####........",
                "...####.........",
                "..####..........",
                ".####...........",
                ".###............",
                "..#.............",
                "................");

            itemIcons[ItemType.Food] = IconFromArt( // can of beans
                "................",
                ".....######.....",
                "...##########...",
                "..############..",
                ".######..######.",
                ".#####.##.#####.",
                ".#####.##.#####.",
                ".######..######.",
                "..############..",
                "...##########...",
                ".....######.##..",
                "............###.",
                "............####",
                ".............##.",
                "................",
                "................");

            itemIcons[ItemType.UVDetector] = IconFromArt( // pistol with an indicator lamp
                "................",
                "................",
                "................",
                "............###.",
                "...........#####",
                "##########.#####",
                "################",
                "################",
                "##########.#####",
                "...........#####",
                "............###.",
                "................",
                "................",
                "................",
                "................",
                "................");
        }

        /// <summary>Rows are top-to-bottom, '#' ink, '.' clear. Point filtering keeps it crisp.</summary>
        private static Texture2D IconFromArt(params string[] rows)
        {
            // Width is taken from the first row only, so every row must be at least that long, and
            // at least one row is required.
            int h = rows.Length;
            int w = rows[0].Length;
            Texture2D texture = new Texture2D(w, h, TextureFormat.RGBA32, false);
            texture.filterMode = FilterMode.Point;
            texture.wrapMode = TextureWrapMode.Clamp;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // Texture2D rows start at the bottom, so art row 0 is written to texel row h -
                    // 1 to keep the picture upright.
                    texture.SetPixel(x, h - 1 - y, rows[y][x] == '#' ? Color.white : Color.clear);
                }
            }

            // Apply uploads the SetPixel changes to the GPU; without it the texture would draw its
            // initial contents.
            texture.Apply();
            return texture;
        }

        private static Texture2D CreateSoftVignetteTexture(int size)
        {
            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Bilinear;

            Color[] pixels = new Color[size * size];
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Maps each texel centre into -1..1; for size 128, x = 0 gives -0.992 and x =
                    // 127 gives 0.992.
                    float nx = ((x + 0.5f) / size) * 2f - 1f;
                    float ny = ((y + 0.5f) / size) * 2f - 1f;
                    // The cube root of summed cubes is a p = 3 norm, so contours are rounded
                    // squares rather than circles and the falloff follows the rectangle's edges
                    // more closely.
                    float length = Mathf.Pow(Mathf.Pow(Mathf.Abs(nx), 3f) + Mathf.Pow(Mathf.Abs(ny), 3f), 1f / 3f);
                    // Alpha is zero inside a norm of 0.55 and full beyond 1.05, and squaring it
                    // keeps the middle of the ring faint. Example: norm 0.8 gives InverseLerp 0.5
                    // and SmoothStep 0.5, which is stored as alpha 0.25.
                    float alpha = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.55f, 1.05f, length));
                    pixels[y * size + x] = new Color(1f, 1f, 1f, alpha * alpha);
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            return texture;
        }

        private static Texture2D CreateDiscTexture(int size, float inner, float outer)
        {
            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            texture.wrapMode = TextureWrapMode.Clamp;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float nx = ((x + 0.5f) / size) * 2f - 1f;
                    float ny = ((y + 0.5f) / size) * 2f - 1f;
                    float distance = new Vector2(nx, ny).magnitude;
                    // Alpha is 1 inside the inner radius and 0 beyond the outer radius, with a
                    // smooth blend between; corner texels past radius 1 are always clear.
                    float alpha = 1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(inner, outer, distance));
                    texture.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                }
            }

            texture.Apply();
            return texture;
        }

        private void CreateScanlineTexture()
        {
            // One texel wide and four tall with a single dark texel; Repeat wrapping and point
            // filtering tile it into a sharp one-in-four line pattern.
            scanlineTex = new Texture2D(1, 4, TextureFormat.RGBA32, false);
            scanlineTex.filterMode = FilterMode.Point;
            scanlineTex.wrapMode = TextureWrapMode.Repeat;
            scanlineTex.SetPixel(0, 0, new Color(0f, 0f, 0f, 0f));
            scanlineTex.SetPixel(0, 1, new Color(0f, 0f, 0f, 0f));
            scanlineTex.SetPixel(0, 2, new Color(0f, 0f, 0f, 0f));
            scanlineTex.SetPixel(0, 3, new Color(0f, 0f, 0f, 0.65f));
            scanlineTex.Apply();
        }

        /// <summary>
        /// Frees only the textures this component created, including every icon in the dictionary.
        /// </summary>
        private void OnDestroy()
        {
            if (softVignetteTex != null) Destroy(softVignetteTex);
            if (scanlineTex != null) Destroy(scanlineTex);
            if (lampTex != null) Destroy(lampTex);
            if (lampGlowTex != null) Destroy(lampGlowTex);
            foreach (Texture2D icon in itemIcons.Values)
            {
                if (icon != null)
                {
                    Destroy(icon);
                }
            }
        }

        private void OnGUI()
        {
            // An open cutscene, terminal, ID inspection, pause, report, ending or dialogue hides
            // the whole HUD, including the damage, UV and scanline overlays.
            if (GameManager.IsCutscene) return;
            if (Interaction.SecurityTerminal.IsAnyAccessing) return;
            if (Interaction.IDCardPhysical.IsAnyInspecting) return;
            if (GameManager.Instance != null && GameManager.Instance.CurrentState == GameState.Paused) return;
            if (ShiftReportUI.Instance != null && ShiftReportUI.Instance.IsReportVisible) return;
            if (Campaign.CampaignEndingUI.Instance != null && Campaign.CampaignEndingUI.Instance.IsEndingVisible) return;
            if (Scientist.ScientistDialogueUI.IsOpen) return;

            if (textStyle == null)
            {
                textStyle = new GUIStyle(GUI.skin.label)
                {
                    font = RetroUI.HudFont,
                    richText = true,
                    wordWrap = false,
                    clipping = TextClipping.Overflow
                };
            }

            // These three cover the real screen in pixel coordinates, so they run before the scale
            // matrix is set.
            DrawJumpscare();
            DrawDamageOverlay();
            DrawUVGlow();

            // Example: 2560x1440 gives scale 1.333 and a virtual width of 1920, while 1280x1024
            // gives scale 0.948 and a virtual width of about 1350, so layout centres on width
            // rather than assuming 1920.
            float scale = Screen.height / ReferenceHeight;
            Matrix4x4 previousMatrix = GUI.matrix;
            GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));
            float width = Screen.width / scale;

            DrawCrosshairAndPrompt(width);
            DrawSubtitle(width);
            DrawUVReadout(width);
            DrawClock();
            DrawStrikesAndTokens(width);
            DrawSaveToast(width);
            DrawInventoryBar(width);
            DrawVitals();
            DrawStamina();

            // The matrix and tint are restored before the scanlines, so those cover the real
            // screen with one dark row per four pixels.
            GUI.matrix = previousMatrix;
            GUI.color = Color.white;
            DrawRetroScanlines();
        }

        /// <summary>Label with a dark drop-shadow — the single readability rule of this HUD.</summary>
        private void Label(Rect rect, string text, int size, Color color, TextAnchor anchor, bool bold = false)
        {
            textStyle.fontSize = size;
            textStyle.alignment = anchor;
            textStyle.fontStyle = bold ? FontStyle.Bold : FontStyle.Normal;
            // The shadow uses plain text because a rich-text colour tag would otherwise override
            // the black shadow colour.
            string shadowText = StripRichText(text);
            // Shadow alpha follows the text alpha, so a fading label's shadow fades with it.
            textStyle.normal.textColor = new Color(0f, 0f, 0f, 0.85f * color.a);
            GUI.Label(new Rect(rect.x + 2f, rect.y + 2f, rect.width, rect.height), shadowText, textStyle);
            textStyle.normal.textColor = color;
            GUI.Label(rect, text, textStyle);
        }

        /// <summary>Width the box needs for <paramref name="text"/> at this size.</summary>
        private float MeasureWidth(string text, int size, bool bold)
        {
            textStyle.fontSize = size;
            textStyle.fontStyle = bold ? FontStyle.Bold : FontStyle.Normal;
            // Measures the stripped text so tags add no width; the changed size and weight stay on
            // the style until the next Label overwrites them.
            return textStyle.CalcSize(new GUIContent(StripRichText(text))).x;
        }

        /// <summary>
        /// Removes rich-text tags so shadows and measurements use the plain text.
        /// </summary>
        private static string StripRichText(string text)
        {
            // Text with no '<' is returned unchanged, null included. Otherwise every '<' starts
            // skipping until the next '>', whether or not it forms a real tag, so "<b>5</b> T"
            // becomes "5 T".
            if (string.IsNullOrEmpty(text) || text.IndexOf('<') < 0)
            {
                return text;
            }

            System.Text.StringBuilder builder = new System.Text.StringBuilder(text.Length);
            bool inTag = false;
            foreach (char c in text)
            {
                if (c == '<') { inTag = true; continue; }
                if (c == '>') { inTag = false; continue; }
                if (!inTag) builder.Append(c);
            }

            return builder.ToString();
        }

        private void Fill(Rect rect, Color color)
        {
            // Resetting GUI.color afterwards keeps later texture draws untinted.
            GUI.color = color;
            GUI.DrawTexture(rect, whiteTex);
            GUI.color = Color.white;
        }

        /// <summary>Four clinical corner brackets instead of full frames.</summary>
        private void CornerBrackets(Rect r, float length, float thickness, Color color)
        {
            // Each corner is an L of two bars; for a 26-unit box with 7-unit bars, a 12-unit gap
            // stays open in the middle of each edge.
            GUI.color = color;
            // Top-left
            GUI.DrawTexture(new Rect(r.x, r.y, length, thickness), whiteTex);
            GUI.DrawTexture(new Rect(r.x, r.y, thickness, length), whiteTex);
            // Top-right
            GUI.DrawTexture(new Rect(r.xMax - length, r.y, length, thickness), whiteTex);
            GUI.DrawTexture(new Rect(r.xMax - thickness, r.y, thickness, length), whiteTex);
            // Bottom-left
            GUI.DrawTexture(new Rect(r.x, r.yMax - thickness, length, thickness), whiteTex);
            GUI.DrawTexture(new Rect(r.x, r.yMax - length, thickness, length), whiteTex);
            // Bottom-right
            GUI.DrawTexture(new Rect(r.xMax - length, r.yMax - thickness, length, thickness), whiteTex);
            GUI.DrawTexture(new Rect(r.xMax - thickness, r.yMax - length, thickness, length), whiteTex);
            GUI.color = Color.white;
        }

        public void FlashJumpscare()
        {
            // Sets the flash to full strength, and UpdateScreenEffects decays it from there.
            jumpscareFlash = 1f;
        }

        private void DrawJumpscare()
        {
            if (jumpscareFlash <= 0.001f)
            {
                return;
            }

            Rect fullscreen = new Rect(0f, 0f, Screen.width, Screen.height);
            // Even and odd frames alternate a pale wash and a dark red wash, so the flash flickers
            // at the frame rate while both scale with the remaining strength.
            GUI.color = (Time.frameCount & 1) == 0
                ? new Color(0.85f, 0.8f, 0.75f, jumpscareFlash * 0.3f)
                : new Color(0.3f, 0f, 0f, jumpscareFlash * 0.55f);
            GUI.DrawTexture(fullscreen, whiteTex);

            // Seeding with the frame count gives new bands each frame but keeps them identical
            // when OnGUI runs several times within one frame for layout and repaint events.
            System.Random random = new System.Random(Time.frameCount);
            for (int i = 0; i < 7; i++)
            {
                float y = (float)random.NextDouble() * Screen.height;
                // Bands are 3 pixels plus up to 3.5% of screen height, so up to about 41 pixels
                // tall on a 1080-pixel screen.
                float height = 3f + (float)random.NextDouble() * Screen.height * 0.035f;
                GUI.color = new Color(0f, 0f, 0f, jumpscareFlash * 0.75f);
                GUI.DrawTexture(new Rect(0f, y, Screen.width, height), whiteTex);
            }

            GUI.color = Color.white;
        }

        private void DrawDamageOverlay()
        {
            if (playerHealth == null)
            {
                return;
            }

            // Injury is the missing fraction of health, so 25 of 100 gives 0.75.
            float injury = Mathf.Clamp01(1f - playerHealth.CurrentHealth / Mathf.Max(1f, playerHealth.MaxHealth));
            if (injury <= 0.001f && damageFlash <= 0.001f)
            {
                return;
            }

            // The pulse ranges from 0.7 to 1.0, and its rate rises from 4 to 9 radians per second
            // as injury grows.
            float pulse = 0.85f + 0.15f * Mathf.Sin(Time.time * Mathf.Lerp(4f, 9f, injury));
            Rect fullscreen = new Rect(0f, 0f, Screen.width, Screen.height);

            // Example: injury 0.5 with no flash gives at most 0.25 × 0.45 ≈ 0.11 alpha for the
            // flat wash, and a fresh hit adds up to 0.45 more.
            float flatAlpha = Mathf.Clamp01(damageFlash * 0.45f + injury * injury * 0.45f * pulse);
            GUI.color = new Color(0.7f, 0f, 0f, flatAlpha);
            GUI.DrawTexture(fullscreen, whiteTex);

            if (softVignetteTex != null)
            {
                // Drawn oversized so only the outer ring reaches the screen; the scale runs from
                // 1.9 when unhurt to 1 at zero health, pulling the red edge inward.
                float scale = Mathf.Lerp(1.9f, 1f, injury);
                Rect oversized = new Rect(
                    (Screen.width - Screen.width * scale) * 0.5f,
                    (Screen.height - Screen.height * scale) * 0.5f,
                    Screen.width * scale,
                    Screen.height * scale);

                // A second, weaker full-screen pass keeps a faint red edge even while the
                // oversized one is pushed mostly off-screen.
                float vignetteAlpha = Mathf.Clamp01((injury * 1.1f + damageFlash * 0.5f) * pulse);
                GUI.color = new Color(0.55f, 0f, 0f, vignetteAlpha);
                GUI.DrawTexture(oversized, softVignetteTex);
                GUI.color = new Color(0.55f, 0f, 0f, vignetteAlpha * 0.6f);
                GUI.DrawTexture(fullscreen, softVignetteTex);
            }

            GUI.color = Color.white;
        }

        private void DrawUVGlow()
        {
            if (uvOverlayBlend <= 0.001f || softVignetteTex == null)
            {
                return;
            }

            float breathing = 0.9f + 0.1f * Mathf.Sin(Time.time * 2.2f);
            // The ring is 1.18 times the screen, so the tint sits just inside the edges; breathing
            // varies it between 0.8 and 1 of its peak alpha.
            Rect ringRect = new Rect(
                (Screen.width - Screen.width * 1.18f) * 0.5f,
                (Screen.height - Screen.height * 1.18f) * 0.5f,
                Screen.width * 1.18f,
                Screen.height * 1.18f);

            GUI.color = new Color(0.55f, 0.1f, 1f, 0.38f * uvOverlayBlend * breathing);
            GUI.DrawTexture(ringRect, softVignetteTex);
            GUI.color = Color.white;
        }

        private void DrawRetroScanlines()
        {
            if (!enableRetroScanlines || scanlineTex == null) return;
            GUI.color = new Color(0.02f, 0.04f, 0.02f, 0.12f); // Faint scanlines
            GUI.DrawTextureWithTexCoords(
                new Rect(0f, 0f, Screen.width, Screen.height),
                scanlineTex,
                new Rect(0f, 0f, 1f, Screen.height / 4f));
            GUI.color = Color.white;
        }

        private void DrawCrosshairAndPrompt(float width)
        {
            if (!showCrosshair)
            {
                return;
            }

            float cx = width * 0.5f;
            // Half the reference height, so under the scale matrix the crosshair sits at the
            // screen centre.
            float cy = 540f;

            bool hasTarget = playerInteraction != null && playerInteraction.HasInteractableTarget;
            string prompt = playerInteraction != null ? playerInteraction.CurrentPrompt : string.Empty;

            if (hasTarget)
            {
                CornerBrackets(new Rect(cx - 13f, cy - 13f, 26f, 26f), 7f, 2f, interactCrosshairColor);
                Fill(new Rect(cx - 2f, cy - 2f, 4f, 4f), interactCrosshairColor);
            }
            else
            {
                float size = crosshairDotSize;
                Fill(new Rect(cx - size * 0.5f, cy - size * 0.5f, size, size), normalCrosshairColor);
            }

            if (!string.IsNullOrEmpty(prompt))
            {
                // The prompt is centred 46 units below the crosshair.
                DrawPrompt(cx, cy + 46f, prompt);
            }
        }

        private void DrawPrompt(float cx, float y, string prompt)
        {
            // Split the key hint off so the bare label centres and a keycap stands beside it.
            string key = null;
            string label = prompt;
            // Only these two exact prefixes are split; any other prompt shows whole with no
            // keycap. Example: "Hold E - Open" gives the key "HOLD " plus the interact key name
            // and the label "Open".
            if (prompt.StartsWith("E - "))
            {
                key = Core.GameInput.InteractKey;
                label = prompt.Substring(4);
            }
            else if (prompt.StartsWith("Hold E - "))
            {
                key = "HOLD " + Core.GameInput.InteractKey;
                label = prompt.Substring(9);
            }

            label = Core.GameInput.Prompt(label);

            // Example: a 200-wide label with a key measuring 30 gives keyW 52, gap 14 and total
            // 266, so the group starts 133 units left of centre.
            float labelW = MeasureWidth(label, 24, false);
            float keyW = key != null ? MeasureWidth(key, 20, true) + 22f : 0f;
            float gap = key != null ? 14f : 0f;
            float totalW = keyW + gap + labelW;
            float x0 = cx - totalW * 0.5f;

            // Backing plate so the prompt holds against bright scenery.
            Fill(new Rect(x0 - 16f, y, totalW + 32f, 38f), new Color(0f, 0f, 0f, 0.38f));

            if (key != null)
            {
                // The keycap is a light plate with a darker 3-unit strip along its bottom; its
                // text is dark and bold and drawn without the Label shadow.
                Rect keyRect = new Rect(x0, y + 3f, keyW, 32f);
                Fill(keyRect, inkColor);
                Fill(new Rect(keyRect.x, keyRect.yMax - 3f, keyRect.width, 3f), new Color(0.35f, 0.33f, 0.27f, 1f));
                textStyle.fontSize = 20;
                textStyle.fontStyle = FontStyle.Bold;
                textStyle.alignment = TextAnchor.MiddleCenter;
                textStyle.normal.textColor = new Color(0.06f, 0.06f, 0.05f);
                GUI.Label(new Rect(keyRect.x, keyRect.y - 1f, keyRect.width, keyRect.height), key, textStyle);
            }

            Label(new Rect(x0 + keyW + gap, y, labelW + 4f, 38f), label, 24, inkColor, TextAnchor.MiddleLeft);
        }

        private void DrawUVReadout(float width)
        {
            // Shown only while scanning and after the glow has started to fade in; a detected
            // trace switches to a larger, bold, strobing line.
            if (uvOverlayBlend <= 0.01f || uvScanner == null || !uvScanner.IsScanning)
            {
                return;
            }

            Rect row = new Rect(0f, 636f, width, 30f);
            if (uvScanner.HasDetectedTrace)
            {
                // The strobe alpha swings between 0.4 and 1.0 at 10 radians per second.
                float strobe = 0.7f + 0.3f * Mathf.Sin(Time.time * 10f);
                Label(row, "UV REACTION — BIOLOGICAL TRACE", 24,
                    new Color(0.45f, 1f, 0.55f, strobe), TextAnchor.MiddleCenter, true);
            }
            else
            {
                Label(row, "UV SCANNING", 20,
                    new Color(uvColor.r, uvColor.g, uvColor.b, 0.8f), TextAnchor.MiddleCenter);
            }
        }

        private void DrawClock()
        {
            // Missing managers fall back to night 1 and "--:--", so the clock area is still drawn.
            int day = GameManager.Instance != null && GameManager.Instance.DayManager != null
                ? GameManager.Instance.DayManager.CurrentDay : 1;
            string time = TimeManager.Instance != null ? TimeManager.Instance.FormattedTime : "--:--";

            Label(new Rect(EdgeMargin, 26f, 220f, 52f), time, 44, inkColor, TextAnchor.MiddleLeft, true);
            Label(new Rect(EdgeMargin + 2f, 76f, 220f, 26f), $"NIGHT {day}", 20, dimInkColor, TextAnchor.MiddleLeft);
        }

        private void DrawStrikesAndTokens(float width)
        {
            int strikes = ErrorManager.Instance != null ? ErrorManager.Instance.CurrentErrors : 0;
            // Without an ErrorManager, three unlit lamps are shown with zero strikes.
            int maxStrikes = ErrorManager.Instance != null ? ErrorManager.Instance.MaxErrorCapacity : 3;

            // Strike lamps run right-to-left so lamp 1 is always the leftmost of the stack.
            float lampX = width - EdgeMargin - 24f;
            // Lamp i lights when i < strikes, so with 2 of 3 strikes the two leftmost lamps glow
            // and the rightmost stays dark; lamps sit 36 units apart.
            for (int i = maxStrikes - 1; i >= 0; i--)
            {
                Rect lamp = new Rect(lampX, EdgeMargin, 24f, 24f);
                if (i < strikes)
                {
                    // Struck on: a breathing red glow — brightens hard when a new strike lands.
                    float glow = 0.45f + 0.2f * Mathf.Sin(Time.time * 3f + i) + strikeFlash * 0.35f;
                    GUI.color = new Color(1f, 0.1f, 0.05f, Mathf.Clamp01(glow));
                    // The 56-unit glow disc is centred on the 24-unit lamp by the 16-unit offset
                    // on each side.
                    GUI.DrawTexture(new Rect(lamp.x - 16f, lamp.y - 16f, 56f, 56f), lampGlowTex);
                    GUI.color = new Color(1f, 0.22f, 0.15f, 1f);
                    GUI.DrawTexture(lamp, lampTex);
                }
                else
                {
                    // An unlit lamp gets a 28-unit dark rim behind a dim red disc.
                    GUI.color = new Color(0f, 0f, 0f, 0.6f);
                    GUI.DrawTexture(new Rect(lamp.x - 2f, lamp.y - 2f, 28f, 28f), lampTex);
                    GUI.color = new Color(0.24f, 0.08f, 0.07f, 1f);
                    GUI.DrawTexture(lamp, lampTex);
                }

                GUI.color = Color.white;
                lampX -= 36f;
            }

            // The right-aligned label ends 12 units left of the leftmost lamp, whatever the lamp
            // count.
            Label(new Rect(width - EdgeMargin - 300f - maxStrikes * 36f, 32f, 300f, 28f), "STRIKES", 18,
                dimInkColor, TextAnchor.MiddleRight);

            int tokens = EconomyManager.Instance != null ? EconomyManager.Instance.CurrentTokens : 0;
            Label(new Rect(width - EdgeMargin - 300f, 68f, 300f, 34f), $"{tokens} T", 28, amberWarning, TextAnchor.MiddleRight, true);
            DrawTokenGain(width);
        }

        /// <summary>Fleeting "+N T" · reason beneath the balance, driven by EconomyManager's gain beat.</summary>
        private void DrawTokenGain(float width)
        {
            EconomyManager economy = EconomyManager.Instance;
            // A zero last amount hides the line entirely; otherwise visibility depends on
            // EarnedNotificationTimer.
            if (economy == null || economy.LastEarnedAmount == 0)
            {
                return;
            }

            int amount = economy.LastEarnedAmount;
            // Losses use a red tone and show without a plus sign, since the minus comes from the
            // number itself.
            Color tone = amount > 0 ? amberWarning : new Color(1f, 0.32f, 0.26f);
            float timer = economy.EarnedNotificationTimer;
            float fade = Mathf.Clamp01(timer); // fades out over the final second
            // Measured against a 4-second start, slide runs from 0 to 1 over the first 0.3
            // seconds; timer 3.85 gives 0.5, so the text sits 7 units low and half faded in.
            float slide = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((4f - timer) / 0.3f));

            float y = 100f + (1f - slide) * 14f;
            Label(new Rect(width - EdgeMargin - 300f, y, 300f, 30f),
                $"{(amount > 0 ? "+" : string.Empty)}{amount} T", 24, new Color(tone.r, tone.g, tone.b, fade * slide), TextAnchor.MiddleRight, true);
            // The reason line is 600 wide and right-aligned, so long reasons grow leftward under
            // the balance.
            Label(new Rect(width - EdgeMargin - 600f, y + 28f, 600f, 24f),
                economy.LastEarnedReason, 17, new Color(dimInkColor.r, dimInkColor.g, dimInkColor.b, fade * slide), TextAnchor.MiddleRight);
        }

        private void DrawSaveToast(float width)
        {
            if (saveToastTimer <= 0f || string.IsNullOrEmpty(activeSaveToast))
            {
                return;
            }

            // The toast fades over its final second, like the subtitle.
            float alpha = Mathf.Clamp01(saveToastTimer);
            Label(new Rect(width - EdgeMargin - 400f, 160f, 400f, 28f), activeSaveToast, 18,
                new Color(inkColor.r, inkColor.g, inkColor.b, alpha), TextAnchor.MiddleRight);
        }

        private void DrawInventoryBar(float width)
        {
            InventoryManager inv = InventoryManager.Instance;
            if (inv == null)
            {
                return;
            }

            int slotCount = inv.MaxSlots;
            int selectedIndex = inv.SelectedSlotIndex;
            IReadOnlyList<InventorySlot> slots = inv.Slots;

            float slotSize = 84f;
            float slotGap = 10f;
            // Example: 5 slots give 5 × 84 + 4 × 10 = 460 units, which startX centres on the
            // virtual width.
            float totalWidth = slotCount * slotSize + (slotCount - 1) * slotGap;
            float startX = (width - totalWidth) * 0.5f;
            float baselineY = 968f;

            DrawItemTip(width, baselineY - 44f, inv.SelectedItem);

            for (int i = 0; i < slotCount; i++)
            {
                bool isSelected = i == selectedIndex;
                // The selected slot is raised 8 units above the others.
                float y = isSelected ? baselineY - 8f : baselineY;
                Rect slot = new Rect(startX + i * (slotSize + slotGap), y, slotSize, slotSize);
                // Indices past the end of Slots, and null slots, draw as empty cards.
                ItemDataSO item = i < slots.Count && slots[i] != null ? slots[i].ItemData : null;

                Fill(slot, isSelected
                    ? new Color(0.05f, 0.05f, 0.04f, 0.62f)
                    : new Color(0f, 0f, 0f, item != null ? 0.42f : 0.22f));
                CornerBrackets(slot, isSelected ? 16f : 10f, isSelected ? 3f : 2f,
                    isSelected ? inkColor : new Color(dimInkColor.r, dimInkColor.g, dimInkColor.b, item != null ? 0.75f : 0.35f));

                Label(new Rect(slot.x + 8f, slot.y + 4f, 24f, 22f), (i + 1).ToString(), 17,
                    isSelected ? inkColor : new Color(dimInkColor.r, dimInkColor.g, dimInkColor.b, 0.7f), TextAnchor.MiddleLeft);

                if (item != null)
                {
                    Color itemColor = isSelected ? inkColor : new Color(inkColor.r * 0.8f, inkColor.g * 0.8f, inkColor.b * 0.8f, 0.9f);
                    if (item.ItemType == ItemType.UVDetector)
                    {
                        itemColor = uvColor;
                    }

                    // The icon fills a 52-unit square inset 16 units, nudged up 2 so it clears the
                    // pips at the bottom.
                    Rect iconRect = new Rect(slot.x + 16f, slot.y + 16f - 2f, slotSize - 32f, slotSize - 32f);

                    // A black copy offset by 2 units gives the icon the same drop shadow as the
                    // text labels.
                    if (itemIcons.TryGetValue(item.ItemType, out Texture2D icon) && icon != null)
                    {
                        GUI.color = new Color(0f, 0f, 0f, 0.8f);
                        GUI.DrawTexture(new Rect(iconRect.x + 2f, iconRect.y + 2f, iconRect.width, iconRect.height), icon);
                        GUI.color = itemColor;
                        GUI.DrawTexture(iconRect, icon);
                        GUI.color = Color.white;
                    }
                    else
                    {
                        Label(iconRect, item.ItemName, 15, itemColor, TextAnchor.MiddleCenter);
                    }

                    // The slot index is passed because tool uses are tracked per slot.
                    DrawUsagePips(slot, item, i);
                }
            }
        }

        /// <summary>
        /// Shotgun rounds, the condition bars, and the food / tool remaining gauges.
        /// Pips sit along the card's bottom edge so they clear the centred icon art.
        /// </summary>
        private void DrawUsagePips(Rect slot, ItemDataSO item, int slotIndex)
        {
            ItemUsageManager usage = ItemUsageManager.Instance;
            if (usage == null)
            {
                return;
            }

            // Condition shows as a thin bar on the slot's right edge for the shotgun and UV detector.
            if (item.ItemType == ItemType.Shotgun || item.ItemType == ItemType.UVDetector)
            {
                // Condition is used as a 0..1 fraction: 0.45 fills 45% of the bar in amber, and
                // 0.2 or less turns it red.
                float condition = item.ItemType == ItemType.Shotgun ? usage.ShotgunCondition : usage.UVCondition;
                Color conditionColor = condition > 0.5f ? new Color(inkColor.r, inkColor.g, inkColor.b, 0.7f)
                    : condition > 0.2f ? amberWarning : dangerColor;
                Rect barRect = new Rect(slot.xMax - 12f, slot.y + 8f, 4f, slot.height - 16f);
                Fill(barRect, new Color(0.25f, 0.24f, 0.2f, 0.75f));
                float fillHeight = barRect.height * condition;
                Fill(new Rect(barRect.x, barRect.yMax - fillHeight, barRect.width, fillHeight), conditionColor);
            }

            int current;
            int max;
            switch (item.ItemType)
            {
                case ItemType.Shotgun:
                    current = usage.CurrentShotgunAmmo;
                    max = usage.MaxShotgunAmmo;
                    break;
                case ItemType.Food:
                    current = usage.FoodRationsInCrate;
                    max = usage.MaxFoodRations;
                    break;
                case ItemType.GeneratorTool:
                    current = usage.ToolUsesInSlot(slotIndex);
                    max = usage.MaxToolUses;
                    break;
                default:
                    // Any other type, the UV detector included, gets only the condition bar and no
                    // pips.
                    return;
            }

            float pipW = 12f;
            float pipGap = 4f;
            // Example: max 4 gives 4 × 12 + 3 × 4 = 60 units, so the strip starts 12 units in from
            // the slot's left edge.
            float stripW = max * pipW + (max - 1) * pipGap;
            float x = slot.x + (slot.width - stripW) * 0.5f;
            float y = slot.yMax - 5f - 7f;
            // Example: 1 of 3 gives 0.33, at or below 0.34, so amber; zero is red; Max(1, max)
            // avoids dividing by zero.
            Color pipColor = current <= 0 ? dangerColor
                : (float)current / Mathf.Max(1, max) <= 0.34f ? amberWarning
                : inkColor;

            // A max of zero or less draws no pips.
            for (int p = 0; p < max; p++)
            {
                Fill(new Rect(x + p * (pipW + pipGap), y, pipW, 5f),
                    p < current ? pipColor : new Color(0.25f, 0.24f, 0.2f, 0.75f));
            }
        }

        private void DrawItemTip(float width, float y, ItemDataSO item)
        {
            if (item == null)
            {
                return;
            }

            if (item.ItemType == ItemType.Shotgun && ItemUsageManager.Instance != null
                && !ItemUsageManager.Instance.CanFireShotgun)
            {
                // An empty shotgun keeps its reload hint pinned on screen.
                float pulse = 0.65f + 0.35f * Mathf.Sin(Time.time * 6f);
                Label(new Rect(0f, y, width, EdgeMargin), "EMPTY — [" + Core.GameInput.Hint("R", Core.GameInput.PadButton.North) + "] RELOAD", 22,
                    new Color(dangerColor.r, dangerColor.g, dangerColor.b, pulse), TextAnchor.MiddleCenter, true);
                return;
            }

            // Once the timer passes zero the normal tip disappears, while the empty-shotgun hint
            // above stays up regardless.
            float alpha = Mathf.Clamp01(itemTipTimer);
            if (alpha <= 0f)
            {
                return;
            }

            string controls;
            switch (item.ItemType)
            {
                case ItemType.Shotgun:
                    controls = "[" + Core.GameInput.Hint("LMB", Core.GameInput.PadButton.RightTrigger) + "] Fire   [" + Core.GameInput.Hint("R", Core.GameInput.PadButton.North) + "] Reload";
                    break;
                case ItemType.UVDetector:
                    controls = "[" + Core.GameInput.Hint("RMB", Core.GameInput.PadButton.LeftTrigger) + "] Scan";
                    break;
                default:
                    controls = string.Empty;
                    break;
            }

            string drop = "[" + Core.GameInput.Hint("G", Core.GameInput.PadButton.DpadDown) + "] Drop";
            // Item types with no listed controls show just the upper-cased name and the drop hint.
            string tip = string.IsNullOrEmpty(controls)
                ? item.ItemName.ToUpperInvariant() + "    " + drop
                : item.ItemName.ToUpperInvariant() + "    " + controls + "   " + drop;
            Label(new Rect(0f, y, width, EdgeMargin), tip, 20, new Color(inkColor.r, inkColor.g, inkColor.b, alpha), TextAnchor.MiddleCenter);
        }

        private void DrawVitals()
        {
            if (playerHealth == null || healthAlpha <= 0.01f)
            {
                return;
            }

            // Example: 50 of 100 gives 0.5, which is amber and INJURED, and lights segments 0 to 4
            // because 4.5 / 10 = 0.45 is within 0.5.
            float percentage = Mathf.Clamp01(playerHealth.CurrentHealth / Mathf.Max(1f, playerHealth.MaxHealth));
            Color color = percentage > 0.6f ? inkColor : percentage > 0.3f ? amberWarning : dangerColor;
            color.a = healthAlpha;

            float x = EdgeMargin;
            // Near the bottom of the 1080-unit layout, below the inventory baseline.
            float y = 1034f;

            string status = percentage > 0.3f ? "INJURED" : "CRITICAL";
            Label(new Rect(x, y - 30f, 300f, 26f), status, 20, color, TextAnchor.MiddleLeft, true);

            int segments = 10;
            for (int i = 0; i < segments; i++)
            {
                // A segment lights when its midpoint falls within the fraction, so the bar rounds
                // to the nearest tenth.
                bool lit = (i + 0.5f) / segments <= percentage;
                Rect seg = new Rect(x + i * 28f, y, 24f, 12f);
                Fill(seg, lit ? color : new Color(0f, 0f, 0f, 0.55f * healthAlpha));
            }
        }

        // Stamina pips: ink normally, amber when low, red when exhausted.
        // Sits above the health bar while that one is showing.
        private void DrawStamina()
        {
            if (playerController == null || staminaAlpha <= 0.01f)
            {
                return;
            }

            float percentage = Mathf.Clamp01(playerController.Stamina);
            bool exhausted = playerController.IsStaminaExhausted;
            Color tone = exhausted ? dangerColor : percentage < 0.30f ? amberWarning : inkColor;
            tone.a = staminaAlpha * 0.9f;

            float x = EdgeMargin;
            // Example: with healthAlpha 0.5 the bar sits at 1012, halfway through its 58-unit
            // climb.
            float y = 1041f - Mathf.Lerp(0f, 58f, healthAlpha);

            string status = exhausted ? "EXHAUSTED" : "STAMINA";
            Color dimInk = exhausted ? tone : new Color(dimInkColor.r, dimInkColor.g, dimInkColor.b, staminaAlpha * 0.85f);
            // The label turns bold and takes the warning tone only when exhausted.
            Label(new Rect(x, y - 22f, 300f, 20f), status, 15, dimInk, TextAnchor.MiddleLeft, exhausted);

            int segments = 20;
            for (int i = 0; i < segments; i++)
            {
                // Twenty segments each stand for 5%, again lit by their midpoint.
                bool lit = (i + 0.5f) / segments <= percentage;
                Rect seg = new Rect(x + i * 14f, y, 12f, 5f);
                Fill(seg, lit ? tone : new Color(0f, 0f, 0f, 0.5f * staminaAlpha));
            }
        }
    }
}
