/*
 * Times how long a queued Skinwalker goes unwatched while the NPC in front of it is a valid
 * victim, then calls LineAmbush once. The timer drops to zero whenever the player can see it
 * within 45 units, the nightly kill cap is reached or no valid victim stands ahead. The component
 * removes itself once its NPC is neutralized or out of the line.
 */
using Project.Checkpoint;
using Project.NPC;
using Project.Skinwalker;
using UnityEngine;

namespace Project.Creature
{
    /// <summary>
    /// Kontrol noktası sırasındaki Skinwalker: oyuncu sıraya yeterince uzun bakmazsa
    /// önündeki personeli öldürüp tesise girer.
    /// </summary>
    [DisallowMultipleComponent]
    public class LineSkinwalker : MonoBehaviour
    {
        [Tooltip("Oyuncu bu kadar süre (sn) sıraya bakmazsa saldırır.")]
        [SerializeField] private float unwatchedSecondsToStrike = 25f;

        private NPCController npc;
        private float unwatchedTime;
        private bool done;

        private void Awake()
        {
            npc = GetComponent<NPCController>();
        }

        private void Update()
        {
            if (done) return;

            CheckpointManager cp = CheckpointManager.Instance;
            CreatureEncounterManager manager = CreatureEncounterManager.Instance;
            if (npc == null || npc.CurrentState == NPCState.Neutralized ||
                cp == null || !cp.IsInLine(npc))
            {
                // Destroy(this) removes only this component; the NPC itself stays.
                Destroy(this);
                return;
            }

            NPCController victim = cp.InFrontOf(npc);
            if (manager == null || !manager.CanKillStaff || !IsValidVictim(victim) ||
                PlayerSight.CanSee(transform, 45f))
            {
                unwatchedTime = 0f;
                return;
            }

            unwatchedTime += Time.deltaTime;
            if (unwatchedTime < unwatchedSecondsToStrike) return;

            // Set before the call, so the ambush fires only once, even on later frames.
            done = true;
            manager.LineAmbush(npc, victim);
        }

        private static bool IsValidVictim(NPCController victim)
        {
            // Other Skinwalkers never count as victims; without a SkinwalkerManager, any living
            // active NPC does.
            return victim != null &&
                   victim.CurrentState != NPCState.Neutralized &&
                   victim.gameObject.activeInHierarchy &&
                   (SkinwalkerManager.Instance == null || !SkinwalkerManager.Instance.IsSkinwalker(victim));
        }
    }
}
