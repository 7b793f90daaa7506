/*
 * Adds a navigation link across the security door that follows the door's open state. Create
 * places the object at the world origin with no rotation, so the link's local start and end points
 * equal the world positions passed in. It uses the runtime baker's agent type when one is set and
 * otherwise the link's default. Update re-reads door.IsOpen every frame and writes enabled only
 * when it changes; a destroyed door leaves the link off.
 */
using Project.Interaction;
using Project.Level;
using UnityEngine;
using Unity.AI.Navigation;

namespace Project.Checkpoint
{
    /// <summary>
    /// Güvenlik kapısının iki yanını bağlayan bir NavMeshLink kurar. Bağlantı yalnızca kapı
    /// açıkken etkindir; böylece NPC'ler kapalı kapıdan geçmeye çalışmaz.
    /// </summary>
    [DisallowMultipleComponent]
    public class SecurityDoorNavLink : MonoBehaviour
    {
        private Door door;
        private NavMeshLink link;

        public static SecurityDoorNavLink Create(Door door, Vector3 boothSide, Vector3 insideSide)
        {
            if (door == null)
            {
                return null;
            }
            var go = new GameObject("SecurityDoor_NavLink");
            go.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
            var component = go.AddComponent<SecurityDoorNavLink>();
            component.door = door;
            component.link = go.AddComponent<NavMeshLink>();
            if (RuntimeNavMeshBaker.AgentTypeId.HasValue)
                component.link.agentTypeID = RuntimeNavMeshBaker.AgentTypeId.Value;
            component.link.startPoint = boothSide;
            component.link.endPoint = insideSide;
            component.link.width = 0.7f;
            component.link.bidirectional = true;
            // Applies the new endpoints and width before the first enable decision below.
            component.link.UpdateLink();
            // Bağlantı başlangıçta kapının açık/kapalı durumunu izler.
            component.link.enabled = door.IsOpen;
            return component;
        }

        private void Update()
        {
            if (link == null)
            {
                return;
            }
            bool shouldEnable = door != null && door.IsOpen;
            if (link.enabled != shouldEnable)
            {
                link.enabled = shouldEnable;
            }
        }
    }
}
