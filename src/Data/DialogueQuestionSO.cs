/*
 * Read-only asset describing one dialogue question: an ID, the text shown to the player and a
 * category, all set in the inspector and exposed through getters.
 */
using UnityEngine;

namespace Project.Data
{
    [CreateAssetMenu(fileName = "Question_New", menuName = "Project/Data/Dialogue Question")]
    public class DialogueQuestionSO : ScriptableObject
    {
        [Header("Identification")]
        [Tooltip("Unique ID for this question template.")]
        [SerializeField] private string questionId = "q_weekend_plan";

        [Header("Dialogue Content")]
        [Tooltip("Question text displayed to the player on the checkpoint dialogue interface.")]
        [TextArea(2, 3)]
        [SerializeField] private string questionText = "What are your plans for the upcoming weekend?";

        /// <summary>
        /// Left unset in the inspector, this holds default(QuestionCategory).
        /// </summary>
        [Tooltip("The thematic category of this inquiry.")]
        [SerializeField] private QuestionCategory category;

        public string QuestionId => questionId;
        public string QuestionText => questionText;
        public QuestionCategory Category => category;
    }
}
