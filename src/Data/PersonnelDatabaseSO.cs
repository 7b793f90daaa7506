using System;
using System.Collections.Generic;
using UnityEngine;

namespace Project.Data
{
    /// <summary>
    /// Represents an authorized personnel roster entry containing expected ID card details 
    /// and facility security clearance limits.
    /// </summary>
    [Serializable]
    public class PersonnelRecord
    {
        [Tooltip("Expected legitimate ID card data for this personnel.")]
        [SerializeField] private IDCardData expectedCardData;

        [TextArea(2, 3)]
        [Tooltip("Security notes or clearance level shown on the terminal.")]
        [SerializeField] private string securityNotes = "Standard facility clearance.";

        /// <summary>
        /// These are NonSerialized, so schedule times are never saved with the asset or restored by
        /// JsonUtility. They exist only on records built with the four-argument constructor.
        /// </summary>
        [NonSerialized] private string scheduledIn = string.Empty;
        [NonSerialized] private string scheduledOut = string.Empty;

        /// <summary>
        /// Null-coalesced so callers always get a string, which is empty when no schedule time was
        /// given.
        /// </summary>
        public string ScheduledIn => scheduledIn ?? string.Empty;
        public string ScheduledOut => scheduledOut ?? string.Empty;
        public IDCardData ExpectedCardData => expectedCardData;
        public string SecurityNotes => securityNotes;

        /// <summary>Parameterless constructor required for JsonUtility deserialization.</summary>
        public PersonnelRecord()
        {
        }

        public PersonnelRecord(IDCardData cardData, string notes)
        {
            expectedCardData = cardData;
            securityNotes = notes;
        }

        public PersonnelRecord(IDCardData cardData, string notes, string timeIn, string timeOut)
            : this(cardData, notes)
        {
            scheduledIn = timeIn;
            scheduledOut = timeOut;
        }
    }

    /// <summary>
    /// Central database holding all authorized personnel records for a specific in-game day.
    /// Used by Security Checkpoints to verify incoming employees.
    /// </summary>
    [CreateAssetMenu(fileName = "PersonnelDatabase_Day1", menuName = "Project/Data/Personnel Database")]
    public class PersonnelDatabaseSO : ScriptableObject
    {
        [Header("Authorized Roster")]
        [Tooltip("List of personnel authorized to enter during this shift.")]
        [SerializeField] private List<PersonnelRecord> authorizedPersonnel = new List<PersonnelRecord>();

        public IReadOnlyList<PersonnelRecord> AuthorizedPersonnel => authorizedPersonnel;

        /// <summary>
        /// Replaces the roster at runtime.
        /// </summary>
        public void SetRecords(List<PersonnelRecord> records)
        {
            // Stores the caller's list itself, not a copy, so later edits to that list change the
            // roster.
            authorizedPersonnel = records;
        }

        /// <summary>
        /// Searches the roster for a personnel record matching the given Employee ID.
        /// </summary>
        public PersonnelRecord FindRecordById(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;

            // The match is exact and case-sensitive, and records without card data are skipped.
            // With duplicate IDs, the first record in list order wins.
            return authorizedPersonnel.Find(r => r.ExpectedCardData != null && r.ExpectedCardData.EmployeeId == id);
        }

        /// <summary>
        /// Searches the roster for a personnel record matching the given Employee Name.
        /// </summary>
        public PersonnelRecord FindRecordByName(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;

            return authorizedPersonnel.Find(r => r.ExpectedCardData != null && r.ExpectedCardData.EmployeeName == name);
        }

        /// <summary>
        /// Performs a strict verification check comparing presented ID card data against the roster.
        /// </summary>
        public bool VerifyCard(IDCardData presentedCard, out PersonnelRecord matchedRecord)
        {
            matchedRecord = null;

            if (presentedCard == null) return false;

            // Lookup is by ID only; the name on the presented card plays no part in finding the
            // record.
            matchedRecord = FindRecordById(presentedCard.EmployeeId);
            if (matchedRecord == null || matchedRecord.ExpectedCardData == null)
            {
                Debug.LogWarning($"[ID VERIFY FAIL] Database does not contain personnel with ID: '{presentedCard.EmployeeId}' ({presentedCard.EmployeeName}). Did you add them to PersonnelDatabase_Day1 asset?");
                return false;
            }

            // matchedRecord stays set even when the card data does not match, so callers can still
            // show the expected details for a rejected card.
            return matchedRecord.ExpectedCardData.Matches(presentedCard);
        }
    }
}
