/*
 * Lets the player deposit food into a cell slot: Start finds or uses a FeedingTask, registers the
 * slot and subscribes to its start, reset, complete and fail events. Interact consumes one food
 * ration, reports the deposit to the task, spawns a food portion at an offset from the slot and
 * recolours the status light. Task start and reset clear the portion, and every state change
 * refreshes the light. MarkEscaped takes the slot out of the task for good. A short hatch sound is
 * synthesised once in Awake and replayed on each deposit.
 */
using UnityEngine;
using Project.Core;
using Project.Inventory;
using Project.Data;
using Project.Tasks;

namespace Project.Interaction
{
    /// <summary>
    /// Hucre yuvasi etkilesimi: E ile erzak birakilir, hucre beslenir ve yuvada yemek porsiyonu belirir.
    /// Durum isigi hucrenin aclik durumunu gosterir.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Collider))]
    public class CellFeedingSlot : MonoBehaviour, IInteractable
    {
        [Header("Task Reference")]
        [SerializeField] private FeedingTask feedingTask;

        [Header("Visual Indicator")]
        [Tooltip("Hucrenin aclik durumunu gosteren isik/panel rendereri.")]
        [SerializeField] private Renderer statusLightRenderer;

        [SerializeField] private Color hungryColor = Color.red;
        [SerializeField] private Color satisfiedColor = Color.green;

        [Header("Food Bowl")]
        [Tooltip("Beslenince yemeğin belirdiği nokta: oluğun bittiği kap (yuvaya göre dünya farkı, hücre içi +Z).")]
        [SerializeField] private Vector3 foodWorldOffset = new Vector3(0f, -0.93f, 0.89f);
        [Tooltip("Yemek modelinin en uzun kenarı (m).")]
        [SerializeField] private float foodSize = 0.24f;
        [SerializeField] private Color foodColor = new Color(0.45f, 0.12f, 0.08f);

        [Header("Audio Feedback")]
        [SerializeField] private float audioVolume = 0.85f;

        private AudioSource audioSource;
        private AudioClip depositHatchClip;
        /// <summary>
        /// The spawned food portion; at most one exists, because SpawnBowl calls RemoveBowl before
        /// creating another.
        /// </summary>
        private GameObject bowl;
        /// <summary>
        /// Set only by MarkEscaped and never cleared, so an escaped slot stays unregistered, dark
        /// and non-interactive.
        /// </summary>
        private bool isEmpty;

        // ==================== PUBLIC PROPERTIES ====================

        public bool IsFed => feedingTask != null && feedingTask.IsCellFed(this);
        public bool IsEmpty => isEmpty;
        /// <summary>
        /// Interaction needs an occupied cell, a live and active task, and a cell the task has not
        /// yet counted as fed.
        /// </summary>
        public bool CanInteract => !isEmpty && feedingTask != null && feedingTask.IsActive && !IsFed;

        /// <summary>
        /// If this runs before Start, the isEmpty check in Start also stops the slot from being
        /// registered there.
        /// </summary>
        public void MarkEscaped()
        {
            isEmpty = true;
            if (feedingTask != null) feedingTask.UnregisterCell(this);
            RemoveBowl();
            UpdateVisualFeedback();
        }

        // ==================== UNITY EVENTS ====================

        private void Awake() => SetupAudio();

        /// <summary>
        /// Registration happens in Start rather than Awake, and the task is looked up in the scene
        /// when none is assigned in the Inspector.
        /// </summary>
        private void Start()
        {
            if (feedingTask == null)
                feedingTask = Object.FindFirstObjectByType<FeedingTask>();

            if (feedingTask != null)
            {
                if (!isEmpty) feedingTask.RegisterCell(this);
                // Start and Reset both use HandleTaskStarted, so either one clears a leftover
                // portion from the previous round.
                feedingTask.OnTaskStarted += HandleTaskStarted;
                feedingTask.OnTaskCompleted += HandleTaskStateChanged;
                feedingTask.OnTaskFailed += HandleTaskStateChanged;
                feedingTask.OnTaskReset += HandleTaskStarted;
            }

            UpdateVisualFeedback();
        }
        private void SetupAudio()
        {
            audioSource = GetComponent<AudioSource>();
            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
            }

            audioSource.playOnAwake = false;
            audioSource.spatialBlend = 0.85f;
            audioSource.minDistance = 1f;
            audioSource.maxDistance = 12f;

            depositHatchClip = GenerateHatchDepositClip();
        }
        /// <summary>
        /// Unsubscribes so the task does not keep calling handlers on a destroyed slot.
        /// </summary>
        private void OnDestroy()
        {
            if (feedingTask != null)
            {
                feedingTask.UnregisterCell(this);
                feedingTask.OnTaskStarted -= HandleTaskStarted;
                feedingTask.OnTaskCompleted -= HandleTaskStateChanged;
                feedingTask.OnTaskFailed -= HandleTaskStateChanged;
                feedingTask.OnTaskReset -= HandleTaskStarted;
            }
        }

        private void HandleTaskStarted(TaskBase task)
        {
            RemoveBowl();
            UpdateVisualFeedback();
        }
        private void HandleTaskStateChanged(TaskBase task) => UpdateVisualFeedback();

        // ==================== INTERACTION ====================

        public string GetInteractionPrompt()
        {
            // Returns an empty prompt when there is no task or the task is inactive.
            if (feedingTask == null || !feedingTask.IsActive) return string.Empty;
            if (IsFed) return $"<color=#55ff55>Cell fed</color> [{feedingTask.FedCount}/{feedingTask.CellCount}]";

            // The prompt text depends on whether the player carries food, not on the ration count,
            // so a crate showing 0/max can still show the deposit prompt.
            bool hasFood = InventoryManager.Instance != null && InventoryManager.Instance.HasItem(ItemType.Food);
            string timer = $"Cells: {feedingTask.FedCount}/{feedingTask.CellCount} | Due: {feedingTask.FormattedDeadline}";
            if (hasFood)
            {
                int rations = ItemUsageManager.Instance != null ? ItemUsageManager.Instance.FoodRationsInCrate : 0;
                int max = ItemUsageManager.Instance != null ? ItemUsageManager.Instance.MaxFoodRations : 0;
                return $"E - Deposit Food [Crate: {rations}/{max} | {timer}]";
            }
            return $"<color=#ff5555>Food crate required (food storage, floor -1)</color> [{timer}]";
        }

        public void Interact(GameObject interactor)
        {
            // Stops a second deposit into an already fed cell and any deposit into an empty cell
            // or outside an active task.
            if (!CanInteract) return;
            if (InventoryManager.Instance == null) return;

            if (!InventoryManager.Instance.HasItem(ItemType.Food))
            {
                Debug.LogWarning("[CELL FEEDING] Erzak birakilamaz! Oyuncunun envanterinde Food (Erzak) bulunmuyor.");
                return;
            }

            // When ItemUsageManager exists, it rations the crate. Otherwise the whole Food item is
            // removed from the inventory.
            bool consumed = ItemUsageManager.Instance != null
                ? ItemUsageManager.Instance.TryConsumeFoodRation()
                : InventoryManager.Instance.RemoveItemByType(ItemType.Food);

            if (consumed)
            {
                // Yemeği bırak sesi (kapak/kova gibi)
                if (audioSource != null && depositHatchClip != null) 
                    audioSource.PlayOneShot(depositHatchClip, audioVolume);
                
                // The task is told first, so the light refresh two lines later reads the updated
                // fed state and turns the light to the satisfied colour.
                feedingTask.DepositFood(this);
                SpawnBowl();
                UpdateVisualFeedback();
                Debug.Log($"<color=#55ff55>[CELL FEEDING]</color> {name} beslendi ({feedingTask.FedCount}/{feedingTask.CellCount}).");
            }
        }

        // ==================== VISUAL & BOWL ====================

        private void UpdateVisualFeedback()
        {
            if (statusLightRenderer == null) return;
            bool showHungry = feedingTask != null && feedingTask.IsActive && !IsFed;
            // An empty cell is black whatever the task state. Otherwise the light is red only
            // while the task is active and this cell is unfed.
            Color target = isEmpty ? Color.black : (showHungry ? hungryColor : satisfiedColor);

            Material material = statusLightRenderer.material;
            material.color = target;
            if (material.HasProperty("_EmissionColor"))
            {
                material.EnableKeyword("_EMISSION");
                // Emission is scaled by 1.6 so the light glows brighter than its base colour when
                // the shader supports emission.
                material.SetColor("_EmissionColor", target * 1.6f);
            }
        }

        private void SpawnBowl()
        {
            RemoveBowl();
            Vector3 dropPoint = transform.position + foodWorldOffset;

            // Yemek modeli varsa onu kullan
            ItemDataSO foodData = null;
            // Takes the first Food ItemDataSO that Unity has loaded. Without one, or without a
            // prefab on it, the sphere fallback is used.
            foreach (var data in Resources.FindObjectsOfTypeAll<ItemDataSO>())
            {
                if (data != null && data.ItemType == ItemType.Food)
                {
                    foodData = data;
                    break;
                }
            }

            if (foodData != null && foodData.ModelPrefab != null)
            {
                // Spawned at the origin and placed after scaling, because its final position
                // depends on the scaled bounds.
                bowl = Instantiate(foodData.ModelPrefab, Vector3.zero, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f));

                // Rigidbodies and colliders are stripped so the portion neither falls nor blocks
                // the player. Bounds are read from renderers, so the deferred Destroy does not
                // affect them.
                Rigidbody[] rbs = bowl.GetComponentsInChildren<Rigidbody>(true);
                for (int i = 0; i < rbs.Length; i++) Destroy(rbs[i]);
                Collider[] cols = bowl.GetComponentsInChildren<Collider>(true);
                for (int i = 0; i < cols.Length; i++) Destroy(cols[i]);

                Bounds b = ModelBounds(bowl);
                float maxDim = Mathf.Max(b.size.x, Mathf.Max(b.size.y, b.size.z));
                // Example: a model whose longest side is 0.6 gets its scale multiplied by 0.24 /
                // 0.6 = 0.4. A model with no renderers has size 0 and is left unscaled.
                if (maxDim > 0.0001f) bowl.transform.localScale *= (foodSize / maxDim);
                b = ModelBounds(bowl);
                // Recomputes the bounds, then shifts the model so the centre of its bottom face
                // lands exactly on the drop point.
                bowl.transform.position += dropPoint - new Vector3(b.center.x, b.min.y, b.center.z);
            }
            else
            {
                bowl = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                // The sphere is 0.12 tall, so lifting it by 0.06 (half its height) puts its bottom
                // on the drop point.
                bowl.transform.position = dropPoint + Vector3.up * 0.06f;
                bowl.transform.localScale = new Vector3(0.24f, 0.12f, 0.24f);
                Destroy(bowl.GetComponent<Collider>());
                RuntimeMaterials.Apply(bowl.GetComponent<Renderer>(), foodColor);
            }
            bowl.name = "FoodPortion";
        }

        private static Bounds ModelBounds(GameObject go)
        {
            Renderer[] rs = go.GetComponentsInChildren<Renderer>(true);
            // Without renderers, this returns zero-size bounds at the object's position, which
            // SpawnBowl's size guard relies on.
            if (rs.Length == 0) return new Bounds(go.transform.position, Vector3.zero);
            Bounds b = rs[0].bounds;
            for (int i = 1; i < rs.Length; i++) b.Encapsulate(rs[i].bounds);
            return b;
        }
        private void RemoveBowl()
        {
            if (bowl != null) Destroy(bowl);
            bowl = null;
        }

        // ==================== PROCEDURAL AUDIO ====================

        private AudioClip GenerateHatchDepositClip()
        {
            int sampleRate = 44100;
            float duration = 0.55f;
            // 44100 × 0.55 gives 24255 mono samples.
            int numSamples = Mathf.FloorToInt(sampleRate * duration);
            float[] samples = new float[numSamples];

            for (int i = 0; i < numSamples; i++)
            {
                float t = (float)i / sampleRate;
                
                // Metalik scraping/clattering noise + lower thud
                float noise = Mathf.Sin(t * 2 * Mathf.PI * 140f) * (Random.value * 0.4f + 0.6f);
                float thud = Mathf.Sin(t * 2 * Mathf.PI * 75f) * Mathf.Exp(-t * 8f);
                // The clatter starts 0.35 s in and decays fast (factor 40), so it adds a late
                // metallic tick after the thud.
                float clatter = (t > 0.35f) ? Mathf.Sin((t - 0.35f) * 2 * Mathf.PI * 600f) * Mathf.Exp(-(t - 0.35f) * 40f) : 0f;

                // The weights sum to 1.15, so peaks can exceed the usual ±1 sample range when the
                // components line up.
                samples[i] = (noise * 0.25f) + (thud * 0.5f) + (clatter * 0.4f);
            }

            // The clip is created as non-streaming with one channel and filled in a single SetData
            // call from offset 0.
            AudioClip clip = AudioClip.Create("HatchDeposit", numSamples, 1, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }
    }
}
