/*
 * Subscribes to the DayManager's day-start event and, each time a day begins, clears state left
 * over from the previous shift. The ordering is fixed: the singleton managers reset first, then
 * leftover NPC and creature objects are destroyed, and the player is moved last. Each manager is
 * optional, so a scene without one still gets the rest of the reset. The handler only runs while a
 * DayManager is connected. It is wired up in Start and unhooked in OnDestroy.
 */
using Project.Checkpoint;
using Project.Creature;
using Project.Inventory;
using Project.NPC;
using Project.Tasks;
using UnityEngine;

namespace Project.Core
{
    /// <summary>
    /// Resets per-shift gameplay state whenever DayManager announces a new day:
    /// error strikes, the cigarette pack, checkpoint, task and encounter state,
    /// lingering visitors and creatures from the previous shift, and the
    /// player's position.
    /// </summary>
    [DisallowMultipleComponent]
    public class ShiftResetHandler : MonoBehaviour
    {
        [Header("Dependencies")]
        [SerializeField] private DayManager dayManager;

        [Header("Player Reset")]
        [Tooltip("Oyuncunun kök objesi (CharacterController taşıyan).")]
        [SerializeField] private Transform player;
        [Tooltip("Her yeni vardiyada oyuncunun başlayacağı nokta (kulübe içi).")]
        [SerializeField] private Transform playerSpawnPoint;

        /// <summary>
        /// An inspector-assigned DayManager takes priority. The GameManager's DayManager is only a
        /// fallback, and if neither exists the component stays idle for the whole scene.
        /// </summary>
        private void Start()
        {
            if (dayManager == null && GameManager.Instance != null)
            {
                dayManager = GameManager.Instance.DayManager;
            }

            if (dayManager != null)
            {
                dayManager.OnDayStarted += HandleDayStarted;
            }
            else
            {
                Debug.LogWarning("[ShiftResetHandler] DayManager bulunamadı; gün geçişi temizliği yapılmayacak.");
            }
        }

        /// <summary>
        /// Unsubscribing stops the DayManager from calling back into this destroyed component on a
        /// later day change.
        /// </summary>
        private void OnDestroy()
        {
            if (dayManager != null)
            {
                dayManager.OnDayStarted -= HandleDayStarted;
            }
        }

        /// <summary>
        /// Each singleton is null-checked separately, so a missing manager skips only its own reset
        /// and does not block the rest.
        /// </summary>
        private void HandleDayStarted(int dayNumber)
        {
            if (ErrorManager.Instance != null)
            {
                ErrorManager.Instance.ResetErrors();
            }

            if (ItemUsageManager.Instance != null)
            {
                ItemUsageManager.Instance.OpenNewCigarettePack();
            }

            // Checkpoint state belongs to the finished shift.
            if (CheckpointManager.Instance != null)
            {
                CheckpointManager.Instance.ResetForNewDay();
            }

            if (TaskManager.Instance != null)
            {
                TaskManager.Instance.ResetTasksForNewDay();
            }

            // Encounters scheduled for the ended shift end with it.
            if (CreatureEncounterManager.Instance != null)
            {
                CreatureEncounterManager.Instance.ResetForNewDay();
            }

            // Inactive NPCs are included, so hidden ones from the old shift are removed too.
            // Destroy takes effect at the end of the frame, so these objects are still findable
            // for the rest of this one.
            NPCController[] npcs = FindObjectsByType<NPCController>(FindObjectsInactive.Include);
            for (int i = 0; i < npcs.Length; i++)
            {
                Destroy(npcs[i].gameObject);
            }

            CreatureController[] creatures = FindObjectsByType<CreatureController>(FindObjectsInactive.Include);
            for (int i = 0; i < creatures.Length; i++)
            {
                Destroy(creatures[i].gameObject);
            }

            ResetPlayerPosition();
        }

        /// <summary>
        /// Does nothing unless both the player and the spawn point are assigned.
        /// </summary>
        private void ResetPlayerPosition()
        {
            if (player == null || playerSpawnPoint == null)
            {
                return;
            }

            // The CharacterController is disabled while moving so the
            // teleport is not overridden.
            CharacterController controller = player.GetComponent<CharacterController>();

            if (controller != null)
            {
                controller.enabled = false;
            }

            player.SetPositionAndRotation(playerSpawnPoint.position, playerSpawnPoint.rotation);

            // Re-enabling restores normal movement. Without a CharacterController, the transform
            // move alone is enough.
            if (controller != null)
            {
                controller.enabled = true;
            }
        }
    }
}
