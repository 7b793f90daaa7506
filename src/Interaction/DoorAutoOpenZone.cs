/*
 * Opens a door while the player stands inside a box and asks for it to close when they leave,
 * polling the player's position each frame instead of using trigger callbacks. The player
 * transform comes from the inspector, from Configure, or from a scene search in Start. Only entry
 * and exit transitions are forwarded, through Door.SetDoorStateAutomatic.
 */
using Project.Player;
using UnityEngine;

namespace Project.Interaction
{
    /// <summary>
    /// Güvenlik kapısı önüne/yakınına girince otomatik açar, çıkınca kapatır.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(BoxCollider))]
    public class DoorAutoOpenZone : MonoBehaviour
    {
        [SerializeField] private Door targetDoor;
        [Tooltip("Boş bırakılırsa sahnedeki FirstPersonController kullanılır.")]
        [SerializeField] private Transform player;

        private BoxCollider zone;
        private bool playerInside;

        private void Awake()
        {
            zone = GetComponent<BoxCollider>();
            // Forced to a trigger so the zone never blocks movement; containment is tested by hand
            // in Update.
            zone.isTrigger = true;
        }

        private void Start()
        {
            if (player == null)
            {
                FirstPersonController controller = FindAnyObjectByType<FirstPersonController>();
                if (controller != null)
                {
                    player = controller.transform;
                }
            }
        }

        /// <summary>Prefab kurulumunda hedef kapı ve oyuncu atamak için.</summary>
        public void Configure(Door door, Transform playerTransform)
        {
            targetDoor = door;
            player = playerTransform;
        }

        private void Update()
        {
            // While the door is locked, playerInside is frozen too. If the door is unlocked with
            // the player still inside, the next frame counts as an entry and opens it.
            if (targetDoor == null || player == null || targetDoor.IsLocked)
            {
                return;
            }

            // bounds is the world-space axis-aligned box, so for a rotated zone it covers more
            // than the drawn box.
            bool inside = zone.bounds.Contains(player.position);
            if (inside == playerInside)
            {
                return;
            }

            playerInside = inside;
            targetDoor.SetDoorStateAutomatic(inside);
        }

        private void OnDrawGizmos()
        {
            // Fetched directly because in the editor the gizmo can be drawn before Awake has
            // cached the collider.
            BoxCollider col = GetComponent<BoxCollider>();
            if (col == null)
            {
                return;
            }

            Gizmos.color = new Color(1f, 0.75f, 0.1f, 0.25f);
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawCube(col.center, col.size);
        }
    }
}
