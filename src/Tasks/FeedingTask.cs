/*
 * Runs the timed cell-feeding job and drives a visual and audible alert while it is active.
 * FeedingTask keeps the registered cells and the set of fed ones. Starting it refills food
 * rations, each accepted DepositFood marks one cell, and feeding the last cell completes the task
 * through TaskBase. FeedingTaskBeacon is created next to a named anchor light after scene loads
 * and subscribes to TaskManager once that exists. It blinks and chimes when a FeedingTask start is
 * relayed, and stops on its resolution or after a fixed time.
 */
using System;
using System.Collections.Generic;
using Project.Inventory;
using Project.Interaction;
using UnityEngine;

namespace Project.Tasks
{
    /// <summary>
    /// Hücre besleme görevi. TaskManager.TriggerFeedingTask ile başlar; sahnede kayıtlı
    /// her CellFeedingSlot için bir porsiyon gerekir. Süre dolmadan tüm hücreler beslenirse
    /// task Completed olur; süre dolarsa TaskBase.FailTask ile hata sayacı artar.
    /// </summary>
    [DisallowMultipleComponent]
    public class FeedingTask : TaskBase
    {
        [Header("Feeding Configuration")]
        [Tooltip("Oyun içi dakika cinsinden besleme tamamlama süresi.")]
        [SerializeField] private int defaultDurationMinutes = 60;

        /// <summary>
        /// cells is the full roster and fedCells holds the cells fed in the current run. A cell is
        /// fed at most once per run because DepositFood rejects cells already in the set.
        /// </summary>
        private readonly List<CellFeedingSlot> cells = new List<CellFeedingSlot>();
        private readonly HashSet<CellFeedingSlot> fedCells = new HashSet<CellFeedingSlot>();

        /// <summary>Bir hücreye yem verildi (beslenen hücre sayısı, toplam hücre).</summary>
        public event Action<CellFeedingSlot, int, int> OnCellFed;

        public int DefaultDurationMinutes => defaultDurationMinutes;
        public int CellCount => cells.Count;
        public int FedCount => fedCells.Count;

        /// <summary>
        /// Registration is allowed while a run is active, which raises the number of deposits that
        /// run needs before it completes.
        /// </summary>
        public void RegisterCell(CellFeedingSlot cell)
        {
            if (cell != null && !cells.Contains(cell))
            {
                cells.Add(cell);
            }
        }

        public void UnregisterCell(CellFeedingSlot cell)
        {
            cells.Remove(cell);
            fedCells.Remove(cell);
        }

        public bool IsCellFed(CellFeedingSlot cell)
        {
            return fedCells.Contains(cell);
        }

        /// <summary>Henüz beslenmemiş hücre listesi.</summary>
        public List<CellFeedingSlot> GetUnfedCells()
        {
            // Returns a new list in registration order, so callers may change it without touching
            // the roster.
            return cells.FindAll(cell => !fedCells.Contains(cell));
        }

        /// <summary>Görevi varsayılan süreyle başlatır.</summary>
        public void TriggerFeedingTask()
        {
            StartTask(defaultDurationMinutes);
        }

        public override void StartTask(int durationInMinutes)
        {
            // Checked here as well as in the base class so that calling this on a running task
            // does not clear fedCells and wipe its progress.
            if (IsActive)
            {
                return;
            }

            // With no registered cells the task is not started at all: there is no state change,
            // no deadline and no OnTaskStarted.
            if (cells.Count == 0)
            {
                return;
            }

            fedCells.Clear();

            // Bir porsiyon = bir hücre; envanterdeki porsiyonları günün kotasına geri getir.
            if (ItemUsageManager.Instance != null)
            {
                var usageManager = ItemUsageManager.Instance;
                // The refill happens before base.StartTask raises OnTaskStarted, so listeners
                // already see the full ration count.
                usageManager.SetFoodRations(usageManager.MaxFoodRations);

                // This is only a warning. With 3 rations and 4 cells the run still starts, though
                // the rations alone do not cover every cell.
                if (usageManager.MaxFoodRations < cells.Count)
                {
                    Debug.LogWarning($"[FeedingTask] Kolide {usageManager.MaxFoodRations} porsiyon var ama {cells.Count} hücre kayıtlı; ItemUsageManager.maxFoodRations artırılmalı.");
                }
            }

            base.StartTask(durationInMinutes);
        }

        /// <summary>
        /// CellFeedingSlot'tan çağrılır (oyuncu hücreye yem bıraktığında).
        /// Task aktif değilse veya hücre zaten beslendiyse false döner.
        /// </summary>
        public bool DepositFood(CellFeedingSlot cell)
        {
            if (!IsActive || cell == null || fedCells.Contains(cell))
            {
                return false;
            }

            fedCells.Add(cell);
            // Raised after the add, so the count includes this cell. With 3 cells, the second
            // deposit reports (cell, 2, 3).
            OnCellFed?.Invoke(cell, fedCells.Count, cells.Count);

            // DepositFood does not require the cell to be in the roster, so any distinct cell
            // counts toward this total. CompleteTask then unsubscribes from the clock and raises
            // OnTaskCompleted.
            if (fedCells.Count >= cells.Count)
            {
                CompleteTask();
            }

            return true;
        }

        public override void ResetForNewDay()
        {
            // base.ResetForNewDay raises OnTaskReset before this clear, so a listener reading
            // FedCount at that moment still sees the previous run's value.
            base.ResetForNewDay();
            fedCells.Clear();
        }
    }

    /// <summary>
    /// Monitör bankının yanındaki sarı bakım ikazı (Light_MonitorGlow yakını):
    /// besleme görevi başlayınca yavaşça yanıp sönen sarı bir ışık + kısa zil sesi
    /// ile oyuncuya "hücreleri besleme vakti" uyarısı verir.
    ///
    /// Sahneye el ile obje eklemek yerine sahne yüklenince kendini kurar
    /// (RuntimeInitializeOnLoadMethod) — böylece bu scripte referansı olmayan sahneler
    /// de aynı uyarıyı alır. Işık, anchor objesinin yanında ayrı bir obje olarak yaratılır.
    /// </summary>
    [DisallowMultipleComponent]
    public class FeedingTaskBeacon : MonoBehaviour
    {
        /// <summary>
        /// The anchor is looked up by this exact GameObject name. A scene without an active object
        /// of that name gets no beacon.
        /// </summary>
        const string AnchorLightName = "Light_MonitorGlow";
        const string BeaconName = "Light_FeedingAlert";

        [SerializeField] Color color = new Color(1f, 0.78f, 0.12f);
        [SerializeField] float peakIntensity = 2.2f;
        [SerializeField] float range = 2.6f;

        [Tooltip("Yanıp sönmenin süresi (gerçek saniye). Görev bundan önce biterse ışık söner.")]
        [SerializeField] float blinkSeconds = 18f;

        [Tooltip("Saniyedeki yanıp sönme sayısı.")]
        [SerializeField] float blinksPerSecond = 1.6f;

        [Range(0f, 1f)]
        [SerializeField] float chimeVolume = 0.55f;

        Light beaconLight;
        AudioSource audioSource;
        AudioClip chimeClip;

        /// <summary>
        /// HandleTaskStarted sets this to 0, and Update counts it up until blinkSeconds.
        /// </summary>
        float blinkTimer = -1f; // <0 → boşta
        TaskManager subscribedManager;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Bootstrap()
        {
            // Domain reload kapatılmış olsa da (Enter Play Mode Options) tek abonelik garanti.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= HandleSceneLoaded;
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += HandleSceneLoaded;
            // Install is also called directly here, because AfterSceneLoad runs after the first
            // scene has already loaded. Later loads go through HandleSceneLoaded.
            Install();
        }

        static void HandleSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
        {
            Install();
        }

        static void Install()
        {
            // If any beacon already exists in the loaded scenes, nothing is created, so repeated
            // or additive scene loads do not stack beacons.
            if (FindAnyObjectByType<FeedingTaskBeacon>() != null)
            {
                return;
            }

            var anchor = GameObject.Find(AnchorLightName);
            if (anchor == null)
            {
                return; // Monitör bankı olmayan sahnelerde sessizce atla
            }

            var beaconObject = new GameObject(BeaconName);
            // Parented to the anchor's parent so it sits beside the light. The position is then
            // set in world space, 0.18 units up and 0.15 along the anchor's right axis.
            beaconObject.transform.SetParent(anchor.transform.parent, false);
            beaconObject.transform.position = anchor.transform.position
                + Vector3.up * 0.18f
                + anchor.transform.right * 0.15f;
            // Adding the component runs its Awake at once, which builds the light, the audio
            // source and the chime.
            beaconObject.AddComponent<FeedingTaskBeacon>();
        }

        void Awake()
        {
            beaconLight = gameObject.AddComponent<Light>();
            beaconLight.type = LightType.Point;
            beaconLight.color = color;
            beaconLight.range = range;
            beaconLight.intensity = 0f;
            beaconLight.shadows = LightShadows.None;
            beaconLight.enabled = false;

            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            // The chime is mostly 2D, with some positional falloff between 3 and 40 units.
            audioSource.spatialBlend = 0.35f;
            audioSource.minDistance = 3f;
            audioSource.maxDistance = 40f;

            chimeClip = CreateChime();
        }

        void OnDestroy()
        {
            Unsubscribe();
        }

        void Update()
        {
            // TaskManager sahnede daha sonra da doğabilir — hazır olunca abone ol.
            if (subscribedManager == null && TaskManager.Instance != null)
            {
                // Subscribed once. If the manager is later destroyed, the reference reads as null
                // and the next Update subscribes to the new instance.
                subscribedManager = TaskManager.Instance;
                subscribedManager.OnTaskStarted += HandleTaskStarted;
                subscribedManager.OnTaskResolved += HandleTaskResolved;
            }

            if (blinkTimer < 0f)
            {
                return;
            }

            blinkTimer += Time.deltaTime;
            // The timer accumulates Time.deltaTime, so with defaults the light stops 18 seconds
            // after the start unless the task resolves first.
            if (blinkTimer >= blinkSeconds)
            {
                StopBlink();
                return;
            }

            float phase = Mathf.Sin(blinkTimer * blinksPerSecond * Mathf.PI * 2f);
            // The sine is remapped so that phase -0.2 is dark and 0.4 is full. For example, phase
            // 0.1 gives InverseLerp 0.5, SmoothStep 0.5 and intensity 1.1 with the peak at 2.2. In
            // each cycle of about 0.625 s, the light stays lit longer than it stays dark.
            float lit = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(-0.2f, 0.4f, phase));
            beaconLight.intensity = peakIntensity * lit;
        }

        void HandleTaskStarted(TaskBase task)
        {
            if (!(task is FeedingTask))
            {
                return;
            }

            // A second feeding start resets the timer to 0 and plays the chime again.
            blinkTimer = 0f;
            beaconLight.enabled = true;

            if (chimeClip != null)
            {
                audioSource.PlayOneShot(chimeClip, chimeVolume);
            }
        }

        void HandleTaskResolved(TaskBase task)
        {
            if (!(task is FeedingTask))
            {
                return;
            }

            // Completion and failure both arrive here through TaskManager's single resolved event.
            StopBlink();
        }

        void StopBlink()
        {
            blinkTimer = -1f;
            beaconLight.intensity = 0f;
            beaconLight.enabled = false;
        }

        void Unsubscribe()
        {
            if (subscribedManager == null)
            {
                return;
            }

            subscribedManager.OnTaskStarted -= HandleTaskStarted;
            subscribedManager.OnTaskResolved -= HandleTaskResolved;
            subscribedManager = null;
        }

        /// <summary>Yumuşak çift nota (A5 + F5) + hafif attack: "bakım ikazı, dikkat" tınısı.</summary>
        static AudioClip CreateChime()
        {
            const float Seconds = 0.55f;
            int samples = Mathf.FloorToInt(44100f * Seconds);
            // Holds two notes of 24255 samples each. Note n is written at offset n*samples, so in
            // this one-channel clip the second note plays after the first rather than with it.
            var data = new float[samples * 2];
            float[] freqs = { 880f, 698.46f };

            for (int n = 0; n < freqs.Length; n++)
            {
                for (int i = 0; i < samples; i++)
                {
                    float t = i / 44100f;
                    // The attack ramps from 0 to 1 in about 8 ms (1/120 s). The decay exp(-4.5t)
                    // leaves about 8% of the level at 0.55 s.
                    float attack = Mathf.Min(1f, t * 120f);
                    float decay = Mathf.Exp(-t * 4.5f);
                    // Fundamental plus second and third harmonics, weighted 0.7, 0.2 and 0.08. The
                    // sum is scaled by 0.5 below, which keeps peaks under 0.5.
                    float tone = Mathf.Sin(2f * Mathf.PI * freqs[n] * t) * 0.7f
                                 + Mathf.Sin(2f * Mathf.PI * freqs[n] * 2f * t) * 0.2f
                                 + Mathf.Sin(2f * Mathf.PI * freqs[n] * 3f * t) * 0.08f;
                    data[n * samples + i] = tone * attack * decay * 0.5f;
                }
            }

            // data.Length at 44100 Hz mono is 48510 samples, about 1.1 seconds of audio.
            var clip = AudioClip.Create("FeedingChime", data.Length, 1, 44100, false);
            clip.SetData(data, 0);
            return clip;
        }
    }
}
