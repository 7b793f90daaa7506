using System;
using UnityEngine;

namespace Project.Data
{
    /// <summary>
    /// Represents a single timed event on the daily shift schedule.
    /// Configures time, NPC/item event type, payload data, and simple HUD notification text.
    /// </summary>
    [Serializable]
    public class ScheduleEntry
    {
        /// <summary>
        /// The Range limits apply only in the Inspector. CreateArrival and WithTime store whatever
        /// hour and minute they are given.
        /// </summary>
        [Header("Timing (In-Game Time)")]
        [Range(0, 23)] [SerializeField] private int triggerHour = 22;

        [Range(0, 59)] [SerializeField] private int triggerMinute = 0;

        [Header("Event Type")]
        [SerializeField] private ScheduleEventType eventType = ScheduleEventType.NPCArrival;

        [Header("NPC Event Configuration")]
        [SerializeField] private ScheduleNPCType npcType = ScheduleNPCType.NormalPerson;

        [SerializeField]
        private IDCardData customCardData = new IDCardData();

        [SerializeField]
        private ScientistDataSO scientistData;

        [Header("NPC Departure (GDD 10.20)")]
        [Tooltip("İşaretliyse içeri alınan NPC aşağıdaki saatte çıkış için kulübeye döner; değilse rastgele kalış süresi kullanılır.")]
        [SerializeField] private bool hasScheduledDeparture;

        [Range(0, 23)] [SerializeField] private int departureHour = 23;

        [Range(0, 59)] [SerializeField] private int departureMinute;

        [Header("Task & Encounter Configuration")]
        [SerializeField] private ScheduleTaskType taskType = ScheduleTaskType.Feeding;

        [SerializeField] private ScheduleEncounterType encounterType = ScheduleEncounterType.DirectAttack;

        /// <summary>Runtime flag: whether this event has been executed for the current shift. NOT serialized.</summary>
        [NonSerialized] public bool hasTriggered;

        /// <summary>
        /// Times are kept as a raw hour and minute. FormattedTime pads both to two digits, so hour
        /// 9 and minute 5 give "09:05".
        /// </summary>
        public int TriggerHour => triggerHour;
        public int TriggerMinute => triggerMinute;
        public ScheduleEventType EventType => eventType;
        public ScheduleNPCType NPCType => npcType;
        public IDCardData CustomCardData => customCardData;
        public ScientistDataSO ScientistData => scientistData;
        public bool HasScheduledDeparture => hasScheduledDeparture;
        public int DepartureHour => departureHour;
        public int DepartureMinute => departureMinute;
        public ScheduleTaskType TaskType => taskType;
        public ScheduleEncounterType EncounterType => encounterType;

        /// <summary>
        /// Creates an NPC arrival entry with an optional scheduled departure time.
        /// </summary>
        public static ScheduleEntry CreateArrival(int hour, int minute, ScheduleNPCType type,
            IDCardData card, ScientistDataSO scientist,
            bool hasDeparture, int departHour, int departMinute, bool swapsAtExit = false)
        {
            // SwapsAtExit is not serialized and is set only here, so entries authored in the
            // Inspector never swap at exit. Task and encounter types keep their defaults,
            // Feeding and DirectAttack.
            return new ScheduleEntry
            {
                triggerHour = hour,
                triggerMinute = minute,
                eventType = ScheduleEventType.NPCArrival,
                npcType = type,
                customCardData = card,
                scientistData = scientist,
                hasScheduledDeparture = hasDeparture,
                departureHour = departHour,
                departureMinute = departMinute,
                SwapsAtExit = swapsAtExit,
            };
        }

        /// <summary>
        /// Whether this NPC event swaps at its exit time. Runtime only, not serialized.
        /// </summary>
        [field: NonSerialized]
        public bool SwapsAtExit { get; private set; }

        /// <summary>Returns a copy of this event rescheduled to a new time (e.g. an accepted call-in).</summary>
        public ScheduleEntry WithTime(int hour, int minute)
        {
            // This is a shallow copy: the card data and scientist asset are shared with the
            // original. hasTriggered and SwapsAtExit carry over too, so a copy of an
            // already-triggered entry is also triggered.
            var copy = (ScheduleEntry)MemberwiseClone();
            copy.triggerHour = hour;
            copy.triggerMinute = minute;
            return copy;
        }

        /// <summary>
        /// Formatted time string for HUD/log display (e.g., "23:45").
        /// </summary>
        public string FormattedTime => $"{triggerHour:D2}:{triggerMinute:D2}";
    }
}
