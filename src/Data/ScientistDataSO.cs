using System;
using System.Collections.Generic;
using UnityEngine;

namespace Project.Data
{
    /// <summary>
    /// Represents a single predefined legitimate question-answer pair for a scientist.
    /// </summary>
    [Serializable]
    public class QuestionAnswerPair
    {
        [Tooltip("The question template being answered.")]
        [SerializeField] private DialogueQuestionSO question;

        [TextArea(2, 4)]
        [Tooltip("The legitimate, true answer given by this specific scientist.")]
        [SerializeField] private string answerText;

        public DialogueQuestionSO Question => question;
        public string AnswerText => answerText;

        public QuestionAnswerPair() { }
        public QuestionAnswerPair(DialogueQuestionSO q, string a)
        {
            question = q;
            answerText = a;
        }
    }

    /// <summary>
    /// Authored memory question for a named scientist (per-character, escalating reactions).
    /// </summary>
    [Serializable]
    public class ScientistMemoryQuestion
    {
        /// <summary>
        /// Memory and follow-up entries use public fields rather than private serialized ones.
        /// Their id strings are plain text, and nothing here checks them for uniqueness.
        /// </summary>
        public string id;

        [TextArea(1, 2)]
        public string question;

        [TextArea(2, 4)]
        public string answer;
    }

    /// <summary>
    /// Deception follow-up: asked when the player catches a lie; routes to realAnswer or fakeAnswer.
    /// </summary>
    [Serializable]
    public class ScientistFollowUp
    {
        public string memoryId;

        [TextArea(1, 2)]
        public string question;

        [TextArea(2, 4)]
        public string realAnswer;

        [TextArea(2, 4)]
        public string fakeAnswer;
    }

    /// <summary>
    /// ScriptableObject encompassing all legitimate knowledge, ID data, and personality traits for a scientist NPC.
    /// Used as the source of truth for dialogue verification minigames.
    /// </summary>
    [CreateAssetMenu(fileName = "Scientist_New", menuName = "Project/Data/Scientist Data")]
    public class ScientistDataSO : ScriptableObject
    {
        [Header("Legitimate Identity")]
        [Tooltip("Base ID badge data for this scientist.")]
        [SerializeField] private IDCardData identityData = new IDCardData();

        [Tooltip("Field of study or laboratory role.")]
        [SerializeField] private string specialization = "Anomalous Organism Research";

        [Header("Personality Lines")]
        [TextArea(2, 3)]
        [SerializeField] private string greetingEntry;

        [TextArea(2, 3)]
        [SerializeField] private string greetingExit;

        [Tooltip("Skinwalker hafızaya erişemez: ilk karşılaşma sorularına bu kaçamak cevabı verir.")]
        [TextArea(2, 3)]
        [SerializeField] private string evasiveAnswer;

        [TextArea(2, 3)]
        [SerializeField] private string tooManyQuestionsReaction;

        [TextArea(2, 3)]
        [SerializeField] private string idErrorReaction;

        [TextArea(2, 3)]
        [SerializeField] private string threatReaction;

        /// <summary>
        /// Kept alongside the single threatReaction field; AllThreatReactions merges both.
        /// </summary>
        [Tooltip("Pompalı doğrultulunca söylediği ek cümleler; threatReaction ile birlikte rastgele, tekrar etmeden seçilir.")]
        [SerializeField] private List<string> threatReactions = new List<string>();

        [Tooltip("Sabırla konuşulursa verdiği ipucu (isteğe bağlı).")]
        [TextArea(2, 3)]
        [SerializeField] private string calmReaction;

        /// <summary>
        /// This is the question budget per visit, with a default of 4. Nothing here clamps it, so
        /// zero or negative values pass through unchanged.
        /// </summary>
        [Tooltip("Bir ziyarette kaç soruya sabrı var.")]
        [SerializeField] private int patience = 4;

        [Header("Memory")]
        [SerializeField] private List<ScientistMemoryQuestion> memoryQuestions = new List<ScientistMemoryQuestion>();
        [SerializeField] private List<ScientistFollowUp> followUps = new List<ScientistFollowUp>();

        [Header("Dialogue Knowledge Base")]
        [Tooltip("Predefined legitimate answers for each question.")]
        [SerializeField] private List<QuestionAnswerPair> answerTable = new List<QuestionAnswerPair>();

        public string GreetingEntry => greetingEntry;
        public string GreetingExit => greetingExit;
        public string EvasiveAnswer => evasiveAnswer;
        public string TooManyQuestionsReaction => tooManyQuestionsReaction;
        public string IdErrorReaction => idErrorReaction;
        public string ThreatReaction => threatReaction;

        /// <summary>Pompalı doğrultulunca söylenebilecek tüm cümleler (Inspector'daki tekli alan dahil liste de).</summary>
        public List<string> AllThreatReactions()
        {
            // A new list is built on each call, so callers may modify it freely. The single field
            // comes first, then the list entries, skipping blank lines and exact duplicates. The
            // result is empty when nothing is authored.
            var list = new List<string>();
            if (!string.IsNullOrWhiteSpace(threatReaction)) list.Add(threatReaction);
            foreach (string line in threatReactions)
            {
                if (!string.IsNullOrWhiteSpace(line) && !list.Contains(line)) list.Add(line);
            }
            return list;
        }
        public string CalmReaction => calmReaction;
        public int Patience => patience;
        public IReadOnlyList<ScientistMemoryQuestion> MemoryQuestions => memoryQuestions;
        public IReadOnlyList<ScientistFollowUp> FollowUps => followUps;

        public IDCardData IdentityData => identityData;
        public string Specialization => specialization;
        public IReadOnlyList<QuestionAnswerPair> AnswerTable => answerTable;

        /// <summary>
        /// Returns this scientist's predefined legitimate answer to a specific question,
        /// or falls back to a generic scientific answer if not found in the table.
        /// </summary>
        public string GetLegitimateAnswer(DialogueQuestionSO question)
        {
            // A null question gets a fixed reply rather than an exception.
            if (question == null) return "No comment.";

            // Matched by QuestionId, not by asset reference, so separate question assets that
            // share an id get the same answer. The first matching pair wins.
            QuestionAnswerPair pair = answerTable.Find(p => p.Question != null && p.Question.QuestionId == question.QuestionId);
            if (pair == null)
            {
                // The return value cannot tell this fallback apart from an authored answer;
                // HasAnswerFor can.
                return "I don't recall anything about that.";
            }

            // May be null or empty if the pair was added without answer text.
            return pair.AnswerText;
        }

        /// <summary>
        /// Checks if this scientist has a predefined answer for the given question.
        /// </summary>
        public bool HasAnswerFor(DialogueQuestionSO question)
        {
            if (question == null) return false;
            // Uses the same id rule as GetLegitimateAnswer, so the two always agree on which
            // questions are covered.
            return answerTable.Exists(p => p.Question != null && p.Question.QuestionId == question.QuestionId);
        }
    }
}
