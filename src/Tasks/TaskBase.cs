/*
 * Provides the shared lifecycle for timed tasks. StartTask moves a task to Active, it then ends as
 * Completed or Failed, and ResetForNewDay returns it to Inactive. While active it listens to the
 * clock's minute event and fails itself once the elapsed-minute counter reaches the deadline,
 * adding errorWeight to ErrorManager. Each transition raises its own event, and TaskManager relays
 * the start, completion and failure events.
 */
using System;
using Project.Core;
using UnityEngine;

namespace Project.Tasks
{
    /// <summary>
    /// Temel görev soyutlaması. Belirli bir süre içinde tamamlanması gereken görevlerin
    /// sözleşmesini tutar. Concrete sınıflar StartTask / CompleteTask / FailTask'ı kendi
    /// mekanik olaylarıyla tetikler. Süre takibi, oyun içi geçen dakikaların
    /// deadlineShiftMinute ile karşılaştırılmasıyla yapılır.
    /// </summary>
    public abstract class TaskBase : MonoBehaviour
    {
        [Header("Task Identity & Config")]
        [SerializeField] private string taskId = "task_base";
        [SerializeField] private string taskName = "Base Task";
        [TextArea(2, 3)]
        [SerializeField] private string taskDescription = "Task details...";

        [Header("Penalty Settings")]
        [Tooltip("How many error lights are added if this task fails.")]
        [SerializeField] private int errorWeight = 1;

        [Header("Runtime State")]
        [SerializeField] protected TaskState currentState;

        /// <summary>
        /// Resolved in Start, or lazily in StartTask if that runs first. When no TimeManager is
        /// found, the task can start but never times out.
        /// </summary>
        protected TimeManager timeManager;
        protected int deadlineHour;
        protected int deadlineMinute;

        // Görevin başladığı andaki geçen dakika + süre; gün dönüşünden etkilenmeyen karşılaştırma değeri.
        protected int deadlineShiftMinute = int.MaxValue;

        public event Action<TaskBase> OnTaskStarted;
        public event Action<TaskBase> OnTaskCompleted;
        public event Action<TaskBase> OnTaskFailed;
        public event Action<TaskBase> OnTaskReset;

        public string TaskId => taskId;
        public string TaskName => taskName;
        public string TaskDescription => taskDescription;
        public TaskState CurrentState => currentState;
        public int ErrorWeight => errorWeight;

        public bool IsActive => currentState == TaskState.Active;

        /// <summary>
        /// A wall-clock form for display only. With no TimeManager it reads 00:00.
        /// </summary>
        public string FormattedDeadline => $"{deadlineHour:D2}:{deadlineMinute:D2}";

        protected virtual void Start()
        {
            timeManager = TimeManager.Instance != null ? TimeManager.Instance : FindFirstObjectByType<TimeManager>();
        }

        /// <summary>
        /// Begins the task, registering time progression and calculating absolute deadline.
        /// </summary>
        public virtual void StartTask(int durationInMinutes)
        {
            // Only an active task is blocked. A Completed or Failed task can be started again,
            // which recomputes its deadline.
            if (currentState == TaskState.Active)
            {
                return;
            }

            if (timeManager == null)
            {
                timeManager = TimeManager.Instance != null ? TimeManager.Instance : FindFirstObjectByType<TimeManager>();
            }

            currentState = TaskState.Active;
            CalculateDeadline(durationInMinutes); // hh/mm + deadlineShiftMinute doldurur

            if (timeManager != null)
            {
                // Added on each start. Completion, failure and reset each remove it, so handlers
                // do not pile up across runs.
                timeManager.OnMinuteChanged += HandleTimeProgress;
            }

            Debug.Log($"[TASK STARTED] '{taskName}' started. Complete before {FormattedDeadline}!");
            OnTaskStarted?.Invoke(this);
        }

        /// <summary>
        /// Calculates the absolute target time (hour and minute) and the elapsed-minute deadline.
        /// </summary>
        protected virtual void CalculateDeadline(int durationInMinutes)
        {
            if (timeManager == null)
            {
                deadlineHour = 0;
                deadlineMinute = 0;
                deadlineShiftMinute = int.MaxValue;
                return;
            }

            // The deadline uses the elapsed counter, so the check survives midnight, while the
            // hh:mm pair wraps. For example, 23:30 plus 45 minutes gives 1455 total minutes, so
            // deadlineHour is (1455/60)%24 = 0 and deadlineMinute is 15, shown as 00:15.
            deadlineShiftMinute = timeManager.ElapsedMinutes + durationInMinutes;
            int totalDeadlineMinutes = timeManager.CurrentHour * 60 + timeManager.CurrentMinute + durationInMinutes;
            deadlineHour = (totalDeadlineMinutes / 60) % 24;
            deadlineMinute = totalDeadlineMinutes % 60;
        }

        protected virtual void HandleTimeProgress(int currentHour, int currentMinute)
        {
            // The hour and minute arguments are ignored; only ElapsedMinutes decides.
            if (currentState != TaskState.Active || timeManager == null)
            {
                return;
            }

            // Because the test is >=, failure happens on the minute the deadline is reached. A
            // task started at elapsed 100 with 45 minutes fails when the clock reports 145.
            if (timeManager.ElapsedMinutes >= deadlineShiftMinute)
            {
                FailTask("Deadline expired!");
            }
        }

        /// <summary>
        /// Marks the task as completed successfully.
        /// </summary>
        public virtual void CompleteTask()
        {
            if (currentState != TaskState.Active)
            {
                return;
            }

            // The state is set and the clock handler removed before the event, so listeners see a
            // finished task and a late minute tick cannot fail it.
            currentState = TaskState.Completed;
            UnsubscribeTime();

            Debug.Log($"<color=#55ff55>[TASK COMPLETED]</color> '{taskName}' completed successfully.");
            OnTaskCompleted?.Invoke(this);
        }

        /// <summary>
        /// Marks the task as failed and notifies ErrorManager.
        /// </summary>
        public virtual void FailTask(string reason)
        {
            if (currentState != TaskState.Active)
            {
                return;
            }

            currentState = TaskState.Failed;
            UnsubscribeTime();

            Debug.LogWarning($"<color=#ff5555>[TASK FAILED]</color> '{taskName}' failed! Reason: {reason}");

            if (ErrorManager.Instance != null)
            {
                // The penalty is applied before OnTaskFailed fires. Without an ErrorManager, the
                // failure is only logged.
                ErrorManager.Instance.AddError(errorWeight, $"Failed Task: {taskName} ({reason})");
            }

            OnTaskFailed?.Invoke(this);
        }

        /// <summary>
        /// Resets state to inactive for the next in-game day.
        /// </summary>
        public virtual void ResetForNewDay()
        {
            // Runs from any state and always raises OnTaskReset. A task that is active at reset is
            // dropped without failing.
            UnsubscribeTime();
            currentState = TaskState.Inactive;
            deadlineShiftMinute = int.MaxValue;
            OnTaskReset?.Invoke(this);
        }

        protected virtual void UnsubscribeTime()
        {
            if (timeManager != null)
            {
                timeManager.OnMinuteChanged -= HandleTimeProgress;
            }
        }

        protected virtual void OnDestroy()
        {
            UnsubscribeTime();
        }
    }
}
