using System;
using UnityEngine;
using Project.NPC;

namespace Project.Checkpoint
{
    // Simple serializable record so the Inspector can show how many NPCs are inside
    // and when each one is scheduled to leave (debug/visualization aid).
    [Serializable]
    public class InsideNPCRecord
    {
        /// <summary>
        /// The visitor that is inside and awaiting its exit.
        /// </summary>
        public NPCController npc;
        [Tooltip("Exit time as minutes since shift start (midnight-safe).")]
        public int scheduledExitShiftMinute;

        /// <summary>
        /// exitShiftMinute counts minutes from shift start rather than clock time, so a shift that
        /// crosses midnight still orders exits correctly.
        /// </summary>
        public InsideNPCRecord(NPCController n, int exitShiftMinute)
        {
            npc = n;
            scheduledExitShiftMinute = exitShiftMinute;
        }
    }
}
