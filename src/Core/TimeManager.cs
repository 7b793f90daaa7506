/*
 * Keeps the in-game shift clock as a scene singleton. Update adds scaled real time to an
 * accumulator, turns it into whole in-game minutes and advances them one at a time, raising time,
 * minute and hour events. It pauses and raises OnShiftTimeEnded once the configured shift length
 * is used up. Without a shift config the clock never advances, and start-time helpers assume
 * 22:00. ToShiftMinutes and FormatShiftMinutes convert between wall-clock times and minutes since
 * shift start.
 */
using System;
using UnityEngine;

namespace Project.Core
{
    [DisallowMultipleComponent]
    public class TimeManager : MonoBehaviour
    {
        [Header("Configuration")]
        [SerializeField] private Project.Data.ShiftConfigSO shiftConfig;

        /// <summary>
        /// Set by the first instance to wake. Later duplicates destroy their own GameObject.
        /// </summary>
        public static TimeManager Instance { get; private set; }

        /// <summary>
        /// Values below 1 act as 1 because Update applies Mathf.Max, so this can only speed time
        /// up.
        /// </summary>
        public float DebugTimeMultiplier { get; set; } = 1f;

        public event Action<int, int> OnTimeChanged;
        public event Action<int, int> OnMinuteChanged;
        public event Action<int> OnHourChanged;
        public event Action OnShiftTimeEnded;

        public int CurrentHour => currentHour;
        public int CurrentMinute => currentMinute;
        public int ElapsedMinutes => elapsedMinutes;
        public bool IsRunning => isRunning;
        public string FormattedTime => $"{currentHour:D2}:{currentMinute:D2}";

        /// <summary>
        /// Gives only the start hour; StartMinute is ignored here.
        /// </summary>
        public int ShiftStartHour => shiftConfig != null ? shiftConfig.StartHour : 22;

        /// <summary>Geçen vardiya saatinin 0-1 oranı (ışık/ambiyans beslemesi).</summary>
        public float ShiftProgress01
        {
            get
            {
                if (shiftConfig == null || shiftConfig.TotalShiftMinutes <= 0)
                {
                    return 0f;
                }

                return Mathf.Clamp01((float)elapsedMinutes / shiftConfig.TotalShiftMinutes);
            }
        }

        public int TotalShiftMinutes => shiftConfig != null ? shiftConfig.TotalShiftMinutes : 0;

        private int ShiftStartTotalMinutes => shiftConfig != null
            ? (shiftConfig.StartHour * 60) + shiftConfig.StartMinute
            : 22 * 60;

        private int currentHour;
        private int currentMinute;
        private int elapsedMinutes;
        private float secondAccumulator;
        private bool isRunning;

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
        }

        /// <summary>
        /// Leaves the clock stopped, so StartTime must follow before minutes advance.
        /// </summary>
        public void Initialize(Project.Data.ShiftConfigSO config)
        {
            shiftConfig = config;
            ResetToShiftStart();
        }

        /// <summary>
        /// Raises the time and minute events so listeners show the start time at once.
        /// OnHourChanged is not raised.
        /// </summary>
        public void ResetToShiftStart()
        {
            isRunning = false;
            secondAccumulator = 0f;
            elapsedMinutes = 0;

            if (shiftConfig != null)
            {
                currentHour = shiftConfig.StartHour;
                currentMinute = shiftConfig.StartMinute;
            }
            else
            {
                currentHour = 22;
                currentMinute = 0;
            }

            OnTimeChanged?.Invoke(currentHour, currentMinute);
            OnMinuteChanged?.Invoke(currentHour, currentMinute);
        }

        public void StartTime()
        {
            isRunning = true;
        }

        public void PauseTime()
        {
            isRunning = false;
        }

        /// <summary>
        /// Unlike StartTime, this refuses to restart a shift whose minutes are already used up.
        /// </summary>
        public void ResumeTime()
        {
            if (shiftConfig != null && elapsedMinutes >= shiftConfig.TotalShiftMinutes)
            {
                return;
            }

            isRunning = true;
        }

        private void Update()
        {
            if (!isRunning || shiftConfig == null)
            {
                return;
            }

            // Example: with 2 real seconds per in-game minute and 5.3 seconds accumulated, two
            // minutes advance and 1.3 seconds carry over.
            secondAccumulator += Time.deltaTime * Mathf.Max(1f, DebugTimeMultiplier);

            if (secondAccumulator >= shiftConfig.RealSecondsPerInGameMinute)
            {
                int minutesToAdvance = Mathf.FloorToInt(secondAccumulator / shiftConfig.RealSecondsPerInGameMinute);
                secondAccumulator %= shiftConfig.RealSecondsPerInGameMinute;

                for (int i = 0; i < minutesToAdvance; i++)
                {
                    AdvanceOneMinute();

                    // If the shift ends partway through a catch-up, the remaining minutes are
                    // dropped. The accumulator was already reduced above.
                    if (!isRunning)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The hour wraps at 24, so 23:59 becomes 00:00 and OnHourChanged receives 0.
        /// </summary>
        private void AdvanceOneMinute()
        {
            elapsedMinutes++;
            currentMinute++;

            bool hourChanged = false;

            if (currentMinute >= 60)
            {
                currentMinute = 0;
                currentHour = (currentHour + 1) % 24;
                hourChanged = true;
            }

            OnTimeChanged?.Invoke(currentHour, currentMinute);
            OnMinuteChanged?.Invoke(currentHour, currentMinute);

            if (hourChanged)
            {
                OnHourChanged?.Invoke(currentHour);
            }

            if (elapsedMinutes >= shiftConfig.TotalShiftMinutes)
            {
                PauseTime();
                OnShiftTimeEnded?.Invoke();
            }
        }

        /// <summary>
        /// Editör/debug için saati zorla ayarlar ve elapsedMinutes'i buna göre
        /// tutarlı şekilde günceller (sadece görsel saat değil, gerçek zaman).
        /// </summary>
        public void DebugSetTime(int hour, int minute)
        {
            // Example with a 22:00 start: setting 01:30 gives 90, which is below 1320, so it
            // becomes 1530 and elapsed is 210. A time past the shift length is clamped and ends
            // the shift.
            currentHour = Mathf.Clamp(hour, 0, 23);
            currentMinute = Mathf.Clamp(minute, 0, 59);

            if (shiftConfig != null)
            {
                int startMinutes = (shiftConfig.StartHour * 60) + shiftConfig.StartMinute;
                int currentTotalMinutes = (currentHour * 60) + currentMinute;

                if (currentTotalMinutes < startMinutes)
                {
                    currentTotalMinutes += 1440;
                }

                elapsedMinutes = Mathf.Clamp(currentTotalMinutes - startMinutes, 0, shiftConfig.TotalShiftMinutes);

                if (elapsedMinutes >= shiftConfig.TotalShiftMinutes)
                {
                    PauseTime();
                    OnShiftTimeEnded?.Invoke();
                }
            }

            OnTimeChanged?.Invoke(currentHour, currentMinute);
            OnMinuteChanged?.Invoke(currentHour, currentMinute);
        }

        /// <summary>Vardiya başlangıcına göre shifted dakika döndürür.</summary>
        public int ToShiftMinutes(int hour, int minute)
        {
            // The double modulo keeps the result in 0–1439 even when the time is before the start.
            // With a 22:00 start, 21:30 gives -30, which becomes 1410.
            int startMinutes = ShiftStartTotalMinutes;
            int total = (hour * 60) + minute;
            return ((total - startMinutes) % 1440 + 1440) % 1440;
        }

        /// <summary>Shifted dakikayı dönüştürüp gerçek saat metnini verir (ör. 421 → "05:01").</summary>
        public string FormatShiftMinutes(int shiftMinutes)
        {
            // ShiftPlanGenerator.MinuteToClock reads the start time by parsing this "HH:mm" text
            // at fixed character positions, so changing the format affects that code.
            int startMinutes = ShiftStartTotalMinutes;
            int realTotal = (startMinutes + shiftMinutes) % 1440;
            int hour = realTotal / 60;
            int minute = realTotal % 60;
            return $"{hour:D2}:{minute:D2}";
        }
    }
}
