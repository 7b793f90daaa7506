/*
 * Sends a disguised NPC to a patrol point far from the player's viewpoint, then counts each frame
 * how long the player has gone without seeing it. Begin must run first: it stores the manager,
 * finds the NPCController on the same object and issues the walk. Update stops for good in one of
 * two ways. If the NPC is gone or neutralized, it reports HandleCovertEnded and removes this
 * component. If the NPC has stayed unseen long enough, it hands the NPC to CompleteCovertTurn. The
 * finished flag keeps either outcome from firing twice.
 */
using System.Collections.Generic;
using Project.NPC;
using UnityEngine;

namespace Project.Creature
{
    /// <summary>
    /// A Skinwalker that has disguised itself as a scientist and was let inside.
    /// It walks to one of the patrol points farthest from the player; once the player has not seen it
    /// for long enough, it drops the act (handled by CreatureEncounterManager.CompleteCovertTurn).
    /// </summary>
    [DisallowMultipleComponent]
    public class CovertSkinwalker : MonoBehaviour
    {
        [Tooltip("Dönüşmek için oyuncunun onu kesintisiz görmemesi gereken süre (sn).")]
        [SerializeField] private float unseenSecondsToTurn = 1.2f;

        [Tooltip("Bu mesafeden uzaktaysa oyuncu onu fark etmiş sayılmaz (m).")]
        [SerializeField] private float maxViewDistance = 45f;

        private NPCController npc;
        private CreatureEncounterManager manager;
        /// <summary>
        /// Seconds of unbroken time out of the player's sight; any frame where CanSee is true
        /// resets it to zero.
        /// </summary>
        private float unseenTime;
        private bool finished;

        /// <summary>
        /// Patrol points with exactly these object names are never chosen as a hideout.
        /// </summary>
        private static readonly HashSet<string> EntrancePoints = new HashSet<string> { "Waypoint_Inside", "Infiltration_Spawn" };

        public void Begin(CreatureEncounterManager encounterManager)
        {
            manager = encounterManager;
            npc = GetComponent<NPCController>();
            WalkToHideout();
        }

        private void Update()
        {
            if (finished)
            {
                return;
            }

            if (npc == null || npc.CurrentState == NPCState.Neutralized)
            {
                finished = true;
                if (manager != null)
                {
                    manager.HandleCovertEnded();
                }
                Destroy(this);
                return;
            }

            if (PlayerSight.CanSee(transform, maxViewDistance))
            {
                unseenTime = 0f;
                return;
            }

            unseenTime += Time.deltaTime;
            // With no manager the timer keeps growing, but the turn is never completed and
            // finished stays false.
            if (unseenTime < unseenSecondsToTurn || manager == null)
            {
                return;
            }

            finished = true;
            manager.CompleteCovertTurn(npc);
        }

        private void WalkToHideout()
        {
            if (npc == null)
            {
                return;
            }

            var points = CreatureController.FindPatrolPoints();
            points.RemoveAll(p => p == null || EntrancePoints.Contains(p.name));
            if (points.Count == 0)
            {
                return;
            }

            var cam = PlayerSight.PlayerCamera();
            // Without a player camera, distances are measured from this NPC's own position.
            Vector3 viewer = cam != null ? cam.transform.position : transform.position;
            // Comparing b against a sorts farthest first; distances 10, 30 and 20 become 30, 20,
            // 10.
            points.Sort((a, b) => Vector3.Distance(b.position, viewer).CompareTo(Vector3.Distance(a.position, viewer)));
            // The int overload of Random.Range excludes its upper bound, so this picks index 0 or
            // 1, or only 0 when a single point is left.
            var dest = points[Random.Range(0, Mathf.Min(2, points.Count))];
            npc.WalkTo(dest, null);
        }
    }
}
