using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Project.Checkpoint;
using Project.Core;
using Project.Data;
using Project.Skinwalker;
using Project.UI;

namespace Project.Scientist
{
    /// <summary>
    /// Booth conversation with a waiting scientist. Builds its own canvas in code: the speaker,
    /// the last spoken line and a list of questions. Answers go through ScientistComponent and
    /// are recorded and checked for consistency in ScientistSystem.
    /// </summary>
    [DisallowMultipleComponent]
    public class ScientistDialogueUI : MonoBehaviour
    {
        public static ScientistDialogueUI Instance { get; private set; }
        public static bool IsOpen { get; private set; }
        /// <summary>
        /// True from Close until this component's LateUpdate in the same frame.
        /// </summary>
        public static bool JustClosedThisFrame { get; private set; }

        [Header("Palette")]
        [SerializeField] private Color speakerColor = new Color(0.86f, 0.75f, 0.52f);
        [SerializeField] private Color lineColor = new Color(0.95f, 0.95f, 0.93f);
        [SerializeField] private Color phosphor = new Color(0.400f, 1.000f, 0.550f, 1f);
        [SerializeField] private Color dimPhosphor = new Color(0.170f, 0.500f, 0.250f, 1f);

        private Canvas canvas;
        private Text speakerText;
        private Text lineText;
        private RetroMenu menu;
        private Font font;

        private ScientistComponent current;
        private string employeeId;
        private string scientistName;
        private int questionsAsked;
        private int openedFrame = -1;
        private readonly HashSet<string> answeredMemories = new HashSet<string>();

        public static Font LoadDialogueFont()
        {
            return Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        }

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
            font = LoadDialogueFont();
            BuildCanvas();
        }

        private void OnDestroy()
        {
            if (Instance != this) return;
            Instance = null;
            IsOpen = false;
        }

        public void OpenDialogue(ScientistComponent scientist)
        {
            if (IsOpen || scientist == null || scientist.ScientistData == null) return;

            ScientistDataSO data = scientist.ScientistData;
            current = scientist;
            employeeId = data.IdentityData != null ? data.IdentityData.EmployeeId : data.name;
            scientistName = data.IdentityData != null ? data.IdentityData.EmployeeName : "Scientist";
            questionsAsked = 0;
            answeredMemories.Clear();
            // Recording the frame stops Update from reading the opening press as a menu press.
            openedFrame = Time.frameCount;
            IsOpen = true;

            // A card the personnel database rejects gets the scientist's ID-error line instead of
            // the greeting.
            string line = scientist.Controller != null && scientist.Controller.IsExitingFacility
                ? data.GreetingExit
                : data.GreetingEntry;
            if (!string.IsNullOrEmpty(data.IdErrorReaction) && !CardVerifies(scientist))
            {
                line = data.IdErrorReaction;
            }
            Say(line);
            BuildQuestions();
            canvas.enabled = true;
        }

        public void Close()
        {
            if (!IsOpen) return;
            IsOpen = false;
            JustClosedThisFrame = true;
            current = null;
            canvas.enabled = false;
        }

        /// <summary>
        /// A question from the scientist's answer table. The answer of an earlier visit is checked
        /// against tonight's; a first answer is recorded.
        /// </summary>
        public void Ask(DialogueQuestionSO question)
        {
            if (!IsOpen || question == null || !SpendPatience()) return;
            string answer = current.AnswerQuestion(question);
            if (IsFirstAnswer(question.QuestionId, answer))
                ScientistSystem.Instance.RecordAnswer(employeeId, scientistName, question, answer);
            Say(answer);
        }

        /// <summary>
        /// A memory question. A skinwalker has no access to the scientist's memories and gives the
        /// evasive answer. Answering unlocks the follow-ups on that memory.
        /// </summary>
        public void AskMemory(ScientistMemoryQuestion memory)
        {
            if (!IsOpen || memory == null || !SpendPatience()) return;
            string answer = IsSkinwalker() ? current.ScientistData.EvasiveAnswer : memory.answer;
            if (IsFirstAnswer(memory.id, answer))
                ScientistSystem.Instance.RecordMemory(employeeId, scientistName, memory.id, answer);
            answeredMemories.Add(memory.id);
            Say(answer);
            BuildQuestions();
        }

        /// <summary>
        /// A follow-up on an answered memory: the real scientist gives the real answer, a
        /// skinwalker the fake one, and the answer is reported against the real one.
        /// </summary>
        public void AskFollowUp(ScientistFollowUp followUp)
        {
            if (!IsOpen || followUp == null || !SpendPatience()) return;
            string answer = IsSkinwalker() ? followUp.fakeAnswer : followUp.realAnswer;
            bool isConsistent = string.Equals(answer?.Trim(), followUp.realAnswer?.Trim(), StringComparison.OrdinalIgnoreCase);
            ScientistSystem.Instance?.ReportConsistency(employeeId, followUp.memoryId, isConsistent);
            Say(answer);
        }

        private void Update()
        {
            if (!IsOpen) return;
            // The scientist was shot, taken by a creature or sent on while the dialogue was open.
            if (current == null || current.Controller == null || !current.Controller.IsWaitingAtBooth)
            {
                Close();
                return;
            }
            if (Time.frameCount == openedFrame) return;
            if (GameInput.BackPressed)
            {
                Close();
                return;
            }
            menu.HandleKeyboard();
        }

        private void LateUpdate()
        {
            if (JustClosedThisFrame) JustClosedThisFrame = false;
        }

        /// <summary>
        /// Counts the question's use; an answer to a question from an earlier visit is checked
        /// against the recorded one. True when this is the question's first answer, to be recorded.
        /// </summary>
        private bool IsFirstAnswer(string questionId, string answer)
        {
            ScientistSystem system = ScientistSystem.Instance;
            if (system == null) return false;
            system.RegisterQuestionUsage(employeeId, scientistName, questionId, true);
            if (system.IsQuestionFromPreviousEncounter(employeeId, questionId))
            {
                system.CheckConsistency(employeeId, questionId, answer);
                return false;
            }
            return !system.IsQuestionAskedInCurrentEncounter(employeeId, questionId);
        }

        private bool SpendPatience()
        {
            // Past the visit's question budget every question gets the too-many-questions line.
            if (questionsAsked >= current.ScientistData.Patience)
            {
                Say(current.ScientistData.TooManyQuestionsReaction);
                return false;
            }
            questionsAsked++;
            return true;
        }

        private bool IsSkinwalker()
        {
            SkinwalkerComponent skinwalker = current.GetComponent<SkinwalkerComponent>();
            return skinwalker != null && skinwalker.IsSkinwalker;
        }

        private static bool CardVerifies(ScientistComponent scientist)
        {
            PersonnelDatabaseSO database = CheckpointManager.Instance != null ? CheckpointManager.Instance.Database : null;
            if (database == null || scientist.Controller == null || scientist.Controller.CardData == null) return true;
            return database.VerifyCard(scientist.Controller.CardData, out _);
        }

        private void Say(string line)
        {
            speakerText.text = scientistName;
            lineText.text = string.IsNullOrEmpty(line) ? "..." : line;
        }

        private void BuildQuestions()
        {
            menu.Clear();
            ScientistDataSO data = current.ScientistData;
            foreach (QuestionAnswerPair pair in data.AnswerTable)
            {
                DialogueQuestionSO question = pair.Question;
                if (question != null) menu.Add(question.QuestionText, () => Ask(question));
            }
            foreach (ScientistMemoryQuestion memory in data.MemoryQuestions)
            {
                menu.Add(memory.question, () => AskMemory(memory));
            }
            foreach (ScientistFollowUp followUp in data.FollowUps)
            {
                if (answeredMemories.Contains(followUp.memoryId)) menu.Add(followUp.question, () => AskFollowUp(followUp));
            }
            menu.Add("GOODBYE", Close);
            menu.SelectFirstEnabled();
        }

        private void BuildCanvas()
        {
            GameObject canvasHost = new GameObject("ScientistDialogue_Canvas");
            canvasHost.transform.SetParent(transform, false);
            canvas = canvasHost.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 800;
            CanvasScaler scaler = canvasHost.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 1f;
            canvasHost.AddComponent<GraphicRaycaster>();

            Image strip = RetroUI.CreateImage("Strip", canvasHost.transform, new Color(0f, 0f, 0f, 0.88f));
            RetroUI.Place(strip.rectTransform, 0f, 0f, 1f, 0.45f);

            speakerText = RetroUI.CreateText("Speaker", canvasHost.transform, font, 30, speakerColor, TextAnchor.LowerLeft);
            RetroUI.Place(speakerText.rectTransform, 0.06f, 0.39f, 0.7f, 0.44f);
            lineText = RetroUI.CreateText("Line", canvasHost.transform, font, 32, lineColor, TextAnchor.UpperLeft);
            RetroUI.Place(lineText.rectTransform, 0.06f, 0.29f, 0.94f, 0.39f);

            GameObject listHost = RetroUI.CreateUIObject("Questions", canvasHost.transform);
            RetroUI.Place(listHost.GetComponent<RectTransform>(), 0.06f, 0.05f, 0.94f, 0.28f);
            VerticalLayoutGroup layout = listHost.AddComponent<VerticalLayoutGroup>();
            layout.childAlignment = TextAnchor.UpperLeft;
            layout.childControlHeight = true;
            layout.childControlWidth = true;
            layout.childForceExpandHeight = false;
            layout.childForceExpandWidth = true;
            layout.spacing = 2f;
            menu = new RetroMenu(listHost.transform, font, 26);
            menu.NormalColor = dimPhosphor;
            menu.SelectedColor = phosphor;

            Text footer = RetroUI.CreateText("Footer", canvasHost.transform, font, 18, dimPhosphor, TextAnchor.MiddleLeft);
            RetroUI.Place(footer.rectTransform, 0.06f, 0.005f, 0.94f, 0.04f);
            footer.text = "[W/S | D-PAD] SELECT    [ENTER | A] ASK    [ESC | B] LEAVE";

            canvas.enabled = false;
        }
    }
}
