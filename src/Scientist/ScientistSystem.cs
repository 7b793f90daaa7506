using System;
using System.Collections.Generic;
using UnityEngine;
using Project.Core;
using Project.Data;

namespace Project.Scientist
{
    /// <summary>
    /// Singleton that keeps each scientist's question usage and recorded answers, keyed by employee
    /// ID, for the whole campaign. Its state is saved and restored through ExportRuntimeStates and
    /// ImportRuntimeStates.
    /// </summary>
    [DisallowMultipleComponent]
    public class ScientistSystem : MonoBehaviour
    {
        [Header("Dependencies")]
        [SerializeField] private TimeManager timeManager;

        [Header("Question Repetition (GDD 10.6)")]
        [Tooltip("Aynı soru bu kadar ardışık günde sorulursa bilim insanı şikayet eder.")]
        [SerializeField] private int consecutiveDayThreshold = 3;

        [Tooltip("Aynı soru kampanya boyunca bu kadar ziyarette sorulursa bilim insanı şikayet eder.")]
        [SerializeField] private int totalUsageThreshold = 7;

        [Tooltip("Şikayetin oyuncuya verdiği hata.")]
        [SerializeField] private int complaintErrorWeight = 1;

        public static ScientistSystem Instance { get; private set; }

        // Runtime tracking for memory and repetition
        private Dictionary<string, ScientistRuntimeState> runtimeStates = new Dictionary<string, ScientistRuntimeState>();

        public event Action<string, string, string>? OnScientistComplaint;
        public event Action<string, string, string>? OnAnswerRecorded;
        public event Action<string, string, bool>? OnConsistencyEvaluated;

        private void Awake()
        {
            // A second instance destroys its own GameObject, so the first one keeps its tracked
            // states.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;

            if (timeManager == null)
            {
                 timeManager = FindFirstObjectByType<TimeManager>();
            }
        }

        /// <summary>
        /// Retrieves or creates runtime state for a specific employee.
        /// </summary>
        public ScientistRuntimeState GetOrCreateState(string employeeId, string scientistName)
        {
            // A null or empty ID yields null rather than a state, so callers must check the
            // result.
            if (string.IsNullOrEmpty(employeeId)) return null;
            if (!runtimeStates.TryGetValue(employeeId, out ScientistRuntimeState state))
            {
                state = new ScientistRuntimeState(employeeId, scientistName);
                runtimeStates.Add(employeeId, state);
            }
            return state;
        }

        /// <summary>
        /// Called when a new visitor starts interacting. Bumps encounter index.
        /// </summary>
        public void NotifyScientistArrived(string employeeId, string scientistName)
        {
            var state = GetOrCreateState(employeeId, scientistName);
            if (state != null)
            {
                state.IncrementEncounter();
            }
        }

        /// <summary>
        /// Registers a question asked by a scientist. Returns true if complaint is triggered.
        /// GDD 10.6 — counts per-question usage and flags frequency complaints.
        /// </summary>
        public bool RegisterQuestionUsage(string employeeId, string scientistName, string questionId, bool canComplain)
        {
            if (string.IsNullOrEmpty(employeeId) || string.IsNullOrEmpty(questionId)) return false;
            var state = GetOrCreateState(employeeId, scientistName);
            var usage = state.GetOrCreateUsage(questionId);

            // Falls back to day 1 when no DayManager is reachable.
            int currentDay = GameManager.Instance != null && GameManager.Instance.DayManager != null
                ? GameManager.Instance.DayManager.CurrentDay
                : 1;

            // Both checks must match. The same encounter index on a different day still counts as
            // a new use.
            if (usage.lastUsedEncounter == state.currentEncounterIndex && usage.lastUsedDay == currentDay)
            {
                // Same encounter — don't double count
                return false;
            }

            usage.totalCount++;
            // The streak only changes when the day changes. Example: used on days 4 and 5 gives 2;
            // a next use on day 7 resets it to 1. A second encounter on the same day raises
            // totalCount but not the streak.
            if (usage.lastUsedDay != currentDay)
            {
                if (usage.lastUsedDay == currentDay - 1 && usage.consecutiveDays > 0)
                    usage.consecutiveDays++;
                else
                    usage.consecutiveDays = 1;
            }
            usage.lastUsedDay = currentDay;
            usage.lastUsedEncounter = state.currentEncounterIndex;

            // A threshold of 0 or less turns that check off. With 3, uses on days 4, 5 and 6
            // trigger on day 6.
            bool triggersDayThreshold = consecutiveDayThreshold > 0 && usage.consecutiveDays >= consecutiveDayThreshold;
            bool triggersTotalThreshold = totalUsageThreshold > 0 && usage.totalCount >= totalUsageThreshold;

            // With canComplain false the counters still advance, so a later call can complain
            // immediately.
            if (canComplain && (triggersDayThreshold || triggersTotalThreshold))
            {
                // At most one complaint per question per day. lastComplaintDay is set only when a
                // complaint fires.
                if (usage.lastComplaintDay != currentDay)
                {
                    usage.lastComplaintDay = currentDay;
                    // When both thresholds are hit, the reason reports the day streak.
                    string reason = triggersDayThreshold
                        ? $"Scientist Complaint: {scientistName} (same question {usage.consecutiveDays} days in a row)"
                        : $"Scientist Complaint: {scientistName} (same question asked {usage.totalCount} times)";

                    ErrorManager.Instance?.AddError(complaintErrorWeight, reason);
                    OnScientistComplaint?.Invoke(employeeId, questionId, reason);
                    Debug.Log($"<color=#ffaa33>[SCIENTIST COMPLAINT]</color> {reason}");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Records an answer to a memory key. Alias of RecordAnswer for GDD 10.5.
        /// </summary>
        public void RecordMemory(string employeeId, string scientistName, string memoryId, string answer)
        {
            if (string.IsNullOrEmpty(employeeId) || string.IsNullOrEmpty(memoryId)) return;
            var state = GetOrCreateState(employeeId, scientistName);

            // Without a TimeManager, answers are stamped 0:00.
            int hour = timeManager != null ? timeManager.CurrentHour : 0;
            int min = timeManager != null ? timeManager.CurrentMinute : 0;

            state.RecordAnswer(memoryId, answer, hour, min);
            OnAnswerRecorded?.Invoke(employeeId, memoryId, answer);
        }

        /// <summary>
        /// Fired when the MiniGameController evaluates an answer consistency.
        /// </summary>
        public void ReportConsistency(string employeeId, string memoryId, bool isConsistent)
        {
            OnConsistencyEvaluated?.Invoke(employeeId, memoryId, isConsistent);
        }

        /// <summary>
        /// Records an answer given by the player for a specific question and scientist.
        /// </summary>
        public void RecordAnswer(string employeeId, string scientistName, DialogueQuestionSO question, string answer)
        {
            if (question == null || string.IsNullOrEmpty(employeeId)) return;

            var state = GetOrCreateState(employeeId, scientistName);
            
            int hour = timeManager != null ? timeManager.CurrentHour : 0;
            int min = timeManager != null ? timeManager.CurrentMinute : 0;

            state.RecordAnswer(question.QuestionId, answer, hour, min);
            OnAnswerRecorded?.Invoke(employeeId, question.QuestionId, answer);
        }

        /// <summary>
        /// Returns true if the scientist has already asked this question in a PREVIOUS encounter (inconsistency source).
        /// </summary>
        public bool IsQuestionFromPreviousEncounter(string employeeId, string questionId)
        {
            if (!runtimeStates.TryGetValue(employeeId, out ScientistRuntimeState state)) return false;
            var record = state.GetRecordedEntry(questionId);
            if (record == null) return false;

            return record.encounterIndex < state.currentEncounterIndex;
        }

        /// <summary>
        /// Returns true if scientist has already asked this question during the CURRENT encounter (repetition source).
        /// </summary>
        public bool IsQuestionAskedInCurrentEncounter(string employeeId, string questionId)
        {
            if (!runtimeStates.TryGetValue(employeeId, out ScientistRuntimeState state)) return false;
            var record = state.GetRecordedEntry(questionId);
            if (record == null) return false;

            return record.encounterIndex == state.currentEncounterIndex;
        }

        /// <summary>
        /// Checks if an answer is identical to the recorded answer, and triggers evaluation event.
        /// </summary>
        public bool CheckConsistency(string employeeId, string questionId, string currentAnswer)
        {
            // An unknown scientist or question counts as consistent, and no event is raised in
            // that case.
            if (!runtimeStates.TryGetValue(employeeId, out ScientistRuntimeState state)) return true;
            var record = state.GetRecordedEntry(questionId);
            if (record == null) return true; // New question is always consistent

            // Trimmed, case-insensitive match, so " Yes" equals "yes". Null equals null, but null
            // does not equal an empty string.
            bool isConsistent = string.Equals(record.recordedAnswer?.Trim(), currentAnswer?.Trim(), StringComparison.OrdinalIgnoreCase);
            OnConsistencyEvaluated?.Invoke(employeeId, questionId, isConsistent);
            return isConsistent;
        }

        /// <summary>
        /// Exports scientist runtime states for save persistence.
        /// GDD 10.6
        /// </summary>
        public List<ScientistRuntimeState> ExportRuntimeStates()
        {
            // The list is new, but it holds the same state objects that stay live in the
            // dictionary.
            return new List<ScientistRuntimeState>(runtimeStates.Values);
        }

        /// <summary>
        /// Restores scientist runtime states from a loaded save.
        /// GDD 10.6
        /// </summary>
        public void ImportRuntimeStates(List<ScientistRuntimeState>? states)
        {
            // Clearing first means a null list wipes all tracked states. For a duplicate
            // employeeId, the later entry wins.
            runtimeStates.Clear();
            if (states == null) return;
            foreach (var s in states)
            {
                if (s == null || string.IsNullOrEmpty(s.employeeId)) continue;
                runtimeStates[s.employeeId] = s;
            }
        }
    }
}
