/*
 * Keeps a copy of the inventory's selected item under a hold point in front of the camera, and
 * turns a drop press into a physical item in the world. Awake finds a camera and builds a hold
 * point if none is assigned, which must happen before Start subscribes to InventoryManager events
 * and draws the first visual. Every selection or slot event rebuilds the held visual. Dropping
 * takes the selected item and its charges out of the inventory, spawns a WorldItem prefab or a
 * generated cube, and pushes it forward. Both held and dropped models pass through
 * CreateFittedModel, which strips physics and scales them to a target size.
 */
using Project.Core;
using Project.Data;
using Project.Interaction;
using Project.Inventory;
using Project.Scientist;
using UnityEngine;

namespace Project.Player
{
    /// <summary>
    /// Handles the visual representation of the held item and dropping items from inventory.
    /// </summary>
    [DisallowMultipleComponent]
    public class PlayerItemHolder : MonoBehaviour
    {
        [Header("Hold Settings")]

        [Tooltip("Transform where the held item is attached. Positioned in front of the camera.")]
        [SerializeField] private Transform holdPoint;

        [Tooltip("Fallback world item prefab to spawn when dropping an item without an assigned prefab.")]
        [SerializeField] private GameObject defaultWorldItemPrefab;

        [Header("Drop Settings")]

        [Tooltip("Key used to drop the currently selected item.")]
        [SerializeField] private KeyCode dropKey = KeyCode.G;

        [Tooltip("Forward velocity applied when dropping an item.")]
        [SerializeField] private float dropForwardForce = 2.5f;

        [Header("References")]

        [SerializeField] private Camera playerCamera;

        private GameObject currentHeldVisual;

        /// <summary>
        /// The current visual GameObject representing the held item.
        /// </summary>
        public GameObject CurrentHeldVisual => currentHeldVisual;

        /// <summary>
        /// The hold point transform.
        /// </summary>
        public Transform HoldPoint => holdPoint;

        private void Awake()
        {
            if (playerCamera == null)
            {
                playerCamera = GetComponentInChildren<Camera>();
            }

            // A hold point is only built when a camera exists; otherwise holdPoint stays null,
            // nothing is shown in hand, and drops spawn one unit ahead of this transform.
            if (holdPoint == null && playerCamera != null)
            {
                GameObject point = new GameObject("DefaultHoldPoint");
                point.transform.SetParent(playerCamera.transform);
                // Camera-space offset of 0.35 right, 0.3 down and 0.75 forward, placing the item
                // in the lower right of the view.
                point.transform.localPosition = new Vector3(0.35f, -0.3f, 0.75f);
                point.transform.localRotation = Quaternion.identity;
                holdPoint = point.transform;
            }
        }

        private void Start()
        {
            // If no InventoryManager exists at this point, no handlers are attached and the held
            // visual never changes afterwards; the call below shows whatever is already selected.
            if (InventoryManager.Instance != null)
            {
                InventoryManager.Instance.OnSelectedSlotChanged += HandleSelectedSlotChanged;
                InventoryManager.Instance.OnSlotChanged += HandleSlotChanged;
                UpdateHeldVisual(InventoryManager.Instance.SelectedItem);
            }
        }

        private void OnDestroy()
        {
            // Detaches the same two handlers that Start attached; if the manager is already gone
            // there is nothing to detach.
            if (InventoryManager.Instance != null)
            {
                InventoryManager.Instance.OnSelectedSlotChanged -= HandleSelectedSlotChanged;
                InventoryManager.Instance.OnSlotChanged -= HandleSlotChanged;
            }
        }

        private void Update()
        {
            HandleDropInput();
        }

        /// <summary>
        /// Each guard returns early, so a drop only happens when no dialogue, terminal or ID card
        /// overlay is open, none closed this frame, and GameManager allows gameplay input; these
        /// are the same conditions that block interaction input.
        /// </summary>
        private void HandleDropInput()
        {
            // No drop while the dialogue panel is open or on the frame it closed.
            if (ScientistDialogueUI.IsOpen || ScientistDialogueUI.JustClosedThisFrame)
            {
                return;
            }

            // Same guard for the terminal overlay.
            if (SecurityTerminal.IsAnyAccessing || SecurityTerminal.JustClosedThisFrame)
            {
                return;
            }

            if (IDCardPhysical.IsAnyInspecting || IDCardPhysical.JustClosedThisFrame)
            {
                return;
            }

            if (!GameManager.IsGameplayInputAllowed)
            {
                return;
            }

            if (Input.GetKeyDown(dropKey) || GameInput.PadDropPressed)
            {
                DropCurrentItem();
            }
        }

        private void HandleSelectedSlotChanged(int newIndex)
        {
            if (InventoryManager.Instance != null)
            {
                UpdateHeldVisual(InventoryManager.Instance.SelectedItem);
            }
        }

        /// <summary>
        /// Changes to other slots are ignored. For the selected slot, the item passed by the event
        /// is used directly instead of rereading the inventory.
        /// </summary>
        private void HandleSlotChanged(int slotIndex, ItemDataSO itemData)
        {
            if (InventoryManager.Instance != null && slotIndex == InventoryManager.Instance.SelectedSlotIndex)
            {
                UpdateHeldVisual(itemData);
            }
        }

        /// <summary>
        /// Updates the visual representation of the currently held item.
        /// </summary>
        private void UpdateHeldVisual(ItemDataSO itemData)
        {
            // The old visual is removed first, so at most one held visual exists. An empty slot
            // (null item) then returns with the hand left empty.
            if (currentHeldVisual != null)
            {
                Destroy(currentHeldVisual);
                currentHeldVisual = null;
            }

            if (itemData == null || holdPoint == null)
            {
                return;
            }

            if (itemData.ModelPrefab != null)
            {
                currentHeldVisual = CreateFittedModel(itemData.ModelPrefab, itemData.HeldModelSize);
                currentHeldVisual.name = "HeldVisual_" + itemData.ItemName;
                // worldPositionStays is true so the size set by CreateFittedModel survives
                // parenting. Local position and rotation are then overwritten from the item's held
                // offsets.
                currentHeldVisual.transform.SetParent(holdPoint, true);
                currentHeldVisual.transform.localPosition = itemData.HeldModelOffset;
                currentHeldVisual.transform.localRotation = Quaternion.Euler(itemData.HeldModelEuler);
            }
            else
            {
                // Fallback when the item has no model: a small tinted cube. Its collider is
                // removed so the held box has no physics presence.
                currentHeldVisual = GameObject.CreatePrimitive(PrimitiveType.Cube);
                currentHeldVisual.name = "HeldVisual_" + itemData.ItemName;
                currentHeldVisual.transform.SetParent(holdPoint);
                currentHeldVisual.transform.localPosition = Vector3.zero;
                currentHeldVisual.transform.localRotation = Quaternion.identity;
                currentHeldVisual.transform.localScale = new Vector3(0.15f, 0.15f, 0.25f);

                Collider col = currentHeldVisual.GetComponent<Collider>();

                if (col != null)
                {
                    Destroy(col);
                }

                Renderer rend = currentHeldVisual.GetComponent<Renderer>();

                if (rend != null)
                {
                    RuntimeMaterials.Apply(rend, itemData.DebugColor);
                }
            }
        }

        /// <summary>
        /// Drops the currently selected item from the inventory into the world.
        /// </summary>
        public void DropCurrentItem()
        {
            if (InventoryManager.Instance == null)
            {
                return;
            }

            // Returns null when there is nothing to drop, and reports the item's remaining charges
            // through the out parameter.
            ItemDataSO droppedItem = InventoryManager.Instance.DropSelectedItem(out int droppedCharges);

            if (droppedItem == null)
            {
                return;
            }

            Vector3 spawnPosition = holdPoint != null
                ? holdPoint.position
                : transform.position + transform.forward;

            // The push is the facing direction times dropForwardForce, plus one unit up. Looking
            // level along +z with the default 2.5, that gives (0, 1, 2.5).
            Vector3 dropForce = (playerCamera != null
                ? playerCamera.transform.forward
                : transform.forward) * dropForwardForce + Vector3.up * 1f;

            // Prefer the item's own world prefab, else the default one
            GameObject prefabToSpawn = droppedItem.WorldPrefab != null
                ? droppedItem.WorldPrefab
                : defaultWorldItemPrefab;

            // The prefab must carry WorldItem on its root. A missing prefab, or one without
            // WorldItem, falls through to the generated cube.
            if (prefabToSpawn != null && prefabToSpawn.GetComponent<WorldItem>() != null)
            {
                GameObject spawned = Instantiate(prefabToSpawn, spawnPosition, Quaternion.identity);
                WorldItem worldItem = spawned.GetComponent<WorldItem>();

                if (worldItem != null)
                {
                    worldItem.Initialize(droppedItem);
                    // Carry the remaining charges across the drop.
                    worldItem.Charges = droppedCharges;
                    worldItem.ApplyDropForce(dropForce);
                }
            }
            else
            {
                // Fallback: create a physical item dynamically
                WorldItem newItem = SpawnWorldItem(droppedItem, spawnPosition);
                newItem.Charges = droppedCharges;
                newItem.ApplyDropForce(dropForce);
            }
        }

        /// <summary>
        /// Spawns a generic world item visualization and physics body dynamically.
        /// </summary>
        public static WorldItem SpawnWorldItem(ItemDataSO data, Vector3 position)
        {
            // data must not be null, since its name is read at once. The cube primitive supplies
            // the BoxCollider used as the physics shape, and the Rigidbody uses continuous dynamic
            // collision detection.
            GameObject itemObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
            itemObject.name = "Dropped_" + data.ItemName;
            itemObject.transform.position = position;
            itemObject.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);

            Rigidbody rb = itemObject.AddComponent<Rigidbody>();
            rb.mass = 1.0f;
            rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

            // Use actual 3D model if assigned; otherwise keep the primitive box
            if (data.ModelPrefab != null)
            {
                // The cube's own renderer is hidden, but its collider stays as the body's physics
                // shape.
                Renderer defaultRenderer = itemObject.GetComponent<Renderer>();

                if (defaultRenderer != null)
                {
                    defaultRenderer.enabled = false;
                }

                GameObject visual = CreateFittedModel(data.ModelPrefab, data.DroppedModelSize);

                // Center the visual over the parent (Rigidbody pivot)
                Bounds visualBounds = RendererBounds(visual);
                // CreateFittedModel spawns at the origin, so moving by (pivot minus bounds center)
                // puts the model's visual center on the Rigidbody pivot.
                visual.transform.position += itemObject.transform.position - visualBounds.center;

                // Size the box to the model before parenting so the model keeps its world scale
                itemObject.transform.localScale = new Vector3(
                    Mathf.Max(visualBounds.size.x, 0.1f),
                    Mathf.Max(visualBounds.size.y, 0.1f),
                    Mathf.Max(visualBounds.size.z, 0.1f));

                // The box is resized before parenting, with each side at least 0.1. For example,
                // model bounds of 0.4 × 0.2 × 0.02 give a 0.4 × 0.2 × 0.1 box. With
                // worldPositionStays true, the model keeps its world size instead of stretching
                // with the box.
                visual.transform.SetParent(itemObject.transform, true);
            }

            WorldItem worldItem = itemObject.AddComponent<WorldItem>();
            worldItem.Initialize(data);

            // Return the component so caller can set charges and apply force
            return worldItem;
        }

        /// <summary>
        /// Returns the union of all renderer bounds, inactive ones included. With no renderers it
        /// returns zero-size bounds at the object's position, so the centering step moves nothing
        /// and the box ends up 0.1 on each side.
        /// </summary>
        private static Bounds RendererBounds(GameObject go)
        {
            Renderer[] renderers = go.GetComponentsInChildren<Renderer>(true);

            if (renderers.Length == 0)
            {
                return new Bounds(go.transform.position, Vector3.zero);
            }

            Bounds bounds = renderers[0].bounds;

            for (int i = 1; i < renderers.Length; i++)
            {
                bounds.Encapsulate(renderers[i].bounds);
            }

            return bounds;
        }

        /// <summary>
        /// Instantiates a model prefab and uniformly scales it so its largest dimension
        /// (across all renderers) equals <paramref name="targetSize"/>. A targetSize of 0
        /// keeps the model at its native size.
        /// </summary>
        private static GameObject CreateFittedModel(GameObject prefab, float targetSize)
        {
            // The model is spawned at the origin with no rotation, so the bounds below are
            // measured on the unrotated model before any parenting.
            GameObject visual = Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
            StripPhysics(visual);

            Renderer[] renderers = visual.GetComponentsInChildren<Renderer>(true);
            // A model with no renderers, or a targetSize of zero or less, is returned at its
            // native size.
            if (renderers.Length == 0 || targetSize <= 0f)
            {
                return visual;
            }

            Bounds bounds = renderers[0].bounds;
            for (int i = 1; i < renderers.Length; i++)
            {
                bounds.Encapsulate(renderers[i].bounds);
            }

            // For example, bounds of 0.5 × 0.2 × 0.1 with targetSize 0.25 give largest = 0.5, so
            // the scale is halved to 0.25 × 0.1 × 0.05. Near-zero sizes skip scaling to avoid
            // dividing by almost nothing.
            float largest = Mathf.Max(bounds.size.x, Mathf.Max(bounds.size.y, bounds.size.z));
            if (largest > 0.0001f)
            {
                visual.transform.localScale *= targetSize / largest;
            }

            return visual;
        }

        /// <summary>
        /// Removes all Rigidbodies and Colliders so an instantiated visual can't interfere
        /// with the world's physics.
        /// </summary>
        private static void StripPhysics(GameObject visual)
        {
            // Searches inactive children too, so no physics component in the model's hierarchy is
            // missed.
            foreach (Rigidbody rb in visual.GetComponentsInChildren<Rigidbody>(true))
            {
                Object.Destroy(rb);
            }

            foreach (Collider col in visual.GetComponentsInChildren<Collider>(true))
            {
                Object.Destroy(col);
            }
        }
    }
}
