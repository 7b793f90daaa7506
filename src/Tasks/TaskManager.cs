/*
 * Coordinates the feeding and generator tasks for one scene. Awake resolves the two tasks, falling
 * back to a scene search. Start subscribes to their events so that starts are re-raised as
 * OnTaskStarted, and completions and failures as OnTaskResolved, for listeners such as the feeding
 * beacon. It also exposes trigger wrappers, the daily reset and an optional debug panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Project.Core;

namespace Project.Tasks
{
    /// <summary>
    /// Central Manager managing facility tasks, state tracking, and generator failures.
    /// Relays task start and resolution events to listeners.
    /// </summary>
    [DisallowMultipleComponent]
    public class TaskManager : MonoBehaviour
    {
        [Header("Facility Tasks")]
        [SerializeField] private FeedingTask feedingTask;
        [SerializeField] private GeneratorTask generatorTask;

        public static TaskManager Instance { get; private set; }
        /// <summary>
        /// Holds only the tasks found in Awake: at most one feeding task and one generator task.
        /// Event binding and the daily reset loop over this list.
        /// </summary>
        private readonly List<TaskBase> registeredTasks = new List<TaskBase>();

        public event Action<TaskBase> OnTaskStarted;

        /// <summary>Tamamlandı veya başarısız — hangisi olursa olsun task artık aktif değil.</summary>
        public event Action<TaskBase> OnTaskResolved;

        public FeedingTask FeedingTask => feedingTask;
        public GeneratorTask GeneratorTask => generatorTask;

        private void Awake()
        {
            // A duplicate destroys its whole GameObject and returns before finding tasks, so its
            // list stays empty and it binds nothing.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;

            FindAndRegisterTasks();
        }

        private void Start()
        {
            // Events are bound in Start from the list built in Awake. Tasks that appear later are
            // not bound.
            BindTaskEvents();
        }

        private void OnDestroy()
        {
            UnbindTaskEvents();
        }

        private void FindAndRegisterTasks()
        {
            if (feedingTask == null)
            {
                // Inspector references take precedence, and only a missing one is searched for.
                // FindFirstObjectByType gives no guaranteed choice when several matches exist.
                feedingTask = FindFirstObjectByType<FeedingTask>();
            }

            if (generatorTask == null)
            {
                generatorTask = FindFirstObjectByType<GeneratorTask>();
            }

            registeredTasks.Clear();

            if (feedingTask != null)
            {
                registeredTasks.Add(feedingTask);
            }

            if (generatorTask != null)
            {
                registeredTasks.Add(generatorTask);
            }
        }

        private void BindTaskEvents()
        {
            foreach (TaskBase task in registeredTasks)
            {
                if (task == null)
                {
                    continue;
                }

                task.OnTaskStarted += HandleTaskStarted;
                // Completion and failure share one handler, so OnTaskResolved listeners must check
                // the task's CurrentState to tell them apart. OnTaskReset is not relayed.
                task.OnTaskCompleted += HandleTaskResolved;
                task.OnTaskFailed += HandleTaskResolved;
            }
        }

        private void UnbindTaskEvents()
        {
            foreach (TaskBase task in registeredTasks)
            {
                if (task == null)
                {
                    continue;
                }

                // Mirrors BindTaskEvents on the same list, so each handler that was added is
                // removed.
                task.OnTaskStarted -= HandleTaskStarted;
                task.OnTaskCompleted -= HandleTaskResolved;
                task.OnTaskFailed -= HandleTaskResolved;
            }
        }

        private void HandleTaskStarted(TaskBase task)
        {
            OnTaskStarted?.Invoke(task);
        }

        private void HandleTaskResolved(TaskBase task)
        {
            OnTaskResolved?.Invoke(task);
        }

        /// <summary>
        /// Called at day reset to re-open daily tasks.
        /// </summary>
        public void ResetTasksForNewDay()
        {
            // Calls each task's own reset, which drops any active run without failing it.
            foreach (TaskBase task in registeredTasks)
            {
                if (task != null)
                {
                    task.ResetForNewDay();
                }
            }
        }

        /// <summary>
        /// Public wrapper for triggering the feeding loop. Logs a warning if no feeding task is assigned.
        /// </summary>
        public void TriggerFeedingTask()
        {
            if (feedingTask != null)
            {
                feedingTask.TriggerFeedingTask();
            }
            else
            {
                Debug.LogWarning("[TaskManager] FeedingTask referansı bulunamadı!");
            }
        }

        /// <summary>
        /// Public wrapper for triggering generator failure.
        /// </summary>
        public void TriggerGeneratorTask()
        {
            if (generatorTask != null)
            {
                generatorTask.TriggerGeneratorFailure();
            }
            else
            {
                Debug.LogWarning("[TaskManager] GeneratorTask referansı bulunamadı!");
            }
        }

        private void OnGUI()
        {
            // Drawn only when a DebugController exists and its debug panels are switched on.
            if (DebugController.Instance == null || !DebugController.Instance.ShowDebugPanels) return;

            // A 300x80 box placed 10 pixels from the top-right corner.
            GUILayout.BeginArea(new Rect(Screen.width - 310f, 10f, 300f, 80f), GUI.skin.box);
            GUILayout.Label("<b>TASKS</b>");
            DrawTaskStatus(feedingTask, "Feeding");
            DrawTaskStatus(generatorTask, "Generator");
            GUILayout.EndArea();
        }

        private void DrawTaskStatus(TaskBase task, string label)
        {
            if (task == null)
            {
                GUILayout.Label($"<b>{label}:</b> <color=gray>Not Found</color>");
                return;
            }

            // Inactive falls through to gray, along with any other state.
            string stateColor = task.CurrentState switch
            {
                TaskState.Active => "#ffff55",
                TaskState.Completed => "#55ff55",
                TaskState.Failed => "#ff5555",
                _ => "#888888"
            };

            // Only an active task shows its due time, taken from FormattedDeadline.
            string stateStr = task.CurrentState == TaskState.Active
                ? $"ACTIVE (Due: {task.FormattedDeadline})"
                : task.CurrentState.ToString();

            GUILayout.Label($"<b>{label}:</b> <color={stateColor}>{stateStr}</color>");
        }
    }
}
