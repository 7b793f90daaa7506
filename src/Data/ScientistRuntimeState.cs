/*
 * Per-scientist record of which questions were answered, what the answer was, and in which
 * encounter, plus per-question usage counters. RecordAnswer stamps each entry with
 * currentEncounterIndex, so IncrementEncounter has to run before the answers of a new visit are
 * recorded. Only the newest answer per question is kept, because RecordAnswer overwrites any
 * earlier one. All members are public fields on [Serializable] classes, so the Unity serializer
 * can store the whole state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Project.Data
{
    /// <summary>
    /// Records a single answer given by the player to a specific scientist.
    /// </summary>
    [Serializable]
    public class RecordedQuestionEntry
    {
        public string questionId;
        public string recordedAnswer;
        public int inGameHour;
        public int inGameMinute;
        /// <summary>
        /// Copied from the state's currentEncounterIndex when the answer is recorded.
        /// </summary>
        public int encounterIndex;

        public RecordedQuestionEntry() { }

        public RecordedQuestionEntry(string qId, string answer, int hour, int minute, int encounter)
        {
            questionId = qId;
            recordedAnswer = answer;
            inGameHour = hour;
            inGameMinute = minute;
            encounterIndex = encounter;
        }
    }

    [Serializable]
    public class QuestionUsageEntry
    {
        public string questionId;
        public int lastUsedDay;
        public int consecutiveDays;
        public int totalCount;
        public int lastComplaintDay;
        /// <summary>
        /// Starts at -1 so it can never equal a real encounter index, which counts up from 0.
        /// </summary>
        public int lastUsedEncounter = -1;
    }

    /// <summary>
    /// Holds the persistent state of a scientist across different days/encounters.
    /// Tracks if they are alive and which questions have been asked & recorded, enabling
    /// inconsistency detection if the same question is asked later with a different answer.
    /// </summary>
    [Serializable]
    public class ScientistRuntimeState
    {
        public string employeeId;
        public string scientistName;
        public bool isAlive = true;
        public int currentEncounterIndex;
        public List<RecordedQuestionEntry> recordedQuestions = new List<RecordedQuestionEntry>();
        public List<QuestionUsageEntry> questionUsage = new List<QuestionUsageEntry>();

        public ScientistRuntimeState()
        {
        }

        /// <summary>
        /// questionUsage is not reassigned here and keeps its field initializer.
        /// </summary>
        public ScientistRuntimeState(string id, string name)
        {
            employeeId = id;
            scientistName = name;
            isAlive = true;
            currentEncounterIndex = 0;
            recordedQuestions = new List<RecordedQuestionEntry>();
        }

        public QuestionUsageEntry GetOrCreateUsage(string questionId)
        {
            // Recreates the list if it was left null, for example by data loaded without it.
            if (questionUsage == null) questionUsage = new List<QuestionUsageEntry>();
            // Matching is by exact string equality with a linear scan, so at most one usage entry
            // exists per id.
            var entry = questionUsage.Find(u => u.questionId == questionId);
            if (entry == null)
            {
                entry = new QuestionUsageEntry { questionId = questionId };
                questionUsage.Add(entry);
            }
            return entry;
        }

        public void IncrementEncounter()
        {
            currentEncounterIndex++;
        }

        public bool HasAskedQuestion(string questionId)
        {
            // True if an answer was recorded in any encounter, not just the current one.
            return recordedQuestions.Exists(e => e.questionId == questionId);
        }

        public RecordedQuestionEntry GetRecordedEntry(string questionId)
        {
            return recordedQuestions.Find(e => e.questionId == questionId);
        }

        /// <summary>
        /// Earlier answers are overwritten, so any check for an inconsistent answer must read
        /// GetRecordedEntry before calling this. For example, answer "A" in encounter 0 followed by
        /// "B" in encounter 2 leaves one entry holding "B" with encounterIndex 2.
        /// </summary>
        public void RecordAnswer(string questionId, string answer, int hour, int minute)
        {
            var existing = GetRecordedEntry(questionId);
            if (existing != null)
            {
                existing.recordedAnswer = answer;
                existing.inGameHour = hour;
                existing.inGameMinute = minute;
                existing.encounterIndex = currentEncounterIndex;
            }
            else
            {
                recordedQuestions.Add(new RecordedQuestionEntry(questionId, answer, hour, minute, currentEncounterIndex));
            }
        }
    }
}
