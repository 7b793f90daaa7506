/*
 * Turns a shelf into an item source. Start clears loose copies of the same item lying on it and
 * lines up display copies of the item's model along its top, with their physics removed. Update
 * hides those copies while the inventory holds that item type and shows them again once it
 * doesn't. Interact adds the item to the inventory and plays a generated take sound on success.
 * The display models are built once in Start, so a later SetItem changes what is handed out and
 * the visibility check, but not the models shown.
 */
using System.Collections.Generic;
using UnityEngine;
using Project.Data;
using Project.Inventory;

namespace Project.Interaction
{
    /// <summary>
    /// Rafın kendisi bir eşya kaynağı: E tuşuyla o türden bir eşya alınır. Rafta eşyanın birkaç
    /// modeli sergilenir; oyuncu eşyayı taşırken bu modeller gizlenir.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Collider))]
    public class ItemDispenser : MonoBehaviour, IInteractable
    {
        /// <summary>
        /// Item asset handed out. While it is null, CanInteract is false, the prompt is empty and
        /// Start builds nothing.
        /// </summary>
        [SerializeField] private ItemDataSO item;
        [Tooltip("Oyuncuda bu türden eşya zaten varsa yenisi verilmesin.")]
        [SerializeField] private bool onePerPlayer = true;
        [SerializeField] private float audioVolume = 0.7f;

        [Tooltip("Rafta gösterilen model sayısı (yemek kolisindeki porsiyonlar).")]
        [SerializeField] private int displayCount = 3;
        /// <summary>
        /// Distance in world units between neighbouring display copies along the shelf's longer
        /// horizontal side.
        /// </summary>
        [SerializeField] private float displaySpacing = 0.45f;

        public bool CanInteract => item != null && InventoryManager.Instance != null;

        public void SetItem(ItemDataSO data)
        {
            item = data;
        }

        private AudioSource audioSource;
        private AudioClip takeClip;
        /// <summary>
        /// Display copies built in Start. Update treats the first entry's active state as the state
        /// of all of them.
        /// </summary>
        private readonly List<GameObject> displayModels = new List<GameObject>();

        private void Awake()
        {
            // The audio source is added at runtime and the clip is synthesized once per dispenser,
            // so each dispenser carries its own random noise variant.
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.spatialBlend = 0.85f;
            audioSource.maxDistance = 10f;
            takeClip = CreateTakeClip();
        }

        private void Start()
        {
            RemoveLooseItemsOnShelf();
            BuildDisplay();
        }

        private void Update()
        {
            if (displayModels.Count == 0 || InventoryManager.Instance == null || item == null)
                return;
            // Display copies are shown only while the player does not carry this item type, so the
            // shelf looks emptied while the item is carried.
            bool show = !InventoryManager.Instance.HasItem(item.ItemType);
            // Only the first copy's state is compared, so SetActive runs on all copies just on the
            // frame the carried state changes rather than every frame.
            if (displayModels[0] != null && displayModels[0].activeSelf != show)
            {
                foreach (GameObject model in displayModels)
                    if (model != null)
                        model.SetActive(show);
            }
        }

        /// <summary>
        /// Rafın üzerinde duran, aynı türden serbest (WorldItem) eşyaları temizler.
        /// </summary>
        private void RemoveLooseItemsOnShelf()
        {
            Collider col = GetComponent<Collider>();
            if (col == null || item == null)
                return;
            Bounds area = col.bounds;
            // Bounds.Expand grows the total size, so the search box reaches 0.1 units past each
            // horizontal side and 0.5 units above and below the collider, catching items resting
            // on top.
            area.Expand(new Vector3(0.2f, 1f, 0.2f));

            WorldItem[] items = FindObjectsByType<WorldItem>(FindObjectsSortMode.None);
            foreach (WorldItem worldItem in items)
            {
                // Only items referencing this same item asset are removed; other items on the
                // shelf are left alone.
                if (worldItem.ItemData != item)
                    continue;
                if (area.Contains(worldItem.transform.position))
                    Destroy(worldItem.gameObject);
            }
        }

        /// <summary>
        /// Rafın üzerine eşya modelinden birkaç kopya dizer — sadece görsel; fizik ve collider'ları
        /// kaldırılır.
        /// </summary>
        private void BuildDisplay()
        {
            Collider col = GetComponent<Collider>();
            if (col == null || item == null || item.ModelPrefab == null || displayCount <= 0)
                return;
            Bounds top = col.bounds;
            // Copies are lined up along the collider's longer horizontal axis; a tie picks world
            // X.
            Vector3 along = top.size.x >= top.size.z ? Vector3.right : Vector3.forward;

            for (int i = 0; i < displayCount; i++)
            {
                // Each copy spawns at the origin with a random yaw within ±25 degrees and is moved
                // into place below once its size is known.
                GameObject model = Object.Instantiate(item.ModelPrefab, Vector3.zero, Quaternion.Euler(0f, Random.Range(-25f, 25f), 0f));
                model.name = $"Shelf_{item.ItemName}_{i + 1}";

                // Rigidbodies and colliders are stripped from the whole hierarchy, inactive
                // children included, so the copies stay put as visuals only.
                foreach (Rigidbody rb in model.GetComponentsInChildren<Rigidbody>(true))
                    Destroy(rb);
                foreach (Collider modelCol in model.GetComponentsInChildren<Collider>(true))
                    Destroy(modelCol);

                Bounds modelBounds = VisualBounds(model);
                // The largest visual dimension is scaled to DroppedModelSize: a model 0.9 units
                // tall with DroppedModelSize 0.3 is scaled by 1/3.
                float size = Mathf.Max(modelBounds.size.x, Mathf.Max(modelBounds.size.y, modelBounds.size.z));
                if (size > 0.0001f && item.DroppedModelSize > 0f)
                    model.transform.localScale *= item.DroppedModelSize / size;

                // Bounds are measured again after scaling so the placement offset uses the final
                // size.
                modelBounds = VisualBounds(model);
                // Offsets are centred on the shelf: with three copies and 0.45 spacing, i = 0, 1,
                // 2 give -0.45, 0 and +0.45 from the top centre.
                Vector3 target = new Vector3(top.center.x, top.max.y, top.center.z)
                    + along * ((i - (displayCount - 1) * 0.5f) * displaySpacing);
                // Moving by this difference puts the bottom centre of the copy's visual bounds on
                // the collider's top surface, whatever the prefab's pivot.
                model.transform.position += target - new Vector3(modelBounds.center.x, modelBounds.min.y, modelBounds.center.z);
                displayModels.Add(model);
            }
        }

        private static Bounds VisualBounds(GameObject go)
        {
            Renderer[] renderers = go.GetComponentsInChildren<Renderer>(true);
            // With no renderers a zero-size box at the object's position is returned, so the
            // scaling step is skipped for such a model.
            if (renderers.Length == 0)
                return new Bounds(go.transform.position, Vector3.zero);
            Bounds bounds = renderers[0].bounds;
            for (int i = 1; i < renderers.Length; i++)
                bounds.Encapsulate(renderers[i].bounds);
            return bounds;
        }

        public string GetInteractionPrompt()
        {
            if (item == null || InventoryManager.Instance == null)
                return string.Empty;
            // Ownership is checked before capacity, so a player with a full inventory who already
            // carries this item sees the carry message.
            if (onePerPlayer && InventoryManager.Instance.HasItem(item.ItemType))
                return $"<color=#aaaaaa>You already carry a {item.ItemName}</color>";
            if (!InventoryManager.Instance.CanAddItem())
                return "<color=#ff5555>Inventory full (press G to drop an item)</color>";
            return displayCount <= 1
                ? $"E - Take {item.ItemName}"
                : $"E - Take {item.ItemName} ({displayCount} portions)";
        }

        public void Interact(GameObject interactor)
        {
            if (!CanInteract)
                return;
            if (onePerPlayer && InventoryManager.Instance.HasItem(item.ItemType))
                return;
            // The take sound plays only when the inventory accepts the item.
            if (InventoryManager.Instance.TryAddItem(item, -1) && takeClip != null)
                audioSource.PlayOneShot(takeClip, audioVolume);
        }

        /// <summary>
        /// Alçak bir ton ve biraz gürültüden oluşan, hızla sönen kısa alma sesi.
        /// </summary>
        private static AudioClip CreateTakeClip()
        {
            const float totalSeconds = 0.18f;
            // 0.18 seconds at 44100 Hz gives 7938 mono samples.
            int count = Mathf.FloorToInt(44100 * totalSeconds);
            float[] samples = new float[count];
            for (int i = 0; i < count; i++)
            {
                float t = i / 44100f;
                float tone = Mathf.Sin(2f * Mathf.PI * 180f * t);
                float noise = Random.value * 2f - 1f;
                // The exp(-22t) envelope falls to about 2 percent by the last sample at 0.18
                // seconds, so the sound has nearly faded when the clip ends.
                float envelope = Mathf.Exp(-t * 22f);
                samples[i] = (tone * 0.5f + noise * 0.2f) * envelope;
            }
            AudioClip clip = AudioClip.Create("DispenserTake", count, 1, 44100, false);
            clip.SetData(samples, 0);
            return clip;
        }
    }
}
