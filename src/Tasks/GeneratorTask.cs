using Project.Core;
using UnityEngine;

namespace Project.Tasks
{
    /// <summary>
    /// Derived class for generator maintenance tasks.
    /// Represents a time-sensitive task (e.g. generator shutting off at 08:30).
    /// </summary>
    [DisallowMultipleComponent]
    public class GeneratorTask : TaskBase
    {
        [Header("Generator Configuration")]
        [Tooltip("Oyun içi dakika cinsinden tamir için tanınan süre.")]
        [SerializeField] private int defaultDurationMinutes = 45;

        public int DefaultDurationMinutes => defaultDurationMinutes;

        /// <summary>
        /// Public API to trigger generator failure from story/events.
        /// </summary>
        public void TriggerGeneratorFailure()
        {
            // The call is ignored while the task is already active, and the running deadline is
            // not extended.
            StartTask(defaultDurationMinutes);
        }

        /// <summary>
        /// Public API to resolve and complete generator repair.
        /// </summary>
        public bool RepairGenerator()
        {
            // Returns false outside an active failure, so callers know whether this repair
            // counted.
            if (currentState != TaskState.Active)
            {
                return false;
            }

            CompleteTask();
            return true;
        }
    }
}
