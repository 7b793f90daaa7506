/*
 * Lets the player repair an active generator task by holding interact. The hold length shrinks
 * with the RepairTraining upgrade tier, the prompt draws a text progress bar fed by
 * OnHoldProgress, and a finished hold spends one tool use before calling
 * GeneratorTask.RepairGenerator. A status light shows red while the task is active and green
 * otherwise, refreshed whenever the task starts, completes or fails. If a
 * GeneratorModelInteraction exists in the scene, the panel hides its own renderers and colliders
 * and is reached only through that model.
 */
using Project.Core;
using Project.Data;
using Project.Inventory;
using Project.Tasks;
using UnityEngine;

namespace Project.Interaction
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Collider))]
    public class GeneratorPanel : MonoBehaviour, IHoldInteractable
    {
        [Header("Task Reference")]
        [SerializeField] private GeneratorTask generatorTask;

        [Header("Visual Feedback")]
        [Tooltip("Jeneratorun calisma durumunu belirten panel isigi.")]
        [SerializeField] private Renderer statusLightRenderer;
        [SerializeField] private Color normalColor = Color.green;
        [SerializeField] private Color failureColor = Color.red;

        [Header("Repair")]
        [Tooltip("Tamir için E'nin basılı tutulması gereken süre (saniye). GDD: tamir hızı yükseltmesi bunu kısaltır.")]
        [SerializeField] private float repairSeconds = 4f;

        [Header("Audio Feedback")]
        [SerializeField] private float audioVolume = 0.9f;

        private AudioSource audioSource;
        private AudioClip repairAudioClip;

        /// <summary>
        /// An active task means repair is pending; with no task, or an idle one, nothing here can
        /// be used.
        /// </summary>
        public bool CanInteract => generatorTask != null && generatorTask.IsActive;

        public float HoldDuration
        {
            get
            {
                int level = UpgradeManager.Instance != null ? UpgradeManager.Instance.TierOf("RepairTraining") : 0;
                // Each tier removes a quarter of the base time: with 4 s, tier 1 gives 3 s, tier 2
                // gives 2 s and tier 4 gives 0.
                return repairSeconds * (1f - 0.25f * level);
            }
        }

        /// <summary>
        /// Last hold fraction reported by the interactor, read only by GetInteractionPrompt to draw
        /// the bar.
        /// </summary>
        private float repairProgress;

        public void OnHoldProgress(float progress01)
        {
            repairProgress = progress01;
        }

        private void Awake()
        {
            SetupAudio();
        }

        private void Start()
        {
            if (generatorTask == null)
            {
                generatorTask = FindFirstObjectByType<GeneratorTask>();
            }

            UpdateVisualFeedback();
            HideConsoleIfModelExists();

            if (generatorTask != null)
            {
                // Subscribed in Start and removed in OnDestroy, so a task found by the scene
                // search above also gets the handlers.
                generatorTask.OnTaskStarted += HandleTaskStateChanged;
                generatorTask.OnTaskCompleted += HandleTaskStateChanged;
                generatorTask.OnTaskFailed += HandleTaskStateChanged;
            }
        }

        /// <summary>Sahnede jeneratör modeli varsa yedek panel görünümü gizlenir.</summary>
        private void HideConsoleIfModelExists()
        {
            // GetComponentsInChildren includes this object, so the panel's own collider is
            // disabled too and raycasts reach the model instead.
            if (FindAnyObjectByType<GeneratorModelInteraction>() == null)
            {
                return;
            }

            foreach (Renderer rend in GetComponentsInChildren<Renderer>())
            {
                rend.enabled = false;
            }

            foreach (Collider col in GetComponentsInChildren<Collider>())
            {
                col.enabled = false;
            }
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
            audioSource.maxDistance = 15f;

            repairAudioClip = GenerateGeneratorRepairClip();
        }

        private void OnDestroy()
        {
            if (generatorTask != null)
            {
                generatorTask.OnTaskStarted -= HandleTaskStateChanged;
                generatorTask.OnTaskCompleted -= HandleTaskStateChanged;
                generatorTask.OnTaskFailed -= HandleTaskStateChanged;
            }
        }

        private void HandleTaskStateChanged(TaskBase task)
        {
            UpdateVisualFeedback();
        }

        public string GetInteractionPrompt()
        {
            if (generatorTask == null || !generatorTask.IsActive)
            {
                return string.Empty;
            }

            // Checked before progress, so a player without the tool sees the requirement instead
            // of a bar.
            if (InventoryManager.Instance == null || !InventoryManager.Instance.HasItem(ItemType.GeneratorTool))
            {
                return $"<color=#ff5555>Generator tool required (booth rack)</color> [Due: {generatorTask.FormattedDeadline}]";
            }

            if (repairProgress > 0f)
            {
                // 12-slot bar: at progress 0.5, pct is 50 and filled is 6, giving [######------]
                // 50%.
                int pct = Mathf.RoundToInt(repairProgress * 100f);
                int filled = Mathf.RoundToInt(repairProgress * 12f);
                string bar = new string('#', filled) + new string('-', 12 - filled);
                return $"Repairing... [{bar}] {pct}%";
            }

            // With no ItemUsageManager the counts show as 0/0.
            int usesLeft = ItemUsageManager.Instance != null ? ItemUsageManager.Instance.ToolUsesRemaining : 0;
            int maxUses = ItemUsageManager.Instance != null ? ItemUsageManager.Instance.MaxToolUses : 0;
            return $"Hold E - Repair Generator [Tool: {usesLeft}/{maxUses} | Due: {generatorTask.FormattedDeadline}]";
        }

        public void Interact(GameObject interactor)
        {
            if (!CanInteract) return;
            if (InventoryManager.Instance == null) return;

            if (!InventoryManager.Instance.HasItem(ItemType.GeneratorTool))
            {
                Debug.LogWarning("[GENERATOR PANEL] Jenerator tamir edilemez! Envanterde GeneratorEquipment alet cantasi yok.");
                return;
            }

            // With an ItemUsageManager one use of the tool is spent; without one, the whole tool
            // item is removed from the inventory. Either way, the repair happens only if that
            // succeeds.
            bool toolSpent = ItemUsageManager.Instance != null
                ? ItemUsageManager.Instance.TryConsumeToolUse()
                : InventoryManager.Instance.RemoveItemByType(ItemType.GeneratorTool);

            if (toolSpent)
            {
                if (audioSource != null && repairAudioClip != null)
                {
                    audioSource.PlayOneShot(repairAudioClip, audioVolume);
                }

                generatorTask.RepairGenerator();
                UpdateVisualFeedback();
                int toolUsesLeft = ItemUsageManager.Instance != null ? ItemUsageManager.Instance.ToolUsesRemaining : 0;
                Debug.Log($"<color=#55ff55>[GENERATOR PANEL] Jenerator tamir edildi. (Alet Kalan Kullanim: {toolUsesLeft}/3)</color>");
            }
        }

        private void UpdateVisualFeedback()
        {
            if (statusLightRenderer == null) return;

            // Red while the task is active, meaning repair is pending; green when there is no task
            // or it is idle.
            bool isFailing = generatorTask != null && generatorTask.IsActive;
            statusLightRenderer.material.color = isFailing ? failureColor : normalColor;
        }

        private AudioClip GenerateGeneratorRepairClip()
        {
            int sampleRate = 44100;
            float duration = 0.85f;
            // About 37,500 samples. In the phases below, spark noise runs until 0.45 s while the
            // hum starts at 0.4 s, so the two overlap for 0.05 s.
            int samples = Mathf.FloorToInt(sampleRate * duration);
            float[] data = new float[samples];

            for (int i = 0; i < samples; i++)
            {
                float t = (float)i / sampleRate;
                
                // Metallic tool scrape / sparking attack click (t < 0.25s)
                float scrape = t < 0.25f ? Mathf.Sin(Mathf.PI * 2f * 800f * t) * (UnityEngine.Random.value * 0.4f) : 0f;

                // Electric spark crackle noise (0.25s < t < 0.45s)
                float spark = t >= 0.25f && t < 0.45f ? (UnityEngine.Random.value * 2f - 1f) * 0.5f : 0f;

                // Ignition startup ramping up and settling hum (t >= 0.4s)
                float generatorHum = t >= 0.4f ? Mathf.Sin(Mathf.PI * 2f * (60f + (t - 0.4f) * 40f) * t) * 0.6f : 0f;

                // The hum's phase is (60 + 40(t − 0.4))·t cycles, so its instantaneous pitch is 44
                // + 80t Hz, rising from about 76 Hz at 0.4 s to about 112 Hz at the end of the
                // clip.
                data[i] = (scrape * 0.5f) + (spark * 0.4f) + (generatorHum * 0.6f);
            }

            AudioClip clip = AudioClip.Create("GeneratorRepair", samples, 1, sampleRate, false);
            clip.SetData(data, 0);
            return clip;
        }
    }
}
