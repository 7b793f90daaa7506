/*
 * Marks one door-threshold ambush point as taken for the night. ArmRandomAmbush skips triggers
 * with HasTriggered set and calls MarkClaimed on the one it picks, and ResetForNewDay calls
 * ResetTrigger to free it again.
 */
using UnityEngine;

namespace Project.Creature
{
    /// <summary>
    /// Kapı eşiğindeki pusu noktası. Bir gece içinde yalnızca bir yaratık tarafından
    /// sahiplenilir; yeni günde sıfırlanır.
    /// </summary>
    [RequireComponent(typeof(BoxCollider))]
    [DisallowMultipleComponent]
    public class DoorAmbushTrigger : MonoBehaviour
    {
        [Header("Ambush")]
        [Tooltip("Pusudaki yaratığın bekleyeceği nokta (kapı eşiğinin kör köşesi).")]
        [SerializeField] private Transform ambushSpawnPoint;

        private bool hasTriggered;

        public bool HasTriggered => hasTriggered;
        public Transform AmbushPoint => ambushSpawnPoint;
        public void MarkClaimed() => hasTriggered = true;

        private void Awake()
        {
            // The box is forced into a trigger so it never blocks movement.
            GetComponent<BoxCollider>().isTrigger = true;
        }

        public void ResetTrigger()
        {
            hasTriggered = false;
        }

        private void OnDrawGizmos()
        {
            BoxCollider col = GetComponent<BoxCollider>();
            if (col == null) return;

            Gizmos.color = new Color(1f, 0.1f, 0.1f, 0.25f);
            // Drawing in local space lets the gizmo follow the object's position, rotation and
            // scale.
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawCube(col.center, col.size);
        }
    }
}
