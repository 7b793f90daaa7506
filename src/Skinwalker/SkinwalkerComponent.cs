/*
 * Marks an entity as an impostor, can give it a UV trace, and supplies fabricated answers to
 * screening questions. It registers itself with SkinwalkerManager in Awake and unregisters in
 * OnDestroy, but only when the manager instance already exists at that moment. Fake answers are
 * stored per question and matched by QuestionId. Reading them back falls back to one default line.
 */
using System.Collections.Generic;
using UnityEngine;
using Project.Data;
using Project.UV;

namespace Project.Skinwalker
{
    /// <summary>
    /// Skinwalker özelliği: bu bileşeni taşıyan varlık bir sahtekâr olarak işaretlenir,
    /// UV izi bırakabilir ve tarama sorularına önceden tanımlanmış sahte cevaplar verir
    /// (hafıza eksikliğini taklit eder).
    /// </summary>
    [DisallowMultipleComponent]
    public class SkinwalkerComponent : MonoBehaviour
    {
        [Header("Skinwalker State")]
        [Tooltip("Whether this entity is actively an impostor Skinwalker.")]
        [SerializeField] private bool isSkinwalker = true;

        [Header("UV Evidence")]
        [Tooltip("True if this creature produces UV-reactive biological traces.")]
        [SerializeField] private bool hasUVTrace = true;

        [Header("Impostor Dialogue Memory Limitation")]
        [Tooltip("Custom fabricated answers for specific questions to simulate memory failure.")]
        [SerializeField] private List<QuestionAnswerPair> fakeAnswers = new List<QuestionAnswerPair>();

        [Tooltip("Fallback answer returned when no custom fabricated answer is assigned.")]
        [SerializeField] private string defaultFakeAnswer = "I'll be in the lab catching up on paperwork.";

        public bool IsSkinwalker => isSkinwalker;
        public bool HasUVTrace => hasUVTrace;

        public void SetSkinwalker(bool state)
        {
            // Only flips the flag. Registration with the manager is unchanged, so impostor checks
            // read this flag rather than relying on registration.
            isSkinwalker = state;
        }

        public void SetUVTrace(bool state)
        {
            hasUVTrace = state;

            // The search includes inactive children, so a disabled trace still counts and no
            // second one is created. Clearing the flag leaves any existing trace object in place.
            if (state && GetComponentInChildren<UVTraceComponent>(true) == null)
            {
                GameObject traceObj = new GameObject("UV_Trace_Runtime");
                traceObj.transform.SetParent(transform, false);
                traceObj.AddComponent<UVTraceComponent>();
            }
        }

        private void Awake()
        {
            // A component whose Awake runs before the manager's Awake has set Instance is not
            // registered.
            if (SkinwalkerManager.Instance != null)
            {
                SkinwalkerManager.Instance.RegisterSkinwalker(this);
            }
        }

        private void OnDestroy()
        {
            if (SkinwalkerManager.Instance != null)
            {
                SkinwalkerManager.Instance.UnregisterSkinwalker(this);
            }
        }

        /// <summary>
        /// Assigns a specific fabricated answer to a standard screening question.
        /// </summary>
        public void SetFakeAnswer(DialogueQuestionSO question, string fakeAnswerText)
        {
            if (question == null)
            {
                return;
            }

            // Find returns the first pair with the same QuestionId and skips pairs with a null
            // Question. Removing that pair and appending the new one keeps one entry per id and
            // moves it to the end of the list.
            QuestionAnswerPair existing = fakeAnswers.Find(p => p.Question != null && p.Question.QuestionId == question.QuestionId);
            if (existing != null)
            {
                fakeAnswers.Remove(existing);
            }

            fakeAnswers.Add(new QuestionAnswerPair(question, fakeAnswerText));
        }

        /// <summary>
        /// Returns the configured fabricated answer, falling back to default pattern.
        /// </summary>
        public string GetFakeAnswer(DialogueQuestionSO question)
        {
            if (question == null)
            {
                return defaultFakeAnswer;
            }

            QuestionAnswerPair matching = fakeAnswers.Find(p => p.Question != null && p.Question.QuestionId == question.QuestionId);
            // An answer stored as null or empty also falls back, so calling SetFakeAnswer with
            // empty text behaves like having no entry.
            if (matching == null || string.IsNullOrEmpty(matching.AnswerText))
            {
                return defaultFakeAnswer;
            }

            return matching.AnswerText;
        }
    }
}
