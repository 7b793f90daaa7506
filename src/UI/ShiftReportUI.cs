/*
 * Builds and runs the end-of-shift report overlay and the fade into the next night. Event handlers
 * from the day, checkpoint and task managers fill per-shift counters between a shift's start and
 * end. When the shift ends, ShowReport writes those counters, the error and token totals and a
 * grade into a screen-space canvas built once in Awake. Update fades the canvas in and then passes
 * keyboard input to the menu. Choosing the next night runs a coroutine that tweens values which
 * OnGUI draws as a black overlay with the night title, and it advances the day while the screen is
 * black.
 */
using System;
using System.Collections;
using Project.Campaign;
using Project.Checkpoint;
using Project.Core;
using Project.Data;
using Project.NPC;
using Project.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Project.UI
{
    /// <summary>
    /// End-of-shift report. Tallies the night's decisions and completed tasks, shows
    /// violations, the token balance and a rating, then offers the next night, the final
    /// report on the last night, or the main menu. The next-night transition fades the
    /// screen to black with the night title drawn on top.
    /// </summary>
    [DisallowMultipleComponent]
    public class ShiftReportUI : MonoBehaviour
    {
        /// <summary>
        /// Used both to check whether the scene can be loaded and to load it, so the main menu
        /// entry appears only when that load can succeed.
        /// </summary>
        private const string MainMenuSceneName = "MainMenu";

        [Header("Display State")]
        [SerializeField] private bool isReportVisible;

        /// <summary>
        /// These four counters are reset on shift start and only ever incremented by the event
        /// handlers. Correct plus wrong decisions always equals the inspected count.
        /// </summary>
        private int shiftInspectedCount;
        private int shiftCorrectDecisions;
        private int shiftWrongDecisions;
        private int shiftTasksCompleted;
        /// <summary>
        /// Token snapshot taken at shift start, used to show how many tokens the night gained or
        /// lost.
        /// </summary>
        private int tokensAtShiftStart;
        /// <summary>
        /// Starts at 1 so a report shown before any shift event still has a valid night number.
        /// </summary>
        private int reportedDay = 1;

        private DayManager dayManager;

        private Canvas canvas;
        private CanvasGroup rootGroup;
        private CanvasGroup contentGroup;
        private Text titleText;
        private Text labelsText;
        private Text valuesText;
        private Text gradeText;
        private Text noteText;
        private RetroMenu menu;
        private float shownTimer;
        private Texture2D scanlineTexture;
        private Texture2D vignetteTexture;

        private AudioSource audioSource;
        private AudioClip blipClip;
        private AudioClip confirmClip;

        /// <summary>
        /// 0 to 1 alpha of the full-screen black overlay drawn in OnGUI. Only NextNightRoutine
        /// drives it.
        /// </summary>
        private float screenFade;
        private float fadeTextAlpha;
        private string fadeTitle;
        private string fadeSubtitle;
        /// <summary>
        /// True for most of the next-night coroutine. It keeps IsReportVisible true and stops
        /// Update from touching alphas the coroutine now controls.
        /// </summary>
        private bool transitioning;
        private GUIStyle fadeTitleStyle;
        private GUIStyle fadeSubtitleStyle;

        public static ShiftReportUI Instance { get; private set; }

        /// <summary>
        /// Also true during the transition, so other code treats the fade as if the report were
        /// still up.
        /// </summary>
        public bool IsReportVisible => isReportVisible || transitioning;

        private void Awake()
        {
            // A duplicate destroys only this component, not its GameObject, and skips all setup.
            if (Instance != null && Instance != this)
            {
                Destroy(this);
                return;
            }

            Instance = this;
            isReportVisible = false;

            // The source is forced to 2D so UI sounds play at full level wherever the host object
            // is.
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.spatialBlend = 0f;
            blipClip = RetroUI.CreateBlip("ReportBlip", 1200f, 0.03f, 0.3f);
            confirmClip = RetroUI.CreateBlip("ReportConfirm", 700f, 0.12f, 0.35f);

            // The canvas is built here, before Start binds events, so ShowReport never finds null
            // UI references.
            BuildCanvas();
        }

        private void Start()
        {
            // Events are bound in Start rather than Awake so that the other managers' Awake calls
            // have already set their instances.
            dayManager = FindFirstObjectByType<DayManager>();
            BindEvents();
        }

        private void OnDestroy()
        {
            // Textures created at runtime are not released with the GameObject, so they are
            // destroyed here by hand.
            UnbindEvents();
            if (scanlineTexture != null)
            {
                Destroy(scanlineTexture);
            }
            if (vignetteTexture != null)
            {
                Destroy(vignetteTexture);
            }
            // Only the live singleton clears the static reference, so a destroyed duplicate can't
            // remove it.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void BindEvents()
        {
            if (dayManager != null)
            {
                dayManager.OnShiftStarted += HandleShiftStarted;
                dayManager.OnShiftEnded += HandleShiftEnded;
            }
            if (CheckpointManager.Instance != null)
            {
                CheckpointManager.Instance.OnDecisionEvaluated += HandleDecisionEvaluated;
            }
            if (TaskManager.Instance != null)
            {
                TaskManager.Instance.OnTaskResolved += HandleTaskResolved;
            }
        }

        private void UnbindEvents()
        {
            if (dayManager != null)
            {
                dayManager.OnShiftStarted -= HandleShiftStarted;
                dayManager.OnShiftEnded -= HandleShiftEnded;
            }
            if (CheckpointManager.Instance != null)
            {
                CheckpointManager.Instance.OnDecisionEvaluated -= HandleDecisionEvaluated;
            }
            if (TaskManager.Instance != null)
            {
                TaskManager.Instance.OnTaskResolved -= HandleTaskResolved;
            }
        }

        private void HandleShiftStarted(int day)
        {
            reportedDay = day;
            ResetShiftStats();
            // Falls back to 0 when there is no economy manager, so the later delta then equals the
            // whole balance.
            tokensAtShiftStart = EconomyManager.Instance != null ? EconomyManager.Instance.CurrentTokens : 0;
            // Clears any report still on screen as the new shift begins.
            HideReport();
        }

        private void HandleShiftEnded(int day)
        {
            reportedDay = day;
            ShowReport();
        }

        private void HandleDecisionEvaluated(NPCController npc, CheckpointDecisionType decision, bool isCorrect)
        {
            shiftInspectedCount++;
            if (isCorrect)
            {
                shiftCorrectDecisions++;
                return;
            }
            shiftWrongDecisions++;
        }

        /// <summary>
        /// Only tasks that end in the Completed state count. Any other resolution is ignored.
        /// </summary>
        private void HandleTaskResolved(TaskBase task)
        {
            if (task != null && task.CurrentState == TaskState.Completed)
            {
                shiftTasksCompleted++;
            }
        }

        private void ResetShiftStats()
        {
            shiftInspectedCount = 0;
            shiftCorrectDecisions = 0;
            shiftWrongDecisions = 0;
            shiftTasksCompleted = 0;
        }

        /// <summary>
        /// S needs no violations and no wrong decisions. Zero violations with any wrong decision
        /// drops to A, the same as one violation. Two violations give B, and three or more give C.
        /// </summary>
        private string CalculatePerformanceGrade(int errors)
        {
            if (errors == 0 && shiftWrongDecisions == 0)
            {
                return "S";
            }
            if (errors <= 1)
            {
                return "A";
            }
            if (errors <= 2)
            {
                return "B";
            }
            return "C";
        }

        private void BuildCanvas()
        {
            Font hudFont = RetroUI.HudFont;
            Color brightTextColor = new Color(0.9f, 0.88f, 0.78f);
            Color dimTextColor = new Color(0.62f, 0.6f, 0.52f);
            Color accentColor = new Color(1f, 0.78f, 0.3f);

            GameObject canvasObject = new GameObject("ShiftReport_Canvas");
            canvasObject.transform.SetParent(transform, false);
            canvas = canvasObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // A high sorting order keeps this overlay above screen-space canvases with lower
            // orders.
            canvas.sortingOrder = 940;

            CanvasScaler scaler = canvasObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            // Matching height fully means the layout scales with screen height. At 1280x720
            // everything is drawn at two thirds of the 1920x1080 size.
            scaler.matchWidthOrHeight = 1f;
            canvasObject.AddComponent<GraphicRaycaster>();
            // The root CanvasGroup fades the backdrop and everything else together. contentGroup
            // below fades only the text and menu, so the dark backdrop can arrive first.
            rootGroup = canvasObject.AddComponent<CanvasGroup>();

            RetroUI.Stretch(RetroUI.CreateImage("Backdrop", canvasObject.transform, new Color(0.012f, 0.012f, 0.012f, 0.9f)).rectTransform);

            vignetteTexture = RetroUI.CreateVignetteTexture(64, 36, 0.9f);
            // Created before Content, so the vignette sits behind the text.
            RawImage vignette = RetroUI.CreateUIObject("Vignette", canvasObject.transform).AddComponent<RawImage>();
            RetroUI.Stretch(vignette.rectTransform);
            vignette.texture = vignetteTexture;
            vignette.raycastTarget = false;

            GameObject content = RetroUI.CreateUIObject("Content", canvasObject.transform);
            RetroUI.Stretch(content.GetComponent<RectTransform>());
            contentGroup = content.AddComponent<CanvasGroup>();

            Text header = RetroUI.CreateText("Header", content.transform, hudFont, 24, dimTextColor, TextAnchor.MiddleLeft);
            RetroUI.Place(header.rectTransform, 0.07f, 0.85f, 0.7f, 0.9f);
            header.text = "OUTPOST 44 // END OF SHIFT REPORT";

            titleText = RetroUI.CreateText("Title", content.transform, hudFont, 84, brightTextColor, TextAnchor.MiddleLeft);
            titleText.fontStyle = FontStyle.Bold;
            titleText.horizontalOverflow = HorizontalWrapMode.Overflow;
            RetroUI.Place(titleText.rectTransform, 0.07f, 0.72f, 0.95f, 0.86f);

            // A thin horizontal line under the title. Its height is only 0.0025 of the screen.
            RetroUI.Place(RetroUI.CreateImage("Rule", content.transform, dimTextColor).rectTransform, 0.072f, 0.71f, 0.93f, 0.7125f);

            labelsText = RetroUI.CreateText("Labels", content.transform, hudFont, 30, dimTextColor, TextAnchor.UpperLeft);
            labelsText.lineSpacing = 1.3f;
            RetroUI.Place(labelsText.rectTransform, 0.072f, 0.36f, 0.42f, 0.68f);

            valuesText = RetroUI.CreateText("Values", content.transform, hudFont, 30, brightTextColor, TextAnchor.UpperRight);
            valuesText.lineSpacing = 1.3f;
            // The values column overlaps the labels box horizontally. Right alignment pushes the
            // numbers away from the left-aligned labels, and the matching font size and line
            // spacing keep each value level with its label.
            RetroUI.Place(valuesText.rectTransform, 0.36f, 0.36f, 0.56f, 0.68f);

            Text gradeCaption = RetroUI.CreateText("GradeCaption", content.transform, hudFont, 24, dimTextColor, TextAnchor.MiddleCenter);
            RetroUI.Place(gradeCaption.rectTransform, 0.66f, 0.62f, 0.9f, 0.68f);
            gradeCaption.text = "SHIFT RATING";

            gradeText = RetroUI.CreateText("Grade", content.transform, hudFont, 200, accentColor, TextAnchor.MiddleCenter);
            gradeText.fontStyle = FontStyle.Bold;
            gradeText.horizontalOverflow = HorizontalWrapMode.Overflow;
            gradeText.verticalOverflow = VerticalWrapMode.Overflow;
            RetroUI.Place(gradeText.rectTransform, 0.66f, 0.36f, 0.9f, 0.62f);
            // The large grade letter is tilted and allowed to overflow its box, so the 200-point
            // glyph is not clipped.
            gradeText.rectTransform.localRotation = Quaternion.Euler(0f, 0f, -10f);

            noteText = RetroUI.CreateText("Note", content.transform, hudFont, 24, dimTextColor, TextAnchor.UpperLeft);
            RetroUI.Place(noteText.rectTransform, 0.072f, 0.3f, 0.93f, 0.35f);

            GameObject menuObject = RetroUI.CreateUIObject("Menu", content.transform);
            RetroUI.Place(menuObject.GetComponent<RectTransform>(), 0.065f, 0.08f, 0.7f, 0.29f);
            VerticalLayoutGroup layout = menuObject.AddComponent<VerticalLayoutGroup>();
            layout.childAlignment = TextAnchor.UpperLeft;
            layout.childControlHeight = true;
            layout.childControlWidth = true;
            layout.childForceExpandHeight = false;
            layout.childForceExpandWidth = true;
            layout.spacing = 4f;

            // The menu only plays sounds through these callbacks. Navigation and selection logic
            // belong to RetroMenu.
            menu = new RetroMenu(menuObject.transform, hudFont, 36)
            {
                NormalColor = dimTextColor,
                SelectedColor = accentColor,
                DisabledColor = new Color(0.3f, 0.3f, 0.26f),
                OnNavigate = () => audioSource.PlayOneShot(blipClip),
                OnConfirm = () => audioSource.PlayOneShot(confirmClip)
            };

            scanlineTexture = RetroUI.CreateScanlineTexture(0.2f);
            // Added last, so the scanlines draw over every other element. Like the vignette,
            // raycasting is off so they don't block clicks on the menu.
            RawImage scanlines = RetroUI.CreateUIObject("Scanlines", canvasObject.transform).AddComponent<RawImage>();
            RetroUI.Stretch(scanlines.rectTransform);
            scanlines.texture = scanlineTexture;
            // A UV height of 360 repeats the scanline pattern 360 times down the screen when the
            // texture wraps.
            scanlines.uvRect = new Rect(0f, 0f, 1f, 360f);
            scanlines.raycastTarget = false;

            // The canvas is built hidden. ShowReport enables it.
            canvas.enabled = false;
        }

        private void ShowReport()
        {
            // No report is shown once the game is over.
            if (GameManager.Instance != null && GameManager.Instance.CurrentState == GameState.GameOver)
            {
                return;
            }

            isReportVisible = true;
            shownTimer = 0f;
            // The menu needs an EventSystem for selection, so one is ensured before the menu is
            // filled.
            RetroUI.EnsureEventSystem();

            int errors = ErrorManager.Instance != null ? ErrorManager.Instance.CurrentErrors : 0;
            // Defaults of 0 errors out of 3 and 0 tokens are used when the managers are missing.
            int maxErrors = ErrorManager.Instance != null ? ErrorManager.Instance.MaxErrorCapacity : 3;
            int tokens = EconomyManager.Instance != null ? EconomyManager.Instance.CurrentTokens : 0;
            int tokenDelta = tokens - tokensAtShiftStart;

            titleText.text = string.Format("NIGHT {0} SURVIVED", reportedDay);
            labelsText.text = "Staff inspected\nCorrect decisions\nWrong decisions\nTasks completed\nViolations\nToken balance";
            // Produces six lines in the same order as the labels. The last line shows the balance
            // and a signed delta. For example, a start of 40 and a current 55 gives "55 T (+15)".
            // A current 30 gives "30 T (-10)", with the minus coming from the number itself, and
            // no change shows "+0".
            valuesText.text = string.Format("{0}\n{1}\n{2}\n{3}\n{4}/{5}\n",
                    shiftInspectedCount, shiftCorrectDecisions, shiftWrongDecisions, shiftTasksCompleted, errors, maxErrors)
                + string.Format("{0} T ({1}{2})", tokens, tokenDelta >= 0 ? "+" : string.Empty, tokenDelta);
            gradeText.text = CalculatePerformanceGrade(errors);
            // This is the default note. It is replaced below on the final night.
            noteText.text = "Progress saved. Your violation record is cleared for the next night; upgrades stay.";

            // Entries are rebuilt on every show, because which entries appear depends on the night
            // and on whether the scene is available.
            menu.Clear();
            int finalDay = CampaignManager.Instance != null ? CampaignManager.Instance.MaxCampaignDays : 3;
            // Uses >= so a night past the campaign length still offers the final report instead of
            // another night. With no campaign manager the campaign is treated as three nights.
            if (reportedDay >= finalDay)
            {
                noteText.text = "This was the final night of your rotation.";
                menu.Add("SUBMIT FINAL REPORT", CompleteCampaign, null, null);
            }
            else
            {
                menu.Add(string.Format("START NIGHT {0}", reportedDay + 1), StartNextShift, null, null);
            }
            if (Application.CanStreamedLevelBeLoaded(MainMenuSceneName))
            {
                menu.Add("MAIN MENU", GoToMainMenu, null, null);
            }
            menu.SelectFirstEnabled();

            // Both groups start transparent and non-interactive. Update then fades them in, so a
            // key held from gameplay can't pick an entry right away.
            rootGroup.alpha = 0f;
            contentGroup.alpha = 0f;
            contentGroup.interactable = false;
            canvas.enabled = true;
        }

        private void HideReport()
        {
            isReportVisible = false;
            if (canvas != null)
            {
                canvas.enabled = false;
            }
        }

        private void Update()
        {
            if (!isReportVisible || transitioning)
            {
                return;
            }

            // Uses unscaled time so the fade and menu still run whatever Time.timeScale is.
            shownTimer += Time.unscaledDeltaTime;
            // The backdrop eases in from 0.25 s to 1.35 s. The content eases in from 1.0 s to 1.7
            // s, and the menu accepts input after 1.5 s, so it is mostly visible before it
            // responds.
            rootGroup.alpha = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((shownTimer - 0.25f) / 1.1f));
            contentGroup.alpha = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((shownTimer - 1f) / 0.7f));
            if (shownTimer > 1.5f)
            {
                contentGroup.interactable = true;
                menu.HandleKeyboard();
            }
        }

        private void StartNextShift()
        {
            // Stops a second confirm from starting another transition, which would advance the day
            // twice.
            if (transitioning)
            {
                return;
            }
            StartCoroutine(NextNightRoutine());
        }

        private IEnumerator NextNightRoutine()
        {
            transitioning = true;
            contentGroup.interactable = false;

            int nextDay = reportedDay + 1;
            fadeTitle = string.Format("NIGHT {0}", nextDay);
            fadeSubtitle = GameCalendar.DateForDay(nextDay) + "  //  OUTPOST 44  //  NIGHT SHIFT";
            fadeTextAlpha = 0f;

            // Order matters. The content fades out, the screen goes black, and only then is the
            // canvas hidden, so the hide is never seen. The title then fades in.
            yield return Animate(0.45f, t => contentGroup.alpha = 1f - t);
            yield return Animate(0.6f, t => screenFade = t);
            HideReport();
            yield return Animate(0.8f, t => fadeTextAlpha = t);

            if (dayManager != null)
            {
                // The day is advanced while the screen is fully black and the title is showing, so
                // any scene changes it causes stay hidden.
                dayManager.AdvanceToNextDay(true);
            }

            yield return new WaitForSecondsRealtime(1.4f);
            yield return Animate(0.6f, t => fadeTextAlpha = 1f - t);
            // Cleared before the final fade-in, so IsReportVisible turns false and gameplay can
            // resume while the black overlay fades away.
            transitioning = false;
            yield return Animate(1.6f, t => screenFade = 1f - t);
            // Forces the overlay fully off so OnGUI stops drawing.
            screenFade = 0f;
        }

        /// <summary>
        /// Calls step once per frame with an eased 0 to 1 value based on unscaled time. It always
        /// ends with step(1), so the target is reached exactly even if the last frame falls short.
        /// A zero duration skips the loop and applies only the final value.
        /// </summary>
        private static IEnumerator Animate(float duration, Action<float> step)
        {
            for (float time = 0f; time < duration; time += Time.unscaledDeltaTime)
            {
                step(Mathf.SmoothStep(0f, 1f, time / duration));
                yield return null;
            }
            step(1f);
        }

        private void OnGUI()
        {
            if (screenFade <= 0.001f)
            {
                return;
            }

            // A negative depth draws this OnGUI above other OnGUI calls with higher depth. The
            // previous GUI color is saved and restored so other drawing is not tinted.
            GUI.depth = -1000;
            Color previousColor = GUI.color;
            GUI.color = new Color(0f, 0f, 0f, screenFade);
            GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), Texture2D.whiteTexture);

            if (fadeTextAlpha > 0.001f && !string.IsNullOrEmpty(fadeTitle))
            {
                // Text scales with screen height against a 1080-pixel reference. At 720 pixels the
                // scale is 0.667, giving a 64-pixel title and a 17-pixel subtitle.
                float scale = Screen.height / 1080f;
                // The styles are created lazily inside OnGUI because GUI.skin can only be used
                // there. They are then reused on later frames.
                if (fadeTitleStyle == null)
                {
                    fadeTitleStyle = new GUIStyle(GUI.skin.label)
                    {
                        font = RetroUI.HudFont,
                        alignment = TextAnchor.MiddleCenter,
                        fontStyle = FontStyle.Bold,
                        clipping = TextClipping.Overflow
                    };
                    fadeSubtitleStyle = new GUIStyle(GUI.skin.label)
                    {
                        font = RetroUI.HudFont,
                        alignment = TextAnchor.MiddleCenter,
                        clipping = TextClipping.Overflow
                    };
                }

                fadeTitleStyle.fontSize = Mathf.RoundToInt(96f * scale);
                fadeSubtitleStyle.fontSize = Mathf.RoundToInt(26f * scale);
                fadeTitleStyle.normal.textColor = Color.white;
                fadeSubtitleStyle.normal.textColor = Color.white;

                // Text alpha is multiplied by the overlay alpha, so the title can never be
                // brighter than the black behind it. Its RGB values match the report's bright and
                // dim text colors.
                float alpha = fadeTextAlpha * screenFade;
                float centerY = Screen.height * 0.5f;
                GUI.color = new Color(0.9f, 0.88f, 0.78f, alpha);
                // The title box ends 10 scaled pixels above centre, and the subtitle starts 20
                // below, leaving a small gap.
                GUI.Label(new Rect(0f, centerY - 120f * scale, Screen.width, 130f * scale), fadeTitle, fadeTitleStyle);
                GUI.color = new Color(0.62f, 0.6f, 0.52f, alpha);
                GUI.Label(new Rect(0f, centerY + 20f * scale, Screen.width, 40f * scale), fadeSubtitle, fadeSubtitleStyle);
            }

            GUI.color = previousColor;
        }

        private void CompleteCampaign()
        {
            // The report is hidden before the ending is evaluated, so whatever the ending shows is
            // not covered by this canvas.
            HideReport();
            if (CampaignManager.Instance != null)
            {
                CampaignManager.Instance.EvaluateFinalCampaignEnding();
            }
        }

        private void GoToMainMenu()
        {
            HideReport();
            // Restores normal time before loading, so the menu scene does not inherit a changed
            // time scale.
            Time.timeScale = 1f;
            SceneManager.LoadScene(MainMenuSceneName);
        }

        public void DebugShowReport()
        {
            ShowReport();
        }
    }
}
