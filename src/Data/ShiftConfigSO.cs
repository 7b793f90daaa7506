/*
 * Authored shift settings: the start and end clock times, how many real seconds one in-game minute
 * lasts, and the first campaign day. TotalShiftMinutes derives the shift length in minutes and
 * wraps past midnight when the end comes at or before the start.
 */
using UnityEngine;

namespace Project.Data
{
    /// <summary>
    /// Configures the 8-hour security shift duration, real-time to in-game time progression ratio,
    /// and the starting campaign day number. Allows structural game pacing adjustments via Inspector.
    /// </summary>
    [CreateAssetMenu(fileName = "ShiftConfig_Default", menuName = "Project/Data/Shift Config")]
    public class ShiftConfigSO : ScriptableObject
    {
        [Header("Shift Time Settings")]
        [Tooltip("Oyun içi vardiya başlangıç saati (0-23).")]
        [Range(0, 23)] [SerializeField] private int startHour = 22;

        [Tooltip("Oyun içi vardiya başlangıç dakikası (0-59).")]
        [Range(0, 59)] [SerializeField] private int startMinute = 0;

        [Tooltip("Oyun içi vardiya bitiş saati (0-23). Gece yarısını geçebilir (örn: 22 -> 06).")]
        [Range(0, 23)] [SerializeField] private int endHour = 6;

        [Tooltip("Oyun içi vardiya bitiş dakikası (0-59).")]
        [Range(0, 59)] [SerializeField] private int endMinute = 0;

        [Header("Time Progression Speed")]
        [Tooltip("1 oyun içi dakikasının gerçek dünyada kaç saniyede akacağı (örn: 0.5f saniye).")]
        [Min(0.01f)] [SerializeField] private float realSecondsPerInGameMinute = 0.5f;

        [Header("Campaign Progression")]
        [Tooltip("Oyunun başladığı varsayılan gün numarası.")]
        [Min(1)] [SerializeField] private int defaultStartingDay = 1;

        public int StartHour => startHour;
        public int StartMinute => startMinute;
        public int EndHour => endHour;
        public int EndMinute => endMinute;
        public float RealSecondsPerInGameMinute => realSecondsPerInGameMinute;
        public int DefaultStartingDay => defaultStartingDay;

        public int TotalShiftMinutes
        {
            get
            {
                // Converts both times to minutes since midnight; 22:00 becomes 1320.
                int startTotal = (startHour * 60) + startMinute;
                int endTotal = (endHour * 60) + endMinute;
                // An end at or before the start is taken as the next day. With 22:00 to 06:00, 360
                // becomes 1800, and 1800 minus 1320 gives 480. Equal start and end give 1440, a
                // full day, never zero.
                if (endTotal <= startTotal)
                {
                    endTotal += 1440;
                }

                return endTotal - startTotal;
            }
        }
    }
}
