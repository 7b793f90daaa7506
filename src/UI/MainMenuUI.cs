/*
 * Builds and runs a terminal-style main menu drawn on an in-world monitor, or as a screen overlay
 * when no monitor anchor is set, creating every canvas, text, texture and sound in code from
 * Awake. Update drives one state machine on unscaled time: a boot text crawl, then the main,
 * settings and confirm pages, then an entering transition that moves the camera into the screen,
 * fades to black and loads the gameplay scene. Camera intro and sway, the occasional window
 * figure, the clock, the scrolling scanlines and the title flicker run every frame alongside it.
 * Save state and settings are read and written through SaveManager and GameSettings.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Project.Core;
using Project.Save;
using Project.Tutorial;

namespace Project.UI
{
    /// <summary>
    /// Monitör üzerindeki terminal ana menüsü. Tüm bileşenler KOD İLE kurulur.
    /// Sahneye yalnızca bu bileşen konur; gerisi çalışma anında üretilir.
    ///
    /// Açılışta kamera geriden monitöre yaklaşır. Ekranda tarama çizgileri, vinyet ve başlık
    /// titremesi bulunur. Koyu ekranda önce OUTPOST 44 boot yazısı, ardından menü gelir.
    /// Her şey zaman ölçeksiz çalışır. Seçimler: CONTINUE / NEW SHIFT / SETTINGS / QUIT.
    /// </summary>
    [DisallowMultipleComponent]
    public class MainMenuUI : MonoBehaviour
    {
        /// <summary>
        /// Lines revealed one at a time by UpdateBoot. The empty entry shows as a blank line, and
        /// the color tag relies on rich text in the boot Text.
        /// </summary>
        static readonly string[] BootLines =
        {
            "SEC-OS 3.2 BIOS (C) 1997 OUTPOST SYSTEMS",
            "MEMORY TEST 640K ............. OK",
            "SECURITY NETWORK ............. CONNECTED",
            "PERSONNEL DATABASE ........... READY",
            "CELL MONITORING .............. <color=#ffcc44>3 ACTIVE</color>",
            "",
            "NIGHT SHIFT OFFICER LOGIN",
        };

        /// <summary>
        /// Fixed layout height in canvas units. Width is derived from the canvasSize aspect, so
        /// font sizes and Place fractions keep the same look whatever physical size the screen has.
        /// </summary>
        const float LayoutHeight = 359f;

        [Header("Game")]
        [SerializeField] string gameTitle = "SHADOW SHIFT";
        [SerializeField] string subtitle = "OUTPOST 44 // NIGHT SHIFT SECURITY OFFICER";
        [Tooltip("Oyun sahnesinin adı (Build Settings'te olmalı).")]
        [SerializeField] string gameplaySceneName = "TestScene";

        [Header("Monitor Screen")]
        [Tooltip("Monitör ekranı yüzeyi. Forward monitörün içine bakar. Boşsa menü ekranın ortasında çizilir.")]
        [SerializeField] Transform screenAnchor;
        [SerializeField] Vector2 canvasSize = new Vector2(718.8331f, 537.1834f);
        [Tooltip("Dünya metresi / canvas birimi.")]
        [SerializeField] float canvasScale = 0.000507f;

        [Header("Camera")]
        [SerializeField] Camera menuCamera;
        [SerializeField] float introDuration = 2.6f;
        [Tooltip("Açılışta kameranın dinlenme noktasından ne kadar geriden başladığı (m).")]
        [SerializeField] float introPullback = 0.9f;
        [SerializeField] float swayDegrees = 0.6f;
        [SerializeField] float enterDuration = 1.2f;
        [Tooltip("Menü kamerasının sahnedeki FOV'una çarpan. Küçük değer monitörü büyütür, yazılar okunur olur.")]
        [Range(0.5f, 1f)]
        [SerializeField] float menuFovScale = 0.85f;

        [Header("Ambience")]
        [Tooltip("Arada bir camın ardında beliren karaltı (isteğe bağlı).")]
        [SerializeField] GameObject windowFigure;
        /// <summary>
        /// Seconds the figure stays hidden between appearances. x is the minimum and y the maximum
        /// passed to Random.Range.
        /// </summary>
        [SerializeField] Vector2 figureIntervalRange = new Vector2(18f, 40f);
        [SerializeField] float figureVisibleSeconds = 1.4f;

        [Header("Palette")]
        [SerializeField] Color screenBackground = new Color(0.012f, 0.04f, 0.018f, 1f);
        [SerializeField] Color phosphor = new Color(0.4f, 1f, 0.55f, 1f);
        [SerializeField] Color dimPhosphor = new Color(0.17f, 0.5f, 0.25f, 1f);
        [SerializeField] Color amber = new Color(1f, 0.8f, 0.3f, 1f);

        /// <summary>
        /// The default value is Boot, so a fresh component starts in the boot crawl without any
        /// explicit assignment.
        /// </summary>
        enum MenuState { Boot, Main, Settings, ConfirmNewRun, Entering }

        MenuState state;
        RetroMenu menu;
        Font font;

        // UI references
        Canvas screenCanvas;
        Text bootText, titleText, subtitleText, messageText, clockText, footerText;
        GameObject menuGroup;
        RawImage scanlines;
        Image fadeImage;
        /// <summary>
        /// Textures created at runtime are not freed with the GameObject, so they are kept here and
        /// destroyed in OnDestroy.
        /// </summary>
        readonly List<Texture2D> generatedTextures = new List<Texture2D>();

        // state
        float bootTimer;
        /// <summary>
        /// Count of BootLines currently joined into bootText. Once it reaches BootLines.Length the
        /// menu appears.
        /// </summary>
        int bootLinesShown;
        float introTimer;
        float enterTimer;
        bool continueRun;
        float figureTimer;

        /// <summary>
        /// Camera pose captured in Awake. The intro and sway in UpdateCamera are computed as
        /// offsets from it each frame rather than accumulated.
        /// </summary>
        Vector3 restPosition;
        Quaternion restRotation;
        float restFov;
        /// <summary>
        /// Pose at the moment BeginEnter was called, including any intro offset or sway, so the
        /// enter move starts exactly where the camera was.
        /// </summary>
        Vector3 enterFromPos;
        Quaternion enterFromRot;

        AudioSource audioSource;
        AudioClip blipClip, confirmClip;

        /// <summary>
        /// True only while this component is enabled. UpdateEntering disables the component just
        /// before loading the scene, which clears it.
        /// </summary>
        public static bool IsOpen { get; private set; }

        /// <summary>
        /// Menu timing runs on unscaled time anyway; resetting timeScale here keeps the scene
        /// loaded from the menu from inheriting a paused scale.
        /// </summary>
        void OnEnable()
        {
            IsOpen = true;
            Time.timeScale = 1f; // defensive: never start gameplay paused
        }

        void OnDisable()
        {
            IsOpen = false;
        }

        /// <summary>
        /// The order matters here. The camera fallback must be set before BuildScreenCanvas, which
        /// assigns it as the world-space canvas camera. The audio clips must exist before the menu
        /// callbacks can fire. fadeImage must exist before the first Update writes its color.
        /// </summary>
        void Awake()
        {
            font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            if (menuCamera == null)
                menuCamera = Camera.main;

            // Separate from the looping hum source added in SetupAmbientHum, so one-shot blips
            // never replace the hum clip.
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.spatialBlend = 0f; // screen UI — no 3D rolloff
            blipClip = RetroUI.CreateBlip("MenuBlip", 1200f, 0.03f, 0.3f);
            confirmClip = RetroUI.CreateBlip("MenuConfirm", 700f, 0.12f, 0.35f);
            SetupAmbientHum();

            RetroUI.EnsureEventSystem();
            BuildScreenCanvas();
            BuildFadeCanvas();

            if (menuCamera != null)
            {
                restPosition = menuCamera.transform.position;
                restRotation = menuCamera.transform.rotation;
                // The FOV scale is applied once. restFov is the scaled value, which is also the
                // start point of the zoom in UpdateEntering. Example: a scene FOV of 60 with scale
                // 0.85 gives 51.
                restFov = menuCamera.fieldOfView * menuFovScale;
                menuCamera.fieldOfView = restFov;
            }

            if (windowFigure != null)
                windowFigure.SetActive(false);

            // The first figure appearance is scheduled 18 to 40 seconds out with the default
            // range.
            figureTimer = Random.Range(figureIntervalRange.x, figureIntervalRange.y);
        }

        /// <summary>
        /// Covers the scanline and vignette textures registered in BuildScreenCanvas.
        /// </summary>
        void OnDestroy()
        {
            foreach (var tex in generatedTextures)
                if (tex != null) Destroy(tex);
        }

        void Update()
        {
            // Unscaled delta is used, so the menu animates even if timeScale is changed elsewhere
            // while it is open.
            float dt = Time.unscaledDeltaTime;

            UpdateCamera(dt);
            UpdateFigure(dt);
            UpdateScreenEffects();

            // Ambient updates above run in every state. Only input handling and the boot or enter
            // timers depend on the state.
            switch (state)
            {
                case MenuState.Boot:
                    UpdateBoot(dt);
                    break;
                case MenuState.Main:
                case MenuState.Settings:
                case MenuState.ConfirmNewRun:
                    menu.HandleKeyboard();
                    // The back key only leaves Settings or the confirm page. Unlike the BACK item,
                    // it does not call GameSettings.Save; settings are saved later by BeginEnter
                    // or Quit.
                    if (GameInput.BackPressed && state != MenuState.Main)
                        ShowMain();
                    break;
                case MenuState.Entering:
                    UpdateEntering(dt);
                    break;
            }
        }

        void BuildScreenCanvas()
        {
            var rootGO = new GameObject("MainMenu_Screen");
            screenCanvas = rootGO.AddComponent<Canvas>();
            RectTransform rootRT = rootGO.GetComponent<RectTransform>();
            // Example with the default size 718.8331 x 537.1834: the width becomes 359 × 1.3381 ≈
            // 480.4, so the layout is about 480 × 359 units.
            Vector2 layoutSize = new Vector2(LayoutHeight * canvasSize.x / Mathf.Max(1f, canvasSize.y), LayoutHeight);
            // Rescales so that 359 layout units cover the same physical height as canvasSize.y ×
            // canvasScale. Default: 0.000507 × 537.18 / 359 ≈ 0.000759 m per unit, giving a screen
            // about 0.272 m tall and 0.364 m wide.
            float worldScale = canvasScale * canvasSize.y / LayoutHeight;

            Transform menuParent;
            if (screenAnchor != null)
            {
                // The canvas is parented with local values kept and then scaled inversely to the
                // anchor's lossy scale. The result is the intended world size even if the monitor
                // mesh is scaled. The 0.0001 floor avoids division by zero on a flattened anchor.
                rootGO.transform.SetParent(screenAnchor, false);
                screenCanvas.renderMode = RenderMode.WorldSpace;
                screenCanvas.worldCamera = menuCamera;
                rootGO.AddComponent<CanvasScaler>().dynamicPixelsPerUnit = 1f;
                rootRT.sizeDelta = layoutSize;
                Vector3 anchorScale = screenAnchor.lossyScale;
                rootGO.transform.localScale = new Vector3(
                    worldScale / Mathf.Max(0.0001f, anchorScale.x),
                    worldScale / Mathf.Max(0.0001f, anchorScale.y),
                    worldScale / Mathf.Max(0.0001f, anchorScale.z));
                menuParent = rootGO.transform;
            }
            else
            {
                // No monitor anchor: draw the same menu on screen (handy for testing in the main scene).
                screenCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
                screenCanvas.sortingOrder = 100;
                var scaler = rootGO.AddComponent<CanvasScaler>();
                // Matching height against a 1080 reference makes the overlay monitor keep its size
                // relative to screen height on any aspect ratio.
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                scaler.referenceResolution = new Vector2(1920f, 1080f);
                scaler.matchWidthOrHeight = 1f;

                var fill = RetroUI.CreateImage("Backdrop", rootGO.transform, Color.black);
                fill.rectTransform.anchorMax = Vector2.one;
                RetroUI.Stretch(fill.transform as RectTransform);

                var monitor = RetroUI.CreateUIObject("Monitor", rootGO.transform);
                RectTransform mrt = monitor.GetComponent<RectTransform>();
                mrt.anchorMin = mrt.anchorMax = new Vector2(0.5f, 0.5f);
                mrt.sizeDelta = layoutSize;
                // Scales the 359-unit layout to 1.5 × canvasSize.y reference pixels. With defaults
                // that is a factor of about 2.245, giving a monitor about 806 px tall at 1080p.
                monitor.transform.localScale = Vector3.one * (canvasSize.y * 1.5f / LayoutHeight);
                menuParent = monitor.transform;
            }

            // Without a GraphicRaycaster, mouse clicks would not reach the menu items in either
            // render mode.
            rootGO.AddComponent<GraphicRaycaster>();

            // Created first so it is the bottom sibling. Later siblings draw over it, which puts
            // the scanline and vignette overlays on top of every text.
            RetroUI.Stretch(RetroUI.CreateImage("Background", menuParent, screenBackground).rectTransform);

            // Midpoint between the dim and bright phosphor colors. It is used for the header,
            // clock, subtitle, footer and unselected items.
            Color dimText = Color.Lerp(dimPhosphor, phosphor, 0.5f);
            Text header = CreateBoldText("Header", menuParent, 13, dimText, TextAnchor.MiddleLeft);
            RetroUI.Place(header.rectTransform, 0.04f, 0.92f, 0.7f, 0.98f);
            header.text = "OUTPOST 44 // SEC-OS 3.2";

            clockText = CreateBoldText("Clock", menuParent, 13, dimText, TextAnchor.MiddleRight);
            RetroUI.Place(clockText.rectTransform, 0.6f, 0.92f, 0.96f, 0.98f);

            RetroUI.Place(RetroUI.CreateImage("HeaderLine", menuParent, dimPhosphor).rectTransform,
                          0.04f, 0.912f, 0.96f, 0.918f);

            bootText = CreateBoldText("Boot", menuParent, 15, phosphor, TextAnchor.UpperLeft);
            RetroUI.Place(bootText.rectTransform, 0.06f, 0.1f, 0.96f, 0.89f);

            menuGroup = RetroUI.CreateUIObject("MenuGroup", menuParent);
            RetroUI.Stretch(menuGroup.GetComponent<RectTransform>());

            titleText = CreateBoldText("Title", menuGroup.transform, 40, phosphor, TextAnchor.MiddleLeft);
            RetroUI.Place(titleText.rectTransform, 0.07f, 0.72f, 0.96f, 0.89f);
            titleText.text = gameTitle;
            var titleShadow = titleText.gameObject.AddComponent<Shadow>();
            titleShadow.effectColor = new Color(0.1f, 0.5f, 0.2f, 0.6f);
            titleShadow.effectDistance = new Vector2(2f, -2f);

            subtitleText = CreateBoldText("Subtitle", menuGroup.transform, 14, dimText, TextAnchor.UpperLeft);
            RetroUI.Place(subtitleText.rectTransform, 0.075f, 0.63f, 0.96f, 0.71f);
            subtitleText.text = subtitle;

            messageText = CreateBoldText("Message", menuGroup.transform, 15, amber, TextAnchor.UpperLeft);
            RetroUI.Place(messageText.rectTransform, 0.075f, 0.53f, 0.96f, 0.62f);

            GameObject list = RetroUI.CreateUIObject("List", menuGroup.transform);
            RetroUI.Place(list.GetComponent<RectTransform>(), 0.07f, 0.09f, 0.93f, 0.52f);
            var layout = list.AddComponent<VerticalLayoutGroup>();
            layout.childAlignment = TextAnchor.UpperLeft;
            layout.childControlHeight = true;
            layout.childControlWidth = true;
            layout.childForceExpandHeight = false;
            layout.childForceExpandWidth = true;
            layout.spacing = 0f;

            // The list object's VerticalLayoutGroup stacks the items that RetroMenu adds. The
            // sounds are tied to navigation and confirmation here, so the page builders only
            // supply labels and actions.
            menu = new RetroMenu(list.transform, font, 24)
            {
                NormalColor = dimText,
                SelectedColor = Color.Lerp(phosphor, Color.white, 0.45f),
                DisabledColor = new Color(0.1f, 0.25f, 0.13f),
                ItemFontStyle = FontStyle.Bold,
                OnNavigate = () => audioSource.PlayOneShot(blipClip),
                OnConfirm = () => audioSource.PlayOneShot(confirmClip),
            };

            footerText = CreateBoldText("Footer", menuParent, 12, dimText, TextAnchor.MiddleLeft);
            RetroUI.Place(footerText.rectTransform, 0.04f, 0.02f, 0.96f, 0.08f);
            footerText.text = "[W/S] SELECT    [ENTER] CONFIRM    [MOUSE] CLICK";

            var scanTexture = RetroUI.CreateScanlineTexture(0.18f);
            generatedTextures.Add(scanTexture);
            scanlines = RetroUI.CreateUIObject("Scanlines", menuParent).AddComponent<RawImage>();
            RetroUI.Stretch(scanlines.rectTransform);
            scanlines.texture = scanTexture;
            // The uvRect spans LayoutHeight / 3 ≈ 119.7 texture heights vertically, so the
            // scanline pattern tiles across the screen. UpdateScreenEffects scrolls only its y
            // offset.
            scanlines.uvRect = new Rect(0f, 0f, 1f, LayoutHeight / 3f);
            // Both overlays ignore raycasts so clicks pass through to the menu items beneath them.
            scanlines.raycastTarget = false;

            var vignetteTexture = RetroUI.CreateVignetteTexture(64, 48, 0.6f);
            generatedTextures.Add(vignetteTexture);
            var vignette = RetroUI.CreateUIObject("Vignette", menuParent).AddComponent<RawImage>();
            RetroUI.Stretch(vignette.rectTransform);
            vignette.texture = vignetteTexture;
            vignette.raycastTarget = false;

            // Only the boot text is visible at first. UpdateBoot reveals the menu group and footer
            // once the crawl finishes.
            menuGroup.SetActive(false);
            footerText.enabled = false;
        }

        /// <summary>
        /// Every text on this menu goes through here so all of them share the builtin font and a
        /// bold style.
        /// </summary>
        Text CreateBoldText(string name, Transform parent, int size, Color color, TextAnchor alignment)
        {
            var text = RetroUI.CreateText(name, parent, font, size, color, alignment);
            text.fontStyle = FontStyle.Bold;
            return text;
        }

        void BuildFadeCanvas()
        {
            var go = new GameObject("MainMenu_Fade");
            go.transform.SetParent(transform, false);
            var canvas = go.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Sorted above the overlay menu's order of 100, so the black fade covers both the
            // world-space and the overlay variants. It starts fully black; UpdateCamera fades it
            // in.
            canvas.sortingOrder = 1000;
            fadeImage = RetroUI.CreateImage("Fade", go.transform, Color.black);
            RetroUI.Stretch(fadeImage.rectTransform);
        }

        /// Low monitor hum + faint static from a small procedural loop.
        void SetupAmbientHum()
        {
            // 44100 samples at the 22050 Hz rate used below make a two-second loop. The 60 Hz and
            // 120 Hz tones complete 120 and 240 whole cycles in it, so those tones wrap without a
            // click.
            int sampleCount = 44100;
            var samples = new float[sampleCount];
            float noise = 0f;
            for (int i = 0; i < sampleCount; i++)
            {
                float t = i / (float)22050;
                // Moving 5% toward a fresh random value each sample smooths the white noise into a
                // softer rumble. Because it is a blend of values in [-1, 1], it stays in that
                // range, so the peak sample is at most 0.05 + 0.025 + 0.04 = 0.115.
                noise = Mathf.Lerp(noise, Random.value * 2f - 1f, 0.05f);
                samples[i] = Mathf.Sin(2f * Mathf.PI * 60f * t) * 0.05f
                          + Mathf.Sin(2f * Mathf.PI * 120f * t) * 0.025f
                          + noise * 0.04f;
            }

            var loop = AudioClip.Create("BoothHum", sampleCount, 1, 22050, false);
            loop.SetData(samples, 0);
            var source = gameObject.AddComponent<AudioSource>();
            source.clip = loop;
            source.loop = true;
            source.volume = 0.5f;
            source.spatialBlend = 0f;
            source.Play();
        }

        // ------------------------------------------------------------------

        void UpdateBoot(float dt)
        {
            // bootTimer starts at 0, so the first line appears on the very first frame. After that
            // a line is added every 0.22 s, and the seven lines finish about 1.3 s after the
            // first.
            bool skip = GameInput.AnyPressed;
            bootTimer -= dt;
            if (bootTimer <= 0f || skip)
            {
                // Any press jumps straight to all lines. The branch below then opens the main menu
                // on that same frame.
                bootLinesShown = skip ? BootLines.Length : bootLinesShown + 1;
                bootTimer = 0.22f;
                audioSource.PlayOneShot(blipClip, 0.5f);
                // The Min guard keeps the Join count inside the array even though bootLinesShown
                // is never reset.
                bootText.text = string.Join("\n", BootLines, 0, Mathf.Min(bootLinesShown, BootLines.Length));

                if (bootLinesShown >= BootLines.Length)
                {
                    bootText.enabled = false;
                    menuGroup.SetActive(true);
                    footerText.enabled = true;
                    ShowMain();
                }
            }
        }

        /// <summary>
        /// The page is rebuilt from scratch on every visit, so the CONTINUE entry and its day
        /// number reflect the save as it is now.
        /// </summary>
        void ShowMain()
        {
            state = MenuState.Main;
            messageText.text = string.Empty;
            menu.Clear();

            if (SaveManager.SaveExists())
            {
                // If a save exists but its day can't be read, the entry is still offered without
                // the day suffix.
                string label = SaveManager.TryGetSavedDay(out int day)
                    ? $"CONTINUE SHIFT  (DAY {day})"
                    : "CONTINUE SHIFT";
                menu.Add(label, () => BeginEnter(true));
            }

            // Confirmation is asked for only when there is a save to lose. Otherwise a new shift
            // starts immediately.
            menu.Add("NEW SHIFT", () =>
            {
                if (SaveManager.SaveExists()) ShowConfirmNewRun();
                else BeginEnter(false);
            });
            menu.Add("SETTINGS", ShowSettings);
            menu.Add("QUIT", Quit);
            menu.SelectFirstEnabled();
        }

        void ShowConfirmNewRun()
        {
            state = MenuState.ConfirmNewRun;
            messageText.text = "SAVED PROGRESS WILL BE DELETED. ARE YOU SURE?";
            menu.Clear();
            // CANCEL is added first, so SelectFirstEnabled puts the default selection on it rather
            // than on the destructive choice.
            menu.Add("CANCEL", ShowMain);
            menu.Add("YES, START OVER", () => BeginEnter(false));
            menu.SelectFirstEnabled();
        }

        void ShowSettings()
        {
            state = MenuState.Settings;
            messageText.text = "SETTINGS  //  CLICK [-] / [+]  OR  USE A / D";
            menu.Clear();

            // Declared before assignment so each adjust lambda can capture its own item and
            // relabel it after the value changes.
            RetroMenu.Item volume = null, sensitivity = null, stick = null, vibration = null, terminal = null,
                brightness = null, scan = null, fps = null;

            // The adjust step is 0.1 per press, so the label moves by 10 points. Example: 0.7
            // becomes 0.8 and shows as 80%. Any range limits are left to the GameSettings setters.
            volume = menu.Add(VolumeLabel(), onAdjust: d =>
            {
                GameSettings.SetMasterVolume(GameSettings.MasterVolume + d * 0.1f);
                menu.SetText(volume, VolumeLabel());
            });
            sensitivity = menu.Add(SensitivityLabel(), onAdjust: d =>
            {
                GameSettings.SetMouseSensitivity(GameSettings.MouseSensitivity + d * 0.25f);
                menu.SetText(sensitivity, SensitivityLabel());
            });
            stick = menu.Add(GamepadLookLabel(), onAdjust: d =>
            {
                GameSettings.SetGamepadLook(GameSettings.GamepadLook + d * 0.1f);
                menu.SetText(stick, GamepadLookLabel());
            });
            // Toggles ignore the direction d, so both A and D flip vibration.
            vibration = menu.Add(VibrationLabel(), onAdjust: d =>
            {
                GameSettings.SetVibration(!GameSettings.Vibration);
                menu.SetText(vibration, VibrationLabel());
            });
            terminal = menu.Add(TerminalCursorLabel(), onAdjust: d =>
            {
                GameSettings.SetTerminalCursor(GameSettings.TerminalCursor + d * 0.1f);
                menu.SetText(terminal, TerminalCursorLabel());
            });
            brightness = menu.Add(BrightnessLabel(), onAdjust: d =>
            {
                GameSettings.SetBrightness(GameSettings.Brightness + d * 0.1f);
                menu.SetText(brightness, BrightnessLabel());
            });
            scan = menu.Add(ScanlineLabel(), onAdjust: d =>
            {
                GameSettings.SetScanlines(!GameSettings.Scanlines);
                menu.SetText(scan, ScanlineLabel());
            });
            fps = menu.Add(FrameRateLabel(), onAdjust: d =>
            {
                // The direction is passed through so the frame-rate choice can step either way.
                GameSettings.CycleFrameRate(d);
                menu.SetText(fps, FrameRateLabel());
            });
            // Settings are persisted only when the page is left through this item, or later by
            // BeginEnter or Quit.
            menu.Add("BACK", () =>
            {
                GameSettings.Save();
                ShowMain();
            });
            menu.SelectFirstEnabled();
        }

        /// <summary>
        /// A tab separates each setting name from its value. InvariantCulture keeps numbers such as
        /// "1.25" free of locale-specific decimal separators.
        /// </summary>
        public static string VolumeLabel() => "VOLUME\t" + Mathf.RoundToInt(GameSettings.MasterVolume * 100f).ToString(System.Globalization.CultureInfo.InvariantCulture) + "%";
        public static string SensitivityLabel() => "MOUSE\t" + GameSettings.MouseSensitivity.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
        public static string GamepadLookLabel() => "STICK LOOK\t" + Mathf.RoundToInt(GameSettings.GamepadLook * 100f).ToString(System.Globalization.CultureInfo.InvariantCulture) + "%";
        public static string VibrationLabel() => "VIBRATION\t" + (GameSettings.Vibration ? "ON" : "OFF");
        public static string TerminalCursorLabel() => "TERMINAL MOUSE\t" + Mathf.RoundToInt(GameSettings.TerminalCursor * 100f).ToString(System.Globalization.CultureInfo.InvariantCulture) + "%";
        public static string BrightnessLabel() => "BRIGHTNESS\t" + Mathf.RoundToInt(GameSettings.Brightness * 100f).ToString(System.Globalization.CultureInfo.InvariantCulture) + "%";
        public static string ScanlineLabel() => "SCANLINES\t" + (GameSettings.Scanlines ? "ON" : "OFF");
        public static string FrameRateLabel() => "FPS LIMIT\t" + GameSettings.FrameRateLimit.ToString(System.Globalization.CultureInfo.InvariantCulture);

        // ------------------------------------------------------------------

        void BeginEnter(bool continueRun)
        {
            // Stored for UpdateEntering, which acts on the choice only once the transition has
            // finished.
            this.continueRun = continueRun;
            state = MenuState.Entering;
            enterTimer = 0f;
            messageText.text = continueRun ? "RESTORING SESSION..." : "STARTING NEW SHIFT...";
            // Clearing the items stops any further menu input while the Entering state plays out.
            menu.Clear();
            GameSettings.Save();

            // Without a camera, only the fade runs during the transition.
            if (menuCamera != null)
            {
                enterFromPos = menuCamera.transform.position;
                enterFromRot = menuCamera.transform.rotation;
            }
        }

        void UpdateEntering(float dt)
        {
            enterTimer += dt;
            // The 0.1 floor prevents division by zero when enterDuration is set to 0. The
            // smoothstep curve then eases the move in and out; at t = 0.5 it gives 0.5, at t =
            // 0.25 it gives about 0.156.
            float t = Mathf.Clamp01(enterTimer / Mathf.Max(0.1f, enterDuration));
            float eased = t * t * (3f - 2f * t);

            if (menuCamera != null && screenAnchor != null)
            {
                // Forward points into the monitor, so this target sits 0.18 m in front of the
                // screen facing it.
                Vector3 targetPos = screenAnchor.position - screenAnchor.forward * 0.18f;
                Quaternion targetRot = Quaternion.LookRotation(screenAnchor.forward, Vector3.up);
                menuCamera.transform.SetPositionAndRotation(
                    Vector3.Lerp(enterFromPos, targetPos, eased),
                    Quaternion.Slerp(enterFromRot, targetRot, eased));
                // The camera narrows to 80% of the menu FOV while moving in. Example: 51 becomes
                // 40.8.
                menuCamera.fieldOfView = Mathf.Lerp(restFov, restFov * 0.8f, eased);
            }

            // Black starts at 45% of the transition and reaches full opacity at the end. With the
            // default 1.2 s, the fade begins about 0.54 s in, and alpha is 0.5 at t = 0.725.
            fadeImage.color = new Color(0f, 0f, 0f, Mathf.Clamp01((t - 0.45f) / 0.55f));

            if (t >= 1f)
            {
                // Continue asks the next scene to load the save. A new shift deletes the save
                // files and starts a fresh plan first, so nothing old can be loaded.
                if (continueRun)
                {
                    SaveManager.LoadSaveOnSceneStart = true;
                    TutorialSequence.NotifyMenuChoice(false);
                }
                else
                {
                    SaveManager.DeleteSaveFiles();
                    ShiftPlanGenerator.NewRun();
                    SaveManager.LoadSaveOnSceneStart = false;
                    TutorialSequence.NotifyMenuChoice(true);
                }
                // Disabling the component stops Update and clears IsOpen through OnDisable before
                // the scene load.
                state = MenuState.Boot; // inert, in case fade frames are still shown
                enabled = false;
                SceneManager.LoadScene(gameplaySceneName);
            }
        }

        void Quit()
        {
            GameSettings.Save();
            Application.Quit();
        }

        // ------------------------------------------------------------------
        // Ambient

        void UpdateCamera(float dt)
        {
            // This is skipped while entering so the pose set by UpdateEntering isn't overwritten.
            if (menuCamera == null || state == MenuState.Entering)
                return;

            introTimer += dt;
            float t = Mathf.Clamp01(introTimer / Mathf.Max(0.1f, introDuration));
            // Cubic ease-out: fast at first, then settling. At t = 0.5 the eased value is 0.875,
            // leaving 12.5% of the pullback.
            float eased = 1f - Mathf.Pow(1f - t, 3f);

            // The start offset is introPullback metres behind the rest view plus a quarter of that
            // upward. With the default 0.9 that is 0.9 m back and 0.225 m up.
            Vector3 backward = -(restRotation * Vector3.forward) * introPullback
                             + Vector3.up * introPullback * 0.25f;
            Vector3 pos = restPosition + backward * (1f - eased);

            float time = Time.unscaledTime;
            // Perlin noise of about 0 to 1 is remapped to roughly ±swayDegrees of pitch and yaw.
            // The two different sample axes keep the two motions from moving in lockstep.
            Quaternion offset = Quaternion.Euler(
                (Mathf.PerlinNoise(time * 0.25f, 0.3f) - 0.5f) * 2f * swayDegrees,
                (Mathf.PerlinNoise(0.7f, time * 0.2f) - 0.5f) * 2f * swayDegrees,
                0f);

            menuCamera.transform.SetPositionAndRotation(pos, restRotation * offset);

            // The fade-in from black takes 1.2 s of introTimer. It is only written during boot or
            // the intro, so once both are over the fade is left alone until UpdateEntering uses
            // it.
            if (state == MenuState.Boot || introTimer < introDuration)
                fadeImage.color = new Color(0f, 0f, 0f, 1f - Mathf.Clamp01(introTimer / 1.2f));
        }

        /// <summary>
        /// The figure alternates between a hidden wait of random length and a fixed visible spell,
        /// using one countdown timer for both.
        /// </summary>
        void UpdateFigure(float dt)
        {
            if (windowFigure == null) return;

            // The timer also counts down during boot. If it expires then, the figure appears on
            // the first frame after the main menu opens.
            figureTimer -= dt;
            if (windowFigure.activeSelf)
            {
                if (figureTimer <= 0f)
                {
                    windowFigure.SetActive(false);
                    figureTimer = Random.Range(figureIntervalRange.x, figureIntervalRange.y);
                }
            }
            else if (figureTimer <= 0f && state != MenuState.Boot)
            {
                windowFigure.SetActive(true);
                figureTimer = figureVisibleSeconds;
            }
        }

        /// <summary>
        /// These run every frame in every state, including the boot crawl.
        /// </summary>
        void UpdateScreenEffects()
        {
            if (clockText != null)
                clockText.text = System.DateTime.Now.ToString("HH:mm:ss");
            if (scanlines != null)
            {
                var uv = scanlines.uvRect;
                // The offset wraps in [0, 1) at 0.5 per second, so the scanlines scroll one
                // texture height every two seconds.
                uv.y = Mathf.Repeat(Time.unscaledTime * 0.5f, 1f);
                scanlines.uvRect = uv;
            }
            if (titleText != null)
            {
                // The title alpha varies roughly between 0.9 and 1.0, a subtle flicker. Its RGB
                // always stays the phosphor color.
                float flicker = 0.9f + Mathf.PerlinNoise(Time.unscaledTime * 6f, 1f) * 0.1f;
                titleText.color = new Color(phosphor.r, phosphor.g, phosphor.b, flicker);
            }
        }
    }
}
