using Project.Data;
using Project.Inventory;
using UnityEngine;

namespace Project.Interaction
{
    /// <summary>
    /// Component attached to a physical item sitting in the scene.
    /// Lets the player pick it up and gives it the look defined by its data.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    [RequireComponent(typeof(Rigidbody))]
    [DisallowMultipleComponent]
    public class WorldItem : MonoBehaviour, IInteractable
    {
        [Header("Item Data Reference")]
        [Tooltip("The ScriptableObject defining this item's identity and parameters.")]
        [SerializeField] private ItemDataSO itemData;

        [Header("Runtime State")]
        [SerializeField] private bool canBePickedUp = true;

        private Collider itemCollider;
        private Rigidbody itemRigidbody;
        private Renderer itemRenderer;

        public ItemDataSO ItemData => itemData;

        /// <summary>
        /// Charges carried with the item into the inventory; -1 when unset.
        /// </summary>
        public int Charges { get; set; } = -1;

        /// <summary>
        /// True when the item is currently valid for pickup.
        /// </summary>
        public bool CanInteract => canBePickedUp && InventoryManager.Instance != null && InventoryManager.Instance.CanAddItem();

        /// <summary>
        /// Colours from the serialized data; Initialize repeats this once data is supplied at
        /// spawn.
        /// </summary>
        private void Awake()
        {
            itemCollider = GetComponent<Collider>();
            itemRigidbody = GetComponent<Rigidbody>();
            // Only the first renderer in the hierarchy is tinted.
            itemRenderer = GetComponentInChildren<Renderer>();

            ApplyVisualColor();
        }

        /// <summary>
        /// Initializes this spawned world item with an item data container and updates its visuals.
        /// </summary>
        /// <param name="data">Incoming ScriptableObject definition.</param>
        public void Initialize(ItemDataSO data)
        {
            itemData = data;
            ApplyVisualColor();
        }

        private void ApplyVisualColor()
        {
            // Renderer.material makes a per-renderer copy, so the tint never touches the shared
            // material.
            if (itemData != null && itemRenderer != null)
            {
                // Assign the debug color defined in the ScriptableObject configuration
                itemRenderer.material.color = itemData.DebugColor;
            }
        }

        public string GetInteractionPrompt()
        {
            if (itemData == null)
            {
                return "Unknown Item";
            }

            // Shown only when a manager exists and reports no room.
            if (InventoryManager.Instance != null && !InventoryManager.Instance.CanAddItem())
            {
                return "Inventory Full";
            }

            return $"E - Pick Up {itemData.ItemName}";
        }

        public void Interact(GameObject interactor)
        {
            if (!CanInteract || itemData == null)
            {
                return;
            }

            // The item leaves the scene only if the inventory accepts it; otherwise it stays where
            // it is.
            if (InventoryManager.Instance != null && InventoryManager.Instance.TryAddItem(itemData, Charges))
            {
                // Play localized low-fidelity tonal pickup sound
                PlayPickupSoundAtPosition(transform.position);
                
                // Successfully transferred to player's storage, remove from world
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Pushes the item's rigidbody with the specified velocity change.
        /// </summary>
        public void ApplyDropForce(Vector3 force)
        {
            if (itemRigidbody != null)
            {
                // Velocity is cleared so that VelocityChange sets the resulting velocity directly,
                // whatever the mass.
                itemRigidbody.linearVelocity = Vector3.zero;
                itemRigidbody.angularVelocity = Vector3.zero;
                itemRigidbody.AddForce(force, ForceMode.VelocityChange);
            }
        }

        private void PlayPickupSoundAtPosition(Vector3 pos)
        {
            int sampleRate = 44100;
            float duration = 0.16f;
            // 0.16 s at 44100 Hz gives 7056 samples; a new clip is built for every pickup.
            int samples = Mathf.FloorToInt(sampleRate * duration);
            float[] data = new float[samples];

            for (int i = 0; i < samples; i++)
            {
                float t = (float)i / sampleRate;
                // Light electronic click/chime: higher pitch sweep
                float freq = 350f + t * 450f;
                float tone = Mathf.Sin(2f * Mathf.PI * freq * t) * 0.4f;
                float noise = (Random.value * 2.0f - 1.0f) * 0.2f;

                // Decays to about 2% by the end (e^−3.84); the peak is at most 0.36.
                float envelope = Mathf.Exp(-t * 24f);
                data[i] = (tone + noise) * envelope * 0.6f;
            }

            var clip = AudioClip.Create("ItemPickup", samples, 1, sampleRate, false);
            clip.SetData(data, 0);
            // PlayClipAtPoint uses its own temporary source, so the sound keeps playing after this
            // object is destroyed right after.
            AudioSource.PlayClipAtPoint(clip, pos, 0.75f);
        }
    }
}
