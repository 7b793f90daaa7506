/*
 * Counts security errors as a scene singleton and ends the game once the count reaches
 * maxErrorCapacity, by raising OnMaxErrorsReached and asking GameManager for a game over.
 * Listeners get OnErrorAdded for each error and OnErrorsReset when the count is cleared.
 */
using System;
using UnityEngine;

namespace Project.Core
{
    [DisallowMultipleComponent]
    public class ErrorManager : MonoBehaviour
    {
        public static ErrorManager Instance { get; private set; }

        [Header("Error Limits")]
        [Tooltip("Maximum allowed security errors before instant shift termination.")]
        [SerializeField] private int maxErrorCapacity = 3;

        [Header("Runtime State")]
        [SerializeField] private int currentErrors;

        public event Action<int, int> OnErrorAdded; // (errorAmount, totalErrors)
        public event Action OnMaxErrorsReached;
        public event Action OnErrorsReset;

        public int CurrentErrors => currentErrors;
        public int MaxErrorCapacity
        {
            get => maxErrorCapacity;
            // Changing the capacity does not end the game by itself, even if it drops to or below
            // the current count; that check runs only in AddError.
            set => maxErrorCapacity = value;
        }

        public bool HasReachedMaxErrors => currentErrors >= maxErrorCapacity;

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;

            // A BoothAlarmSystem is added to this GameObject only when none exists in the scene.
            if (FindFirstObjectByType<UI.BoothAlarmSystem>() == null) gameObject.AddComponent<UI.BoothAlarmSystem>();
        }

        public void AddError(int amount = 1, string logReason = "Security Violation")
        {
            if (amount <= 0) return;

            // The count is capped at the capacity: with a cap of 3 and 2 errors, adding 5 stores
            // 3, while the event still reports an amount of 5.
            currentErrors = Mathf.Clamp(currentErrors + amount, 0, maxErrorCapacity);
            
            Debug.LogError($"[ERROR SYSTEM] +{amount} ERROR! Reason: {logReason} | Total: {currentErrors}/{maxErrorCapacity}");
            OnErrorAdded?.Invoke(amount, currentErrors);

            // Once the count is at the cap, each further AddError runs the game-over path again.
            if (currentErrors >= maxErrorCapacity)
            {
                TriggerGameOver();
            }
        }

        private void TriggerGameOver()
        {
            Debug.LogError("<color=red><b>[FATAL FAILURE] Maximum error capacity reached! Shift terminated and guard blacklisted.</b></color>");
            OnMaxErrorsReached?.Invoke();
            
            if (GameManager.Instance != null)
            {
                GameManager.Instance.TriggerGameOver("Error capacity reached.");
            }
        }

        public void ResetErrors()
        {
            currentErrors = 0;
            OnErrorsReset?.Invoke();
            Debug.Log("[ERROR SYSTEM] All errors cleared.");
        }

        private void OnGUI()
        {
        }
    }
}
