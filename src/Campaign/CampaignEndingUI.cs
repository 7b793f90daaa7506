/*
 * Builds a full-screen ending overlay in code at Awake and keeps it hidden until ShowEnding is
 * called. ShowEnding pauses play, then fills the title, body, colors and shift record for the
 * chosen outcome. Update then reveals the screen in stages on unscaled time: it fades the backdrop
 * and content in, types the body letter by letter (any press skips to the end), and finally builds
 * a menu. The menu entries restart the campaign, reload the save or open the main menu, and each
 * one hides the screen first. Awake keeps one instance reachable through Instance, and OnDestroy
 * frees the two generated textures.
 */
using Project.Core;
using Project.Save;
using Project.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Project
{
    namespace Campaign
    {
        /// <summary>
        /// Full-screen ending screen for the campaign. Owns its own canvas/UI, built at runtime,
        /// pauses the game while it is up and fades in over it.
        /// </summary>
        [DisallowMultipleComponent]
        public class CampaignEndingUI : MonoBehaviour
        {
            /// <summary>
            /// The main-menu entry is offered only when Application.CanStreamedLevelBeLoaded
            /// accepts this name. If no scene of that name is in the build, the entry never
            /// appears.
            /// </summary>
            public const string MainMenuSceneName = "MainMenu";

            /// <summary>
            /// fadeSeconds sets both the backdrop fade length and the moment typing begins, while
            /// the content fade starts at 60% of it. With 1.4, content appears from 0.84s, is
            /// opaque at 1.34s and typing starts at 1.4s.
            /// </summary>
            [Header("Timing")]
            [SerializeField]
            float fadeSeconds = 1.4f;

            /// <summary>
            /// Characters revealed per second of unscaled time. At 70, two seconds into typing
            /// shows 140 characters.
            /// </summary>
            [SerializeField]
            float lettersPerSecond = 70f;

            [Header("State")]
            [SerializeField]
            bool isEndingVisible;

            [SerializeField]
            CampaignEndingType activeEnding;

            Canvas canvas;
            Image backdrop;
            CanvasGroup contentGroup;
            Text headerText;
            Text titleText;
            Text subtitleText;
            Image titleRule;
            Text bodyText;
            Text recordLabels;
            Text recordValues;
            Text recordHeader;
            Image recordRule;
            Text gradeText;
            Text gradeCaption;
            GameObject menuRoot;
            RetroMenu menu;
            /// <summary>
            /// Generated in BuildCanvas and owned here. Destroying this component does not free
            /// generated textures, so OnDestroy does it explicitly.
            /// </summary>
            Texture2D vignetteTexture;
            Texture2D scanlineTexture;

            /// <summary>
            /// Complete body for the active ending. Update shows its first typedLetters characters.
            /// </summary>
            string fullBody = string.Empty;
            float shownTimer;
            int typedLetters;
            /// <summary>
            /// Set once typing has finished and the menu is built. From then on, presses no longer
            /// skip typing and go to the menu instead.
            /// </summary>
            bool menuShown;
            AudioSource audioSource;
            AudioClip blipClip;
            AudioClip confirmClip;

            /// <summary>
            /// Current ending screen instance, when one has been built.
            /// </summary>
            public static CampaignEndingUI Instance { get; private set; }

            /// <summary>
            /// True while the ending screen is showing.
            /// </summary>
            public bool IsEndingVisible
            {
                get { return isEndingVisible; }
            }

            void Awake()
            {
                // A second copy destroys its whole GameObject before building anything. The first
                // instance keeps the canvas, and the copy's OnDestroy finds no textures to free.
                if (Instance != null && Instance != this)
                {
                    Destroy(gameObject);
                    return;
                }

                Instance = this;
                isEndingVisible = false;

                // A spatialBlend of 0 makes the source fully 2D, so menu sounds ignore listener
                // position. Both clips are generated once here and reused by the menu callbacks.
                audioSource = gameObject.AddComponent<AudioSource>();
                audioSource.playOnAwake = false;
                audioSource.spatialBlend = 0f;
                blipClip = RetroUI.CreateBlip("EndingBlip", 1200f, 0.03f, 0.3f);
                confirmClip = RetroUI.CreateBlip("EndingConfirm", 700f, 0.12f, 0.35f);

                BuildCanvas();
            }

            void OnDestroy()
            {
                if (vignetteTexture != null)
                {
                    Destroy(vignetteTexture);
                }

                if (scanlineTexture != null)
                {
                    Destroy(scanlineTexture);
                }

                // Clears the static reference only when it points here, so destroying a duplicate
                // never unregisters the live instance.
                if (Instance == this)
                {
                    Instance = null;
                }
            }

            /// <summary>
            /// Children added later draw on top. The order is therefore backdrop, vignette,
            /// content, then scanlines over everything. The method ends with the canvas disabled,
            /// and only ShowEnding turns it on.
            /// </summary>
            void BuildCanvas()
            {
                Font font = RetroUI.HudFont;

                GameObject canvasObject = new GameObject("CampaignEnding_Canvas");
                canvasObject.transform.SetParent(transform, false);
                canvas = canvasObject.AddComponent<Canvas>();
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                canvas.sortingOrder = 950;

                CanvasScaler scaler = canvasObject.AddComponent<CanvasScaler>();
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                scaler.referenceResolution = new Vector2(1920f, 1080f);
                // Matching fully on height scales everything from the 1080-pixel reference height.
                // Wider screens gain horizontal room instead of shrinking the text.
                scaler.matchWidthOrHeight = 1f;

                canvasObject.AddComponent<GraphicRaycaster>();

                backdrop = RetroUI.CreateImage("Backdrop", canvasObject.transform, Color.black);
                RetroUI.Stretch(backdrop.rectTransform);

                vignetteTexture = RetroUI.CreateVignetteTexture(64, 36, 0.95f);
                RawImage vignette = RetroUI.CreateUIObject("Vignette", canvasObject.transform).AddComponent<RawImage>();
                RetroUI.Stretch(vignette.rectTransform);
                vignette.texture = vignetteTexture;
                // With raycastTarget off, the full-screen vignette does not intercept pointer
                // input aimed at the menu.
                vignette.raycastTarget = false;

                GameObject content = RetroUI.CreateUIObject("Content", canvasObject.transform);
                RetroUI.Stretch(content.GetComponent<RectTransform>());
                // Every text, rule and the menu sit under this object, so one CanvasGroup alpha
                // fades them all together.
                contentGroup = content.AddComponent<CanvasGroup>();

                headerText = RetroUI.CreateText("Header", content.transform, font, 24, Color.white, TextAnchor.MiddleLeft);
                RetroUI.Place(headerText.rectTransform, 0.07f, 0.85f, 0.62f, 0.9f);

                titleText = RetroUI.CreateText("Title", content.transform, font, 96, Color.white, TextAnchor.MiddleLeft);
                titleText.fontStyle = FontStyle.Bold;
                titleText.horizontalOverflow = HorizontalWrapMode.Overflow;
                RetroUI.Place(titleText.rectTransform, 0.07f, 0.72f, 0.95f, 0.86f);

                subtitleText = RetroUI.CreateText("Subtitle", content.transform, font, 24, Color.white, TextAnchor.MiddleLeft);
                RetroUI.Place(subtitleText.rectTransform, 0.072f, 0.67f, 0.95f, 0.72f);

                titleRule = RetroUI.CreateImage("TitleRule", content.transform, Color.white);
                RetroUI.Place(titleRule.rectTransform, 0.072f, 0.66f, 0.93f, 0.6625f);

                bodyText = RetroUI.CreateText("Body", content.transform, font, 26, new Color(0.86f, 0.84f, 0.76f), TextAnchor.UpperLeft);
                bodyText.lineSpacing = 1.15f;
                RetroUI.Place(bodyText.rectTransform, 0.072f, 0.33f, 0.58f, 0.63f);

                recordHeader = RetroUI.CreateText("RecordHeader", content.transform, font, 24, Color.white, TextAnchor.MiddleLeft);
                RetroUI.Place(recordHeader.rectTransform, 0.63f, 0.585f, 0.93f, 0.63f);
                recordHeader.text = "SHIFT RECORD";

                recordRule = RetroUI.CreateImage("RecordRule", content.transform, Color.white);
                RetroUI.Place(recordRule.rectTransform, 0.63f, 0.58f, 0.93f, 0.582f);

                recordLabels = RetroUI.CreateText("RecordLabels", content.transform, font, 24, new Color(0.62f, 0.6f, 0.54f), TextAnchor.UpperLeft);
                recordLabels.lineSpacing = 1.3f;
                RetroUI.Place(recordLabels.rectTransform, 0.63f, 0.33f, 0.86f, 0.57f);

                recordValues = RetroUI.CreateText("RecordValues", content.transform, font, 24, new Color(0.9f, 0.88f, 0.8f), TextAnchor.UpperRight);
                recordValues.lineSpacing = 1.3f;
                // Labels and values are two side-by-side boxes with equal font size and line
                // spacing, so each value line sits beside its label. FillRecord must keep both
                // strings at the same number of lines.
                RetroUI.Place(recordValues.rectTransform, 0.80f, 0.33f, 0.93f, 0.57f);

                gradeCaption = RetroUI.CreateText("GradeCaption", content.transform, font, 22, new Color(0.62f, 0.6f, 0.54f), TextAnchor.LowerCenter);
                RetroUI.Place(gradeCaption.rectTransform, 0.63f, 0.17f, 0.82f, 0.25f);
                gradeCaption.text = "FINAL RATING";

                gradeText = RetroUI.CreateText("Grade", content.transform, font, 150, Color.white, TextAnchor.MiddleCenter);
                gradeText.fontStyle = FontStyle.Bold;
                gradeText.horizontalOverflow = HorizontalWrapMode.Overflow;
                gradeText.verticalOverflow = VerticalWrapMode.Overflow;
                RetroUI.Place(gradeText.rectTransform, 0.82f, 0.10f, 0.94f, 0.32f);
                // The grade is tilted 12 degrees clockwise. Both overflow modes are on, so the
                // size-150 glyph is not clipped by its small box.
                gradeText.rectTransform.localRotation = Quaternion.Euler(0f, 0f, -12f);

                menuRoot = RetroUI.CreateUIObject("Menu", content.transform);
                RetroUI.Place(menuRoot.GetComponent<RectTransform>(), 0.065f, 0.07f, 0.6f, 0.31f);
                VerticalLayoutGroup layout = menuRoot.AddComponent<VerticalLayoutGroup>();
                layout.childAlignment = TextAnchor.UpperLeft;
                layout.childControlHeight = true;
                layout.childControlWidth = true;
                layout.childForceExpandHeight = false;
                layout.childForceExpandWidth = true;
                layout.spacing = 4f;

                // Menu colors are assigned later by ApplyEndingContent, and entries are added only
                // by ShowMenu.
                menu = new RetroMenu(menuRoot.transform, font, 34);
                menu.OnNavigate = delegate { audioSource.PlayOneShot(blipClip); };
                menu.OnConfirm = delegate { audioSource.PlayOneShot(confirmClip); };

                scanlineTexture = RetroUI.CreateScanlineTexture(0.2f);
                RawImage scanlines = RetroUI.CreateUIObject("Scanlines", canvasObject.transform).AddComponent<RawImage>();
                RetroUI.Stretch(scanlines.rectTransform);
                scanlines.texture = scanlineTexture;
                // A uv height of 360 maps 360 texture heights onto the screen, so the scanline
                // pattern repeats from bottom to top.
                scanlines.uvRect = new Rect(0f, 0f, 1f, 360f);
                scanlines.raycastTarget = false;

                canvas.enabled = false;
            }

            /// <summary>
            /// Shows the ending screen for a given outcome and pauses the game.
            /// </summary>
            public void ShowEnding(CampaignEndingType endingType, string reason = "")
            {
                // Safe to call again while showing. Every call resets the timer, typing and menu,
                // which restarts the whole reveal.
                activeEnding = endingType;
                isEndingVisible = true;

                // Pausing is skipped when no TimeManager exists. Update runs on unscaled time, so
                // the reveal proceeds either way.
                if (TimeManager.Instance != null)
                {
                    TimeManager.Instance.PauseTime();
                }

                RetroUI.EnsureEventSystem();
                // Content is applied before the resets below, so fullBody and the menu colors are
                // ready before Update types or ShowMenu adds entries.
                ApplyEndingContent(reason);
                FillRecord();

                shownTimer = 0f;
                typedLetters = 0;
                menuShown = false;
                bodyText.text = string.Empty;
                menu.Clear();
                menuRoot.SetActive(false);
                contentGroup.alpha = 0f;
                // Both alphas start at zero, so the first frame after the canvas is enabled shows
                // nothing until Update raises them.
                backdrop.color = new Color(0f, 0f, 0f, 0f);

                canvas.enabled = true;
            }

            /// <summary>
            /// Picks the texts and an accent color for the active ending and derives the dimmer
            /// tones from that accent. Only the fallback branch uses reason.
            /// </summary>
            void ApplyEndingContent(string reason)
            {
                Color accent;
                string header;
                string title;
                string subtitle;
                string body;

                switch (activeEnding)
                {
                    case CampaignEndingType.ExemplaryPromotion:
                        accent = new Color(0.45f, 1f, 0.6f);
                        header = "OUTPOST 44 // CENTRAL COMMAND PERSONNEL BOARD";
                        title = "PROMOTED";
                        subtitle = "LEVEL-3 CLEARANCE GRANTED";
                        body = "Your performance over the three-night quarantine cycle has been rated exemplary.\n\n"
                            + "Every mimic that tried to pass your checkpoint was identified. The cells stayed fed, the power stayed on and nothing reached the inner complex.\n\n"
                            + "You are being transferred to the Central Command Directorate.";
                        break;

                    case CampaignEndingType.ConditionalProbation:
                        accent = new Color(1f, 0.8f, 0.3f);
                        header = "OUTPOST 44 // SECURITY ASSESSMENT LOG";
                        title = "ON PROBATION";
                        subtitle = "PROVISIONAL RETENTION";
                        body = "You survived the rotation, but the logs show procedural lapses and delayed responses.\n\n"
                            + "The facility was not breached. Still, your errors and unhandled alarms have raised concerns with Command.\n\n"
                            + "You stay on duty under strict probation. There will be no second warning.";
                        break;

                    case CampaignEndingType.SecurityBreach:
                        accent = new Color(0.95f, 0.22f, 0.16f);
                        header = "OUTPOST 44 // NOTICE OF DISMISSAL";
                        title = "FIRED";
                        subtitle = "CONTRACT TERMINATED — BLACKLISTED";
                        body = "Your post is terminated effective immediately. Your checkpoint logs and the incidents you failed to contain have been forwarded to the facility's private contractors.\n\n"
                            + "Through the laboratory's connections, your name now sits on every security firm's blacklist.\n\n"
                            + "No one in this line of work will hire you again.";
                        break;

                    // Default covers every value not listed above, so any other ending value gets
                    // the killed-in-action screen.
                    default:
                        accent = new Color(0.8f, 0.08f, 0.06f);
                        header = "OUTPOST 44 // CASUALTY LOG";
                        title = "KILLED IN ACTION";
                        subtitle = "NO VITAL SIGNS DETECTED";
                        body = "The night guard was overcome at post. A predatory entity exploited the blind spots outside the booth.\n\n"
                            + (string.IsNullOrEmpty(reason) ? string.Empty : reason + "\n\n")
                            + "Outpost 44 has entered emergency lockdown. Your position will be refilled by morning.";
                        break;
                }

                fullBody = body;
                // Secondary elements use 75% of the accent with alpha forced to 1. For the
                // promotion accent (0.45, 1, 0.6), this gives (0.3375, 0.75, 0.45).
                Color dim = new Color(accent.r * 0.75f, accent.g * 0.75f, accent.b * 0.75f, 1f);

                headerText.text = header;
                headerText.color = dim;
                titleText.text = title;
                titleText.color = accent;
                subtitleText.text = subtitle;
                subtitleText.color = dim;
                titleRule.color = dim;
                recordHeader.color = dim;
                recordRule.color = dim;
                gradeText.color = new Color(accent.r, accent.g, accent.b, 0.85f);

                menu.NormalColor = dim;
                menu.SelectedColor = accent;
                // Disabled entries use 30% of the accent, below normal entries at 75% and the
                // selected entry at full accent.
                menu.DisabledColor = new Color(accent.r * 0.3f, accent.g * 0.3f, accent.b * 0.3f, 1f);
            }

            /// <summary>
            /// With no campaign manager, the processed, mimic and task counts stay 0 and the
            /// maximum stays 3. The night count comes from the day manager or defaults to 1. The
            /// grade is A for at most one violation and B otherwise, so 2 errors give B.
            /// </summary>
            void FillRecord()
            {
                int shifts;
                int processed = 0;
                int skinwalkers = 0;
                int tasks = 0;
                int maxShifts = 3;
                int errors = ErrorManager.Instance != null ? ErrorManager.Instance.CurrentErrors : 0;
                int tokens = EconomyManager.Instance != null ? EconomyManager.Instance.CurrentTokens : 0;
                string grade;

                if (CampaignManager.Instance != null)
                {
                    CampaignManager campaign = CampaignManager.Instance;
                    shifts = campaign.ShiftsCompleted;
                    processed = campaign.TotalPersonnelProcessed;
                    skinwalkers = campaign.TotalSkinwalkersStopped;
                    tasks = campaign.TotalTasksCompleted;
                    maxShifts = campaign.MaxCampaignDays;
                    grade = campaign.CalculateCampaignGrade();
                }
                else
                {
                    shifts = GameManager.Instance != null && GameManager.Instance.DayManager != null ? GameManager.Instance.DayManager.CurrentDay : 1;
                    grade = errors <= 1 ? "A" : "B";
                }

                recordLabels.text = "Nights survived\nStaff processed\nMimics stopped\nTasks resolved\nViolations\nTokens";
                // Seven values fill six lines because the first line joins nights and maximum, as
                // in 2/3.
                recordValues.text = string.Format("{0}/{1}\n{2}\n{3}\n{4}\n{5}\n{6}",
                    shifts, maxShifts, processed, skinwalkers, tasks, errors, tokens);
                gradeText.text = grade;
            }

            void Update()
            {
                if (!isEndingVisible)
                {
                    return;
                }

                // Unscaled time: the game clock is paused while the ending is up.
                shownTimer += Time.unscaledDeltaTime;

                // Backdrop alpha rises linearly to 0.96 over fadeSeconds. At 0.7s with the default
                // 1.4s, it is 0.48.
                backdrop.color = new Color(0.015f, 0.008f, 0.008f, Mathf.Clamp01(shownTimer / fadeSeconds) * 0.96f);
                // Content alpha stays clamped at 0 until 60% of fadeSeconds, then reaches 1 half a
                // second later.
                contentGroup.alpha = Mathf.Clamp01((shownTimer - fadeSeconds * 0.6f) / 0.5f);

                float typingStart = fadeSeconds;
                if (shownTimer < typingStart)
                {
                    return;
                }

                // A press before the menu appears reveals the whole body at once. After that,
                // presses are left to the menu.
                bool skip = GameInput.AnyPressed && !menuShown;
                // Mathf.Min keeps the count within the body, so Substring never runs past its end.
                // For example, 0.5s into typing at 70 per second gives 35 letters.
                int target = skip ? fullBody.Length : Mathf.Min(fullBody.Length, Mathf.FloorToInt((shownTimer - typingStart) * lettersPerSecond));
                // The text is rebuilt only when the count changes, not on every frame.
                if (target != typedLetters)
                {
                    typedLetters = target;
                    bodyText.text = fullBody.Substring(0, typedLetters);
                }

                // The frame on which typing completes only builds the menu. Keyboard handling
                // starts on the following frame.
                if (typedLetters >= fullBody.Length)
                {
                    if (!menuShown)
                    {
                        ShowMenu();
                    }
                    else
                    {
                        menu.HandleKeyboard();
                    }
                }
            }

            /// <summary>
            /// Restart is always offered. Loading appears only when a save exists, and main menu
            /// only when that scene can be loaded. Selection starts on the first enabled entry.
            /// </summary>
            void ShowMenu()
            {
                menuShown = true;
                menuRoot.SetActive(true);
                menu.Clear();

                menu.Add("RESTART CAMPAIGN", RestartCampaignFlow);

                if (SaveManager.Instance != null && SaveManager.Instance.HasSaveGame())
                {
                    menu.Add("LOAD LAST NIGHT", ReloadCheckpointFlow);
                }

                if (Application.CanStreamedLevelBeLoaded(MainMenuSceneName))
                {
                    menu.Add("MAIN MENU", GoToMainMenu);
                }

                menu.SelectFirstEnabled();
            }

            void Hide()
            {
                // Clearing the flag makes Update return early from the next frame on.
                isEndingVisible = false;
                canvas.enabled = false;
                menu.Clear();
            }

            void GoToMainMenu()
            {
                Hide();
                // Time.timeScale is a static setting that survives scene loads, so it is reset to
                // 1 before loading.
                Time.timeScale = 1f;
                SceneManager.LoadScene(MainMenuSceneName);
            }

            void RestartCampaignFlow()
            {
                Hide();

                // With a campaign manager, the restart is delegated to it. Otherwise the active
                // scene is reloaded, with the time scale reset first.
                if (CampaignManager.Instance != null)
                {
                    CampaignManager.Instance.RestartCampaign();
                }
                else
                {
                    Time.timeScale = 1f;
                    SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
                }
            }

            void ReloadCheckpointFlow()
            {
                Hide();
                // The static flag and the new attempt are set before the reload, so both are in
                // place when the active scene, reloaded by build index, starts again.
                SaveManager.LoadSaveOnSceneStart = true;
                ShiftPlanGenerator.NewAttempt();
                Time.timeScale = 1f;
                SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
            }
        }
    }
}
