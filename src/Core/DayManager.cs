/*
 * Tracks the current day number and whether a shift is open, keeps the TimeManager clock in step,
 * and raises an event at each transition. Initialize hooks the clock's end event and sets the
 * starting day. StartDay resets the flags and the clock, and StartShift and EndCurrentShift start
 * or pause the clock and ignore repeated calls. When the clock runs out during an open shift, the
 * shift stays open and OnShiftTimeOver fires once until the next StartDay.
 */
using System;
using UnityEngine;
using Project.Data;
using Project.UI;

namespace Project.Core
{
    /// <summary>
    /// Mevcut vardiyanın gün numarasını, çalışma zamanını ve vardiya bitiş durumunu yönetir.
    /// Sabah akışı: StartDay(n) -> StartShift() -> EndCurrentShift() -> AdvanceToNextDay().
    /// </summary>
    [DisallowMultipleComponent]
    public class DayManager : MonoBehaviour
    {
        [Header("Configuration")]
        [SerializeField] private ShiftConfigSO shiftConfig;

        [Header("Dependencies")]
        [SerializeField] private TimeManager timeManager;

        private int currentDay;
        private bool isShiftActive;
        private bool isShiftTimeOver;

        public event Action<int> OnDayStarted;
        public event Action<int> OnShiftStarted;
        public event Action<int> OnShiftEnded;
        public event Action<int> OnShiftTimeOver;

        public int CurrentDay => currentDay;
        public bool IsShiftActive => isShiftActive;

        /// <summary>
        /// Vardiya saati bitti (vardiya kapanana kadar yapışkan), ama vardiya hâlâ açık.
        /// </summary>
        public bool IsShiftTimeOver => isShiftActive && isShiftTimeOver;

        /// <summary>
        /// Gün, config başlangıç günüyle başlar.
        /// </summary>
        public void Initialize(ShiftConfigSO config, TimeManager assignedTimeManager)
        {
            shiftConfig = config;
            timeManager = assignedTimeManager;
            if (timeManager != null)
            {
                // Removing first keeps a repeated Initialize from registering the handler twice.
                timeManager.OnShiftTimeEnded -= HandleShiftTimeEnded;
                timeManager.OnShiftTimeEnded += HandleShiftTimeEnded;
            }

            // Without a config the day starts at 1. No event is raised here, only StartDay raises
            // OnDayStarted.
            currentDay = shiftConfig != null ? shiftConfig.DefaultStartingDay : 1;
            isShiftActive = false;
        }

        private void OnDestroy()
        {
            if (timeManager != null)
            {
                // Detaches from the clock so its end event no longer reaches this destroyed
                // component.
                timeManager.OnShiftTimeEnded -= HandleShiftTimeEnded;
            }
        }

        /// <summary>
        /// Gün göstergesi değerini ayarlar, vardiya bitiş durumunu (yapışkan bayrak) sıfırlar
        /// ve vardiya saatini başa alır.
        /// </summary>
        public void StartDay(int dayNumber)
        {
            currentDay = dayNumber;
            isShiftActive = false;
            isShiftTimeOver = false;

            if (timeManager != null)
            {
                timeManager.ResetToShiftStart();
            }

            OnDayStarted?.Invoke(currentDay);
        }

        public void StartShift()
        {
            if (isShiftActive)
            {
                return;
            }

            isShiftActive = true;

            if (timeManager != null)
            {
                timeManager.StartTime();
            }

            OnShiftStarted?.Invoke(currentDay);
        }

        public void EndCurrentShift()
        {
            if (!isShiftActive)
            {
                return;
            }

            isShiftActive = false;

            if (timeManager != null)
            {
                timeManager.PauseTime();
            }

            OnShiftEnded?.Invoke(currentDay);
        }

        public void AdvanceToNextDay(bool autoStartShift = true)
        {
            // Ending first makes the order Ended(n), DayStarted(n+1), ShiftStarted(n+1). Ended is
            // skipped if no shift was open.
            EndCurrentShift();
            StartDay(currentDay + 1);

            if (autoStartShift)
            {
                StartShift();
            }
        }

        private void HandleShiftTimeEnded()
        {
            // Ignored outside a shift. Only the first end per day sets the flag, so
            // OnShiftTimeOver fires at most once per StartDay.
            if (!isShiftActive || isShiftTimeOver)
            {
                return;
            }

            isShiftTimeOver = true;
            OnShiftTimeOver?.Invoke(currentDay);
        }

        public void DebugSetDay(int day)
        {
            // Values below 1 become 1. Going through StartDay closes the shift flag and resets the
            // clock.
            StartDay(Mathf.Max(1, day));
        }
    }
}
