/*
 * Asset holding one day's list of timed schedule entries plus a day number, with each entry
 * carrying its own hasTriggered flag. GetPendingEntries never sets that flag, so a due entry keeps
 * coming back until the flag is set elsewhere. ResetSchedule clears every flag so the day can run
 * again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Project.Data
{
    [CreateAssetMenu(fileName = "Schedule_DayX", menuName = "Project/Data/Daily Schedule")]
    public class DailyScheduleSO : ScriptableObject
    {
        [Header("Schedule Meta")]
        [Tooltip("The day number this schedule belongs to.")]
        [SerializeField] private int dayNumber = 1;

        [Header("Timeline Entries")]
        [Tooltip("List of events scheduled for this shift, sorted chronologically.")]
        [SerializeField] private List<ScheduleEntry> entries = new List<ScheduleEntry>();

        public int DayNumber => dayNumber;
        public IReadOnlyList<ScheduleEntry> Entries => entries;

        /// <summary>
        /// Keeps a reference to the given list, not a copy, so later changes to the caller's list
        /// show up in Entries.
        /// </summary>
        public void Configure(int day, List<ScheduleEntry> generatedEntries)
        {
            dayNumber = day;
            entries = generatedEntries;
        }

        public void ResetSchedule()
        {
            if (entries == null) return;
            foreach (ScheduleEntry entry in entries)
            {
                if (entry != null) entry.hasTriggered = false;
            }
        }

        /// <summary>
        /// toShiftMinutes turns an entry's hour and minute into minutes since shift start, and an
        /// entry is pending when that value is at or before elapsedShiftMinutes; with 90 elapsed,
        /// entries at 60 and 90 qualify and one at 120 does not.
        /// </summary>
        public List<ScheduleEntry> GetPendingEntries(int elapsedShiftMinutes, Func<int, int, int> toShiftMinutes)
        {
            List<ScheduleEntry> pending = new List<ScheduleEntry>();
            if (entries == null || toShiftMinutes == null)
            {
                return pending;
            }

            foreach (ScheduleEntry entry in entries)
            {
                if (entry == null || entry.hasTriggered) continue;
                if (toShiftMinutes(entry.TriggerHour, entry.TriggerMinute) <= elapsedShiftMinutes)
                {
                    pending.Add(entry);
                }
            }

            // Sorted by converted time so the earliest due entry comes first even if the list is
            // out of order; List.Sort is not stable, so entries with equal times may swap places.
            pending.Sort((a, b) => toShiftMinutes(a.TriggerHour, a.TriggerMinute).CompareTo(toShiftMinutes(b.TriggerHour, b.TriggerMinute)));
            return pending;
        }
    }
}
