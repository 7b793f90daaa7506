using Project.Inventory;
using Project.Player;
using UnityEngine;

namespace Project.Interaction
{
    /// <summary>
    /// One item lane on a supply shelf. Pressing E near an empty slot with an
    /// item selected places that item there.
    /// </summary>
    [DisallowMultipleComponent]
    public class RackSlot : MonoBehaviour, IInteractable
    {
        /// <summary>
        /// The item resting here, or null when empty; Occupy is the only place that fills it.
        /// </summary>
        private WorldItem occupant;

        private const float MaxPlaceDistance = 3f;

        public WorldItem Occupant => occupant;

        /// <summary>Destroys whatever rests in this slot.</summary>
        public void ClearOccupant()
        {
            if (occupant != null)
            {
                Object.Destroy(occupant.gameObject);
            }

            occupant = null;
        }

        /// <summary>
        /// True when the slot is empty, an item is selected and the main
        /// camera is within reach of the slot.
        /// </summary>
        public bool CanInteract
        {
            get
            {
                // A filled slot never accepts another item.
                if (occupant != null || InventoryManager.Instance == null || InventoryManager.Instance.SelectedItem == null)
                {
                    return false;
                }

                Camera cam = Camera.main;
                // Reach is measured from the main camera, not from the interactor, and is at most
                // 3 m.
                return cam != null && Vector3.Distance(cam.transform.position, transform.position) <= MaxPlaceDistance;
            }
        }

        public string GetInteractionPrompt()
        {
            if (!CanInteract)
            {
                return string.Empty;
            }

            return $"E - Place {InventoryManager.Instance.SelectedItem.ItemName}";
        }

        public void Interact(GameObject interactor)
        {
            if (!CanInteract)
            {
                return;
            }

            // Charges leave with the item and are copied onto the spawned pickup, so a partly used
            // item keeps its count.
            var item = InventoryManager.Instance.DropSelectedItem(out int charges);
            if (item == null)
            {
                return;
            }

            WorldItem placed = PlayerItemHolder.SpawnWorldItem(
                item, transform.position + Vector3.up * 0.2f);
            placed.Charges = charges;
            Occupy(placed);
        }

        /// <summary>
        /// Rests an item flat in this slot: frozen in place, turned so its
        /// long side runs along the shelf, and set on the shelf surface.
        /// </summary>
        public void Occupy(WorldItem item)
        {
            if (item == null)
            {
                return;
            }

            occupant = item;

            // Made kinematic so the item stays put instead of sliding or dropping off the shelf.
            var body = item.GetComponent<Rigidbody>();
            if (body != null)
            {
                body.linearVelocity = Vector3.zero;
                body.angularVelocity = Vector3.zero;
                body.isKinematic = true;
            }

            // Rotation is reset first so the extents compare the item's own X and Z.
            item.transform.rotation = Quaternion.identity;
            var bounds = VisualBounds(item.gameObject);
            if (bounds.size.x > bounds.size.z)
            {
                // Lengthwise item: lie it with its axis along the shelf front.
                item.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
                // Measured again because the turn swapped the X and Z extents.
                bounds = VisualBounds(item.gameObject);
            }

            Vector3 marker = transform.position;
            // Rest at the shelf surface, not the marker middle, so taller items
            // don't poke through the shelf above.
            item.transform.position += new Vector3(
                marker.x - bounds.center.x,
                marker.y - bounds.min.y,
                marker.z - bounds.center.z);
        }

        /// <summary>
        /// Combined bounds of the item's enabled renderers, falling back to its
        /// collider.
        /// </summary>
        private static Bounds VisualBounds(GameObject go)
        {
            // Nullable so the first renderer seeds the box; starting from a default Bounds would
            // drag the world origin into it.
            Bounds? combined = null;
            foreach (Renderer r in go.GetComponentsInChildren<Renderer>())
            {
                if (!r.enabled) continue;
                if (combined == null) combined = r.bounds;
                else { Bounds b = combined.Value; b.Encapsulate(r.bounds); combined = b; }
            }

            if (combined != null) return combined.Value;

            Collider col = go.GetComponent<Collider>();
            // With neither renderer nor collider, a zero-size box at the pivot makes Occupy put
            // the pivot on the marker.
            return col != null ? col.bounds : new Bounds(go.transform.position, Vector3.zero);
        }
    }
}
