/*
 * Builds a pause overlay entirely in code and drives it from the GameManager's game state. Awake
 * creates a screen-space canvas (dim layer, scrolling scanlines, vignette and a left-hand panel
 * around a RetroMenu), an audio source and two generated blip clips. Each frame, Update turns the
 * pause key or pad buttons into TogglePause requests, then eases the overlay in or out based on
 * whether the game is paused, not on a flag of its own. Entering Paused rebuilds the main page,
 * and leaving Paused saves settings. The main, settings and confirm pages clear and refill the
 * same RetroMenu, and the state field records which page is showing.
 */
using Project.Core;
using Project.Save;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Project.UI
{
    [DisallowMultipleComponent]
    public class PauseMenuUI : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake by the first instance to wake. Any later duplicate destroys its own
        /// GameObject and leaves this value unchanged.
        /// </summary>
        public static PauseMenuUI Instance
        {
            get;
            private set;
        }

        /// <summary>
        /// Reads GameManager.Instance rather than the cached gameManager field, and reports false
        /// when no GameManager exists.
        /// </summary>
        public static bool IsPaused
        {
            get
            {
                return GameManager.Instance != null
                    && GameManager.Instance.CurrentState == GameState.Paused;
            }
        }

        [Header("Keybindings")]
        [SerializeField] private KeyCode pauseKey = KeyCode.Escape;

        [Header("Scenes")]
        [SerializeField] private string mainMenuSceneName = "MainMenu";

        [Header("Palette")]
        [SerializeField] private Color phosphor = new Color(0.400f, 1.000f, 0.550f, 1f);
        [SerializeField] private Color dimPhosphor = new Color(0.170f, 0.500f, 0.250f, 1f);
        [SerializeField] private Color amber = new Color(1.000f, 0.800f, 0.300f, 1f);

        /// <summary>
        /// Records which page the shared menu is showing. Settings and Confirm both count as a
        /// submenu, so back input returns to Main instead of resuming.
        /// </summary>
        private enum PauseState
        {
            Main,
            Settings,
            Confirm
        }

        private GameManager gameManager;
        private PauseState state;

        private Canvas canvas;
        private CanvasGroup group;
        private RectTransform panel;
        private Text statusText;
        private Text messageText;
        private RetroMenu menu;
        private RawImage scanlines;

        private Texture2D scanlineTexture;
        private Texture2D vignetteTexture;
        private Font font;
        /// <summary>
        /// 0 means hidden and 1 means fully open. It drives the canvas alpha and the panel's
        /// slide-in offset.
        /// </summary>
        private float openBlend;

        private AudioSource audioSource;
        private AudioClip blipClip;
        private AudioClip confirmClip;

        /// <summary>
        /// Also true on the Confirm page, so back input from a confirmation returns to Main as
        /// well.
        /// </summary>
        private bool isSettingsSubmenu
        {
            get { return state != PauseState.Main; }
        }

        private void Awake()
        {
            // Destroying the whole GameObject also removes anything else attached to it. The
            // return stops a duplicate from building a second canvas or taking over Instance.
            if (Instance != null && Instance != this)
            {
                Object.Destroy(gameObject);
                return;
            }
            Instance = this;

            font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.spatialBlend = 0f;
            // Lets the blips still play if AudioListener.pause is set during the pause.
            audioSource.ignoreListenerPause = true;
            blipClip = RetroUI.CreateBlip("PauseBlip", 1200f, 0.03f, 0.3f);
            confirmClip = RetroUI.CreateBlip("PauseConfirm", 700f, 0.12f, 0.35f);

            // Built in Awake so the menu and texts exist before Start subscribes and before any
            // state change can call ShowMain.
            BuildCanvas();
        }

        private void Start()
        {
            // Falls back to a scene search if GameManager.Instance is not set yet. With no
            // GameManager at all, pause input is ignored.
            gameManager = GameManager.Instance != null
                ? GameManager.Instance
                : Object.FindFirstObjectByType<GameManager>();
            if (gameManager != null)
            {
                // Unsubscribed in OnDestroy so a destroyed menu is not called back.
                gameManager.OnGameStateChanged += HandleGameStateChanged;
            }
            RetroUI.EnsureEventSystem();
        }

        private void OnDestroy()
        {
            if (gameManager != null)
            {
                gameManager.OnGameStateChanged -= HandleGameStateChanged;
            }
            // The scanline and vignette textures are created at runtime by BuildCanvas, so this
            // component destroys them itself.
            if (scanlineTexture != null)
            {
                Object.Destroy(scanlineTexture);
            }
            if (vignetteTexture != null)
            {
                Object.Destroy(vignetteTexture);
            }
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void Update()
        {
            HandlePauseInput();

            bool paused = IsPaused;
            float target = paused ? 1f : 0f;
            // Uses unscaled time so the fade keeps running under a paused time scale. At 60 fps
            // each frame moves by 0.1, so opening or closing takes about ten frames.
            openBlend = Mathf.MoveTowards(openBlend, target, Time.unscaledDeltaTime * 6f);
            if (canvas != null)
            {
                // During a fade-out the canvas stays enabled until the blend is nearly zero, so
                // the fade stays visible.
                bool visible = openBlend > 0.001f;
                if (canvas.enabled != visible)
                {
                    canvas.enabled = visible;
                }
                group.alpha = openBlend;
                // Input blocking follows the paused flag immediately rather than the blend, so a
                // fading-out overlay cannot catch clicks.
                group.blocksRaycasts = paused;
                group.interactable = paused;
                // Slides the panel in from the left. For example, a blend of 0.5 puts it at x =
                // -30.
                panel.anchoredPosition = new Vector2(Mathf.Lerp(-60f, 0f, openBlend), 0f);
            }
            if (!paused)
            {
                return;
            }
            // Keyboard navigation, status text and scanline scrolling only run while paused.
            menu.HandleKeyboard();
            RefreshStatus();
            if (scanlines != null)
            {
                Rect uvRect = scanlines.uvRect;
                // Scrolls the scanlines by 0.4 of a UV unit per unscaled second, wrapping within 0
                // to 1.
                uvRect.y = Mathf.Repeat(Time.unscaledTime * 0.4f, 1f);
                scanlines.uvRect = uvRect;
            }
        }

        private void HandlePauseInput()
        {
            bool alreadyPaused = gameManager != null
                && gameManager.CurrentState == GameState.Paused;

            // Any one of the three inputs counts as a toggle. The East pad button can only close
            // the menu because of the alreadyPaused check.
            bool pauseToggle = Input.GetKeyDown(pauseKey)
                || GameInput.PadPausePressed
                // Pad Back (Circle) only backs out of pause, never opens it.
                || (alreadyPaused && GameInput.Pressed(GameInput.PadButton.East));

            if (!pauseToggle)
            {
                return;
            }
            // Each of the following checks drops the toggle. The JustClosedThisFrame checks stop
            // the same press that closes a terminal, card or dialogue from also opening pause.
            if (ShiftReportUI.Instance != null && ShiftReportUI.Instance.IsReportVisible)
            {
                return;
            }
            // Never pause while a terminal/card screen is up, or on the frame one closes.
            if (Project.Interaction.SecurityTerminal.IsAnyAccessing
                || Project.Interaction.SecurityTerminal.JustClosedThisFrame)
            {
                return;
            }
            if (Project.Interaction.IDCardPhysical.IsAnyInspecting
                || Project.Interaction.IDCardPhysical.JustClosedThisFrame)
            {
                return;
            }
            if (Project.Scientist.ScientistDialogueUI.IsOpen
                || Project.Scientist.ScientistDialogueUI.JustClosedThisFrame)
            {
                return;
            }
            if (gameManager == null)
            {
                return;
            }
            // From Settings or Confirm, back input returns to Main instead of resuming the game.
            if (gameManager.CurrentState == GameState.Paused && isSettingsSubmenu)
            {
                ShowMain();
                return;
            }
            // The overlay reacts through HandleGameStateChanged and IsPaused, not through any code
            // here.
            gameManager.TogglePause();
        }

        /// <summary>
        /// Entering Paused always resets to the main page, so reopening never shows a stale
        /// submenu. Every transition out of Paused saves settings, whether it comes from a key
        /// press or from RESUME SHIFT.
        /// </summary>
        private void HandleGameStateChanged(GameState previousState, GameState newState)
        {
            if (newState == GameState.Paused)
            {
                ShowMain();
                PlayConfirm();
                return;
            }
            if (previousState == GameState.Paused)
            {
                GameSettings.Save();
            }
        }

        private void BuildCanvas()
        {
            GameObject canvasHost = new GameObject("PauseMenu_Canvas");
            // Parented under this object so the canvas is destroyed together with it.
            canvasHost.transform.SetParent(transform, false);
            canvas = canvasHost.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Draws above overlay canvases that use a lower sorting order.
            canvas.sortingOrder = 900;
            CanvasScaler cs = canvasHost.AddComponent<CanvasScaler>();
            cs.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            cs.referenceResolution = new Vector2(1920f, 1080f);
            // A value of 1 scales by height only, so the layout is treated as 1080 units tall and
            // the panel's 760-unit width scales with screen height.
            cs.matchWidthOrHeight = 1f;
            canvasHost.AddComponent<GraphicRaycaster>();
            group = canvasHost.AddComponent<CanvasGroup>();

            Image dim = RetroUI.CreateImage("Dim", canvasHost.transform, new Color(0f, 0.025f, 0.010f, 0.78f));
            RetroUI.Stretch(dim.rectTransform);

            scanlineTexture = RetroUI.CreateScanlineTexture(0.30f);
            GameObject scanHost = RetroUI.CreateUIObject("Scanlines", canvasHost.transform);
            scanlines = scanHost.AddComponent<RawImage>();
            RetroUI.Stretch(scanlines.rectTransform);
            scanlines.texture = scanlineTexture;
            // A UV height of 360 spans 360 texture heights down the screen, giving fine lines.
            // Update then shifts only the y offset.
            scanlines.uvRect = new Rect(0f, 0f, 1f, 360f);
            // The decorative layers do not intercept clicks meant for the menu.
            scanlines.raycastTarget = false;

            vignetteTexture = RetroUI.CreateVignetteTexture(64, 36, 0.95f);
            GameObject vigHost = RetroUI.CreateUIObject("Vignette", canvasHost.transform);
            RawImage vig = vigHost.AddComponent<RawImage>();
            RetroUI.Stretch(vig.rectTransform);
            vig.texture = vignetteTexture;
            vig.raycastTarget = false;

            GameObject panelHost = RetroUI.CreateUIObject("Panel", canvasHost.transform);
            panel = panelHost.GetComponent<RectTransform>();
            // Anchored to the left edge at full height with a left pivot, so anchoredPosition.x
            // controls the slide and sizeDelta.x sets the width.
            panel.anchorMin = new Vector2(0f, 0f);
            panel.anchorMax = new Vector2(0f, 1f);
            panel.pivot = new Vector2(0f, 0.5f);
            panel.sizeDelta = new Vector2(760f, 0f);
            Image panelBg = RetroUI.CreateImage("PanelBg", panelHost.transform, new Color(0.010f, 0.050f, 0.020f, 0.85f));
            RetroUI.Stretch(panelBg.rectTransform);
            Image edge = RetroUI.CreateImage("Edge", panelHost.transform, dimPhosphor);
            // A thin strip along the right 0.5% of the panel acts as its border.
            RetroUI.Place(edge.rectTransform, 0.995f, 0f, 1f, 1f);

            Text header = RetroUI.CreateText("Header", panelHost.transform, font, 20, dimPhosphor, TextAnchor.MiddleLeft);
            RetroUI.Place(header.rectTransform, 0.10f, 0.86f, 0.95f, 0.90f);
            header.text = "OUTPOST 44 // SEC-OS 3.2 // STANDBY";

            Text title = RetroUI.CreateText("Title", panelHost.transform, font, 64, phosphor, TextAnchor.MiddleLeft);
            RetroUI.Place(title.rectTransform, 0.10f, 0.74f, 0.95f, 0.86f);
            title.fontStyle = FontStyle.Bold;
            title.text = "PAUSED";

            statusText = RetroUI.CreateText("Status", panelHost.transform, font, 22, dimPhosphor, TextAnchor.UpperLeft);
            RetroUI.Place(statusText.rectTransform, 0.10f, 0.62f, 0.95f, 0.73f);

            messageText = RetroUI.CreateText("Message", panelHost.transform, font, 22, amber, TextAnchor.UpperLeft);
            RetroUI.Place(messageText.rectTransform, 0.10f, 0.56f, 0.95f, 0.61f);

            GameObject listHost = RetroUI.CreateUIObject("List", panelHost.transform);
            RetroUI.Place(listHost.GetComponent<RectTransform>(), 0.09f, 0.14f, 0.95f, 0.55f);
            VerticalLayoutGroup vlg = listHost.AddComponent<VerticalLayoutGroup>();
            vlg.childAlignment = TextAnchor.UpperLeft;
            vlg.childControlHeight = true;
            vlg.childControlWidth = true;
            vlg.childForceExpandHeight = false;
            vlg.childForceExpandWidth = true;
            vlg.spacing = 4f;
            menu = new RetroMenu(listHost.transform, font, 34);
            menu.NormalColor = dimPhosphor;
            menu.SelectedColor = phosphor;
            menu.DisabledColor = new Color(0.100f, 0.250f, 0.130f, 1f);
            // Navigation plays the short high blip, and confirmation plays the longer low one.
            menu.OnNavigate = delegate
            {
                if (audioSource != null)
                {
                    audioSource.PlayOneShot(blipClip);
                }
            };
            menu.OnConfirm = PlayConfirm;

            Text footer = RetroUI.CreateText("Footer", panelHost.transform, font, 18, dimPhosphor, TextAnchor.MiddleLeft);
            RetroUI.Place(footer.rectTransform, 0.10f, 0.06f, 0.95f, 0.10f);
            footer.text = "[W/S | D-PAD] SELECT    [ENTER | A] CONFIRM    [ESC | B] RESUME";

            // Starts hidden. Update enables the canvas once openBlend rises above 0.001.
            canvas.enabled = false;
            group.alpha = 0f;
        }

        /// <summary>
        /// Every page is rebuilt from scratch with Clear and Add, followed by SelectFirstEnabled,
        /// so the selection never points at an item from an old page.
        /// </summary>
        private void ShowMain()
        {
            state = PauseState.Main;
            messageText.text = string.Empty;
            menu.Clear();
            menu.Add("RESUME SHIFT", Resume);
            menu.Add("SETTINGS", ShowSettings);
            // Destructive actions go through ShowConfirm, with the real action passed as onYes.
            menu.Add("RESTART SHIFT", () => ShowConfirm("TONIGHT'S PROGRESS WILL BE LOST.", RestartShift));
            if (Application.CanStreamedLevelBeLoaded(mainMenuSceneName))
            {
                menu.Add("MAIN MENU", () => ShowConfirm("UNSAVED SHIFT PROGRESS WILL BE LOST.", GoToMainMenu));
            }
            menu.Add("QUIT TO DESKTOP", () => ShowConfirm("UNSAVED SHIFT PROGRESS WILL BE LOST.", QuitToDesktop));
            menu.SelectFirstEnabled();
        }

        private void ShowSettings()
        {
            state = PauseState.Settings;
            messageText.text = "SETTINGS  //  CLICK [-] / [+]  OR  USE A / D";
            menu.Clear();
            // The variables are declared before Add so each adjust delegate can capture its own
            // item and refresh that item's label after a change.
            RetroMenu.Item volumeItem = null;
            RetroMenu.Item sensitivityItem = null;
            RetroMenu.Item gamepadItem = null;
            RetroMenu.Item vibrationItem = null;
            RetroMenu.Item terminalItem = null;
            RetroMenu.Item brightnessItem = null;
            RetroMenu.Item scanlineItem = null;
            RetroMenu.Item fpsItem = null;
            // The delegate receives a step direction d. For d = 1 at a volume of 0.5, it calls
            // SetMasterVolume(0.6), then rereads the label.
            volumeItem = menu.Add(MainMenuUI.VolumeLabel(), null, null, delegate(int d)
            {
                GameSettings.SetMasterVolume(GameSettings.MasterVolume + d * 0.1f);
                menu.SetText(volumeItem, MainMenuUI.VolumeLabel());
            });
            sensitivityItem = menu.Add(MainMenuUI.SensitivityLabel(), null, null, delegate(int d)
            {
                GameSettings.SetMouseSensitivity(GameSettings.MouseSensitivity + d * 0.25f);
                menu.SetText(sensitivityItem, MainMenuUI.SensitivityLabel());
            });
            gamepadItem = menu.Add(MainMenuUI.GamepadLookLabel(), null, null, delegate(int d)
            {
                GameSettings.SetGamepadLook(GameSettings.GamepadLook + d * 0.1f);
                menu.SetText(gamepadItem, MainMenuUI.GamepadLookLabel());
            });
            vibrationItem = menu.Add(MainMenuUI.VibrationLabel(), null, null, delegate(int d)
            {
                // Toggle settings flip on every adjustment and ignore the sign of d.
                GameSettings.SetVibration(!GameSettings.Vibration);
                menu.SetText(vibrationItem, MainMenuUI.VibrationLabel());
            });
            terminalItem = menu.Add(MainMenuUI.TerminalCursorLabel(), null, null, delegate(int d)
            {
                GameSettings.SetTerminalCursor(GameSettings.TerminalCursor + d * 0.1f);
                menu.SetText(terminalItem, MainMenuUI.TerminalCursorLabel());
            });
            brightnessItem = menu.Add(MainMenuUI.BrightnessLabel(), null, null, delegate(int d)
            {
                GameSettings.SetBrightness(GameSettings.Brightness + d * 0.1f);
                menu.SetText(brightnessItem, MainMenuUI.BrightnessLabel());
            });
            scanlineItem = menu.Add(MainMenuUI.ScanlineLabel(), null, null, delegate(int d)
            {
                GameSettings.SetScanlines(!GameSettings.Scanlines);
                menu.SetText(scanlineItem, MainMenuUI.ScanlineLabel());
            });
            fpsItem = menu.Add(MainMenuUI.FrameRateLabel(), null, null, delegate(int d)
            {
                // The frame-rate setting passes d straight through to CycleFrameRate instead of
                // scaling a value.
                GameSettings.CycleFrameRate(d);
                menu.SetText(fpsItem, MainMenuUI.FrameRateLabel());
            });
            menu.Add("BACK", delegate
            {
                // Saves on BACK as well as when leaving pause, so changes persist even if the game
                // is quit from the main page.
                GameSettings.Save();
                ShowMain();
            });
            menu.SelectFirstEnabled();
        }

        /// <summary>
        /// CANCEL is added before YES, so SelectFirstEnabled lands on it first when it is enabled.
        /// </summary>
        private void ShowConfirm(string warning, System.Action onYes)
        {
            state = PauseState.Confirm;
            messageText.text = warning + " ARE YOU SURE?";
            menu.Clear();
            menu.Add("CANCEL", ShowMain);
            menu.Add("YES", onYes);
            menu.SelectFirstEnabled();
        }

        private void RefreshStatus()
        {
            if (statusText == null || gameManager == null)
            {
                return;
            }

            // Each value has a fallback when its manager is absent: day 1, time "--:--" and 0
            // tokens.
            int day = (gameManager.DayManager != null) ? gameManager.DayManager.CurrentDay : 1;
            string time = (TimeManager.Instance != null) ? TimeManager.Instance.FormattedTime : "--:--";
            int tokens = (EconomyManager.Instance != null) ? EconomyManager.Instance.CurrentTokens : 0;

            int errors = (ErrorManager.Instance != null) ? ErrorManager.Instance.CurrentErrors : 0;
            // Without an ErrorManager, the bar shows zero errors out of 3.
            int maxErrors = (ErrorManager.Instance != null) ? ErrorManager.Instance.MaxErrorCapacity : 3;
            string bar = string.Empty;
            // Builds one box per capacity slot, filled for each error. For example, 1 error out of
            // 3 gives "■□□".
            for (int i = 0; i < maxErrors; i++)
            {
                bar += (i < errors) ? "■" : "□";
            }

            // A rich-text color tag shows the error bar in red when any error exists and in green
            // otherwise.
            statusText.text = "DAY " + day + "  //  TIME " + time + "  //  " + tokens + " TOKENS\n"
                + "ERRORS <color=" + ((errors > 0) ? "#ff5544" : "#5aff80") + ">" + bar + " " + errors + "/" + maxErrors + "</color>";
        }

        /// <summary>
        /// No settings save is needed here, because the resulting state change triggers it in
        /// HandleGameStateChanged.
        /// </summary>
        private void Resume()
        {
            if (gameManager != null)
            {
                gameManager.ResumeGame();
            }
        }

        private void RestartShift()
        {
            // Clear the pause time-scale before the scene reload.
            if (gameManager != null)
            {
                gameManager.ResumeGame();
            }
            // The audio pause is cleared explicitly before the scene reload.
            AudioListener.pause = false;
            // Set from SaveExists() before the reload, so it is false when no save exists.
            SaveManager.LoadSaveOnSceneStart = SaveManager.SaveExists();
            ShiftPlanGenerator.NewAttempt();
            // Forces normal time even if ResumeGame did not restore it, before reloading the
            // active scene by its build index.
            Time.timeScale = 1f;
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }

        private void GoToMainMenu()
        {
            // Does not call ResumeGame, so the leave-pause save in HandleGameStateChanged never
            // runs. Settings are saved here directly, and the time scale is reset before the scene
            // changes.
            GameSettings.Save();
            Time.timeScale = 1f;
            SceneManager.LoadScene(mainMenuSceneName);
        }

        private void QuitToDesktop()
        {
            GameSettings.Save();
            // Saves before quitting. Application.Quit has no effect in the editor.
            Application.Quit();
        }

        /// <summary>
        /// Guarded because Awake may have returned early on a duplicate before the clip was
        /// created.
        /// </summary>
        private void PlayConfirm()
        {
            if (audioSource != null && confirmClip != null)
            {
                audioSource.PlayOneShot(confirmClip);
            }
        }
    }
}
