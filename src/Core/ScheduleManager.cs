/*
 * Runs a shift's timed events. When a shift starts it picks the day's DailyScheduleSO, first from
 * the inspector list and then from any loaded asset. ShiftPlanGenerator may replace that schedule
 * and supply a roster; otherwise the personnel database is chosen by asset name, and either
 * database is pushed to the checkpoint and the security terminal. Each TimeManager minute, due
 * entries are marked triggered and dispatched: tasks and creature encounters run at once, while
 * NPC arrivals wait in a FIFO queue. Update releases that queue one NPC per frame, only when the
 * checkpoint can take someone, and sets prefab, card, scientist and skinwalker state before
 * assignment.
 */
using System;
using System.Collections.Generic;
using Project.Checkpoint;
using Project.Creature;
using Project.Data;
using Project.Interaction;
using Project.NPC;
using Project.Scientist;
using Project.Skinwalker;
using Project.Tasks;
using UnityEngine;

namespace Project.Core
{
    /// <summary>
    /// Only one instance survives: Awake destroys any later copy, and other code reaches the
    /// survivor through the static Instance.
    /// </summary>
    [DisallowMultipleComponent]
    public class ScheduleManager : MonoBehaviour
    {
        /// <summary>
        /// Looked up by each schedule's DayNumber. List.Find returns the first match, so with
        /// duplicate day numbers the earlier entry wins, and null slots are skipped.
        /// </summary>
        [Header("Schedule Database")]
        [Tooltip("Campaign günlerine ait DailyScheduleSO listesi. Build'de bulunabilmesi için her gün buraya atanmalı.")]
        [SerializeField] private List<DailyScheduleSO> dailySchedules = new List<DailyScheduleSO>();

        /// <summary>
        /// Matched by the asset's name suffix, not by a day field (see FindDatabaseForDay), so
        /// renaming an asset can stop it from being found.
        /// </summary>
        [Tooltip("Günlük personel veritabanları. Asset adı 'Day{N}' ile bitmeli (örn. PersonnelDatabase_Day2).")]
        [SerializeField] private List<PersonnelDatabaseSO> personnelDatabases = new List<PersonnelDatabaseSO>();

        [Header("NPC Spawning Setup")]
        [SerializeField] private GameObject normalNPCPrefab;
        /// <summary>
        /// For Scientist entries this prefab is used only when SwapsAtExit is false.
        /// </summary>
        [SerializeField] private GameObject scientistNPCPrefab;
        /// <summary>
        /// Spawned for Scientist entries that swap at exit and for SkinwalkerDisguised entries that
        /// carry ScientistData.
        /// </summary>
        [SerializeField] private GameObject skinwalkerNPCPrefab;
        [Tooltip("Personelin tesise giriş yapacağı çıkış kapısı veya başlangıç noktası.")]
        [SerializeField] private Transform npcSpawnPoint;

        [Header("Creature Spawning Setup (Optional)")]
        [SerializeField] private GameObject creaturePrefab;
        [SerializeField] private Transform creatureDirectSpawnPoint;

        /// <summary>
        /// Shown in the inspector. Every LoadScheduleForDay overwrites it, and it is set to null
        /// when the shift ends, which stops minute processing.
        /// </summary>
        [Header("Runtime State")]
        [SerializeField] private DailyScheduleSO activeSchedule;
        public static ScheduleManager Instance { get; private set; }
        /// <summary>
        /// Raised after an entry is dispatched, once per entry. For arrivals that is when the NPC
        /// is queued, not when it spawns, and DebugSummonNextArrival does not raise it.
        /// </summary>
        public event Action<ScheduleEntry> OnScheduleEventTriggered;

        private TimeManager timeManager;
        private DayManager dayManager;
        private CheckpointManager checkpointManager;
        /// <summary>
        /// Arrivals whose time has come but which have not spawned yet, kept in trigger order.
        /// </summary>
        private readonly Queue<ScheduleEntry> pendingNPCQueue = new Queue<ScheduleEntry>();

        public DailyScheduleSO ActiveSchedule => activeSchedule;
        public int QueuedNPCCount => pendingNPCQueue.Count;

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                // Destroys the whole GameObject, so other components on a duplicate manager object
                // go with it.
                Destroy(gameObject);
                return;
            }

            Instance = this;
        }

        private void Start()
        {
            // Resolved in Start, after the scene's Awake calls, so static Instance properties are
            // usually set; failing that, the first matching object in the scene is used.
            timeManager = TimeManager.Instance != null ? TimeManager.Instance : FindFirstObjectByType<TimeManager>();
            dayManager = FindFirstObjectByType<DayManager>();
            checkpointManager = CheckpointManager.Instance != null ? CheckpointManager.Instance : FindFirstObjectByType<CheckpointManager>();

            BindSystemEvents();

            // If the shift was already running when this component started, its OnShiftStarted
            // event has already been missed, so the schedule is loaded here directly.
            if (dayManager != null && dayManager.IsShiftActive)
            {
                LoadScheduleForDay(dayManager.CurrentDay);
            }
        }

        private void OnDestroy()
        {
            // Detaches from managers that may outlive this one, so they do not keep calling into a
            // destroyed object.
            UnbindSystemEvents();
        }

        private void Update()
        {
            // Polled every frame because booth availability is read from the checkpoint's state,
            // not signalled by an event; at most one NPC spawns per frame.
            ProcessPendingNPCQueue();
        }

        private void BindSystemEvents()
        {
            if (dayManager != null)
            {
                dayManager.OnShiftStarted += HandleShiftStarted;
                dayManager.OnShiftEnded += HandleShiftEnded;
            }

            if (timeManager != null)
            {
                timeManager.OnMinuteChanged += HandleMinuteChanged;
            }
        }

        private void UnbindSystemEvents()
        {
            if (dayManager != null)
            {
                dayManager.OnShiftStarted -= HandleShiftStarted;
                dayManager.OnShiftEnded -= HandleShiftEnded;
            }

            if (timeManager != null)
            {
                timeManager.OnMinuteChanged -= HandleMinuteChanged;
            }
        }

        private void HandleShiftStarted(int dayNumber)
        {
            LoadScheduleForDay(dayNumber);
        }

        private void HandleShiftEnded(int dayNumber)
        {
            // Arrivals that were due but not yet spawned are dropped; they keep their triggered
            // flag in the schedule asset.
            pendingNPCQueue.Clear();
            activeSchedule = null;
        }

        public void LoadScheduleForDay(int dayNumber)
        {
            activeSchedule = dailySchedules.Find(s => s != null && s.DayNumber == dayNumber);

            // Asset inspector'da atanmadıysa bellekten arama yap.
            if (activeSchedule == null)
            {
                DailyScheduleSO[] allAssets = Resources.FindObjectsOfTypeAll<DailyScheduleSO>();
                for (int i = 0; i < allAssets.Length; i++)
                {
                    if (allAssets[i] != null && allAssets[i].DayNumber == dayNumber)
                    {
                        activeSchedule = allAssets[i];
                        Debug.LogWarning($"[SCHEDULE MANAGER] Day {dayNumber} programi dailySchedules listesinde yok, bellekten bulundu ({allAssets[i].name}). Build'de calismaz; listeye ekleyin.");
                        break;
                    }
                }
            }

            // Build receives whatever was found, possibly null. A non-null plan replaces both the
            // schedule and the database, and the name-based database lookup below is then skipped.
            ShiftPlanGenerator.DayPlan generated = ShiftPlanGenerator.Build(dayNumber, activeSchedule);
            bool usedGeneratedRoster = generated != null;
            if (usedGeneratedRoster)
            {
                activeSchedule = generated.Schedule;
                ApplyPersonnelDatabase(generated.Database, dayNumber);
            }

            if (activeSchedule != null)
            {
                // Runs on every successful load, whether the schedule came from the list, from
                // memory or from the generator.
                activeSchedule.ResetSchedule();
                Debug.Log($"<color=#55ff55>[SCHEDULE MANAGER]</color> Day {dayNumber} programi yuklendi. Toplam {activeSchedule.Entries.Count} olay planlandi.");
            }
            else
            {
                Debug.LogWarning($"[SCHEDULE MANAGER] Day {dayNumber} icin DailyScheduleSO bulunamadi!");
            }

            // Runs even when no schedule was found, so a day can still get its personnel database.
            if (!usedGeneratedRoster)
            {
                UpdatePersonnelDatabasesForDay(dayNumber);
            }
        }

        /// <summary>
        /// Sends one database to both the checkpoint and the terminal. checkpointManager is fetched
        /// again here because Start may have found none.
        /// </summary>
        private void ApplyPersonnelDatabase(PersonnelDatabaseSO database, int dayNumber)
        {
            if (checkpointManager == null)
            {
                checkpointManager = CheckpointManager.Instance;
            }
            if (checkpointManager != null)
            {
                checkpointManager.SetDatabase(database);
            }

            // Prefers the terminal's static ActiveTerminal and falls back to a scene search.
            SecurityTerminal terminal = SecurityTerminal.ActiveTerminal ?? FindFirstObjectByType<SecurityTerminal>();
            if (terminal != null)
            {
                terminal.SetDatabase(database);
            }

            Debug.Log($"<color=#55ff55>[SCHEDULE MANAGER]</color> Day {dayNumber} roster generated ({database.AuthorizedPersonnel.Count} staff).");
        }

        private void UpdatePersonnelDatabasesForDay(int dayNumber)
        {
            // Tries the inspector list first, then every loaded asset. If neither matches, the
            // checkpoint and terminal keep whatever database they already had.
            PersonnelDatabaseSO targetDatabase = FindDatabaseForDay(personnelDatabases, dayNumber);
            if (targetDatabase == null)
            {
                PersonnelDatabaseSO[] allDatabases = Resources.FindObjectsOfTypeAll<PersonnelDatabaseSO>();
                targetDatabase = FindDatabaseForDay(allDatabases, dayNumber);
                if (targetDatabase != null)
                {
                    Debug.LogWarning($"[SCHEDULE MANAGER] Day {dayNumber} veritabani personnelDatabases listesinde yok, bellekten bulundu ({targetDatabase.name}). Build'de calismaz; listeye ekleyin.");
                }
            }

            if (targetDatabase != null)
            {
                if (checkpointManager == null)
                {
                    checkpointManager = CheckpointManager.Instance;
                }
                if (checkpointManager != null)
                {
                    checkpointManager.SetDatabase(targetDatabase);
                }

                SecurityTerminal terminal = SecurityTerminal.ActiveTerminal ?? FindFirstObjectByType<SecurityTerminal>();
                if (terminal != null)
                {
                    terminal.SetDatabase(targetDatabase);
                }

                Debug.Log($"<color=#55ff55>[SCHEDULE MANAGER]</color> Day {dayNumber} Personnel Database ({targetDatabase.name}) atandi.");
            }
        }

        /// <summary>
        /// Returns the first database whose name ends with "Day{N}" or "Day {N}", in enumeration
        /// order, using a case-sensitive comparison. For day 2, "PersonnelDatabase_Day2" and
        /// "Personnel Day 2" both match, while "PersonnelDatabase_Day12" does not, because its last
        /// four characters are "ay12". A null collection or no match gives null.
        /// </summary>
        private static PersonnelDatabaseSO FindDatabaseForDay(IEnumerable<PersonnelDatabaseSO> databases, int dayNumber)
        {
            if (databases == null)
            {
                return null;
            }
            foreach (PersonnelDatabaseSO db in databases)
            {
                if (db != null && (db.name.EndsWith($"Day{dayNumber}") || db.name.EndsWith($"Day {dayNumber}")))
                {
                    return db;
                }
            }
            return null;
        }


        /// <summary>
        /// Due entries are chosen from the TimeManager's elapsed shift minutes, not from the hour
        /// and minute passed in.
        /// </summary>
        private void HandleMinuteChanged(int currentHour, int currentMinute)
        {
            if (activeSchedule == null || timeManager == null) return;

            var pendingEntries = activeSchedule.GetPendingEntries(timeManager.ElapsedMinutes, timeManager.ToShiftMinutes);

            foreach (var entry in pendingEntries)
            {
                // The flag is set before dispatch. DebugSummonNextArrival skips flagged entries,
                // so an arrival fired here cannot be summoned a second time.
                entry.hasTriggered = true;
                ExecuteScheduleEntry(entry);
                OnScheduleEventTriggered?.Invoke(entry);
            }
        }

        // --- ŞABLON ÇAĞRILARI ---
        private void ExecuteScheduleEntry(ScheduleEntry entry)
        {
            Debug.Log($"<color=#55ffff>[SCHEDULE TRIGGER]</color> Saat {entry.FormattedTime} olayı başladı: {entry.EventType}");

            // Event types without a case here do nothing, but OnScheduleEventTriggered is still
            // raised for them.
            switch (entry.EventType)
            {
                case ScheduleEventType.NPCArrival:
                    pendingNPCQueue.Enqueue(entry);
                    break;

                case ScheduleEventType.FacilityTask:
                    ExecuteTaskEvent(entry);
                    break;

                case ScheduleEventType.CreatureEncounter:
                    ExecuteEncounterEvent(entry);
                    break;
            }
        }

        /// <summary>
        /// Manuel personel çağrısı: zaman akmıyor olsa bile
        /// programdaki bir sonraki arrival'ı anında kuyruğa ekler.
        /// </summary>
        public bool DebugSummonNextArrival()
        {
            // Picks the untriggered arrival with the lowest shift minute, so ordering follows the
            // TimeManager's ToShiftMinutes mapping rather than raw clock hours. The strict
            // less-than keeps the earlier list entry on a tie. Returns false when there is no
            // schedule, no TimeManager or no arrival left.
            if (activeSchedule == null || timeManager == null) return false;

            ScheduleEntry nextArrival = null;
            int nextShiftMinutes = int.MaxValue;
            foreach (var entry in activeSchedule.Entries)
            {
                if (entry == null || entry.hasTriggered || entry.EventType != ScheduleEventType.NPCArrival) continue;
                int shiftMinutes = timeManager.ToShiftMinutes(entry.TriggerHour, entry.TriggerMinute);
                if (shiftMinutes < nextShiftMinutes)
                {
                    nextShiftMinutes = shiftMinutes;
                    nextArrival = entry;
                }
            }

            if (nextArrival == null) return false;

            // Marked triggered here so that the minute handler does not queue the same entry again
            // later.
            nextArrival.hasTriggered = true;
            pendingNPCQueue.Enqueue(nextArrival);
            return true;
        }

        private void ProcessPendingNPCQueue()
        {
            if (pendingNPCQueue.Count == 0)
            {
                return;
            }

            // If no checkpoint exists yet, queued entries simply wait for a later frame.
            if (checkpointManager == null)
            {
                checkpointManager = CheckpointManager.Instance;
                if (checkpointManager == null)
                {
                    return;
                }
            }

            // An NPC is released when the booth is fully idle and the checkpoint queue is empty,
            // or whenever CanQueueAnotherNPC is true. For example, with the booth occupied but
            // CanQueueAnotherNPC true, one spawns. With the booth free, one NPC queued and
            // CanQueueAnotherNPC false, the entry waits.
            bool boothFree = !checkpointManager.HasNPCAtBooth && !checkpointManager.IsProcessingDecision
                             && checkpointManager.CurrentNPC == null;
            if (!(boothFree && checkpointManager.QueueCount == 0) && !checkpointManager.CanQueueAnotherNPC)
            {
                return;
            }

            // Dequeued before spawning, so an entry whose spawn stops early (missing prefab, spawn
            // point or NPCController) is not retried.
            ScheduleEntry entry = pendingNPCQueue.Dequeue();
            SpawnAndAssignNPC(entry);
        }

        private void SpawnAndAssignNPC(ScheduleEntry entry)
        {
            GameObject prefabToSpawn;
            // Example: a Scientist entry with SwapsAtExit gets the skinwalker prefab, while a
            // SkinwalkerDisguised entry without ScientistData gets the normal prefab. Every other
            // type uses the normal prefab.
            switch (entry.NPCType)
            {
                case ScheduleNPCType.Scientist:
                    prefabToSpawn = entry.SwapsAtExit ? skinwalkerNPCPrefab : scientistNPCPrefab;
                    break;
                case ScheduleNPCType.SkinwalkerDisguised:
                    prefabToSpawn = entry.ScientistData != null ? skinwalkerNPCPrefab : normalNPCPrefab;
                    break;
                default:
                    prefabToSpawn = normalNPCPrefab;
                    break;
            }

            if (prefabToSpawn == null || npcSpawnPoint == null)
            {
                Debug.LogError("[SCHEDULE MANAGER] NPC Prefab veya Spawn Point referansı eksik!");
                return;
            }

            GameObject spawnedNPCObj = Instantiate(prefabToSpawn, npcSpawnPoint.position, npcSpawnPoint.rotation);
            NPCController npcController = spawnedNPCObj.GetComponent<NPCController>();
            // Without an NPCController the object stays where it spawned and is never assigned to
            // the checkpoint.
            if (npcController == null)
            {
                return;
            }

            // With ScientistData, a ScientistComponent is ensured and initialised. The custom card
            // is applied only when its EmployeeId equals the scientist's; a mismatched card leaves
            // the controller uninitialised in this branch. Without ScientistData, the custom card
            // is used if present.
            if (entry.NPCType == ScheduleNPCType.Scientist || entry.NPCType == ScheduleNPCType.SkinwalkerDisguised)
            {
                ScientistComponent scientist = spawnedNPCObj.GetComponent<ScientistComponent>();
                if (scientist == null && entry.ScientistData != null)
                {
                    scientist = spawnedNPCObj.AddComponent<ScientistComponent>();
                }

                if (scientist != null && entry.ScientistData != null)
                {
                    scientist.Initialize(entry.ScientistData);
                    if (entry.CustomCardData != null && entry.CustomCardData.EmployeeId == entry.ScientistData.IdentityData.EmployeeId)
                    {
                        npcController.Initialize(entry.CustomCardData);
                    }
                }
                else if (entry.CustomCardData != null)
                {
                    npcController.Initialize(entry.CustomCardData);
                }
            }
            else
            {
                // Called even when CustomCardData is null.
                npcController.Initialize(entry.CustomCardData);
            }

            // Must follow card setup, because for ordinary NPCs the skinwalker decision verifies
            // npc.CardData against the database.
            ApplySkinwalkerIdentity(npcController, entry);
            // Set for every NPC type, so a Scientist flagged as a skinwalker-to-be carries the
            // swap through this flag.
            npcController.BecomesSkinwalkerOnExit = entry.SwapsAtExit;
            if (entry.HasScheduledDeparture && timeManager != null)
            {
                // Converted to shift minutes in the same way as trigger times; without a
                // TimeManager the departure is left unset.
                npcController.ScheduledDepartureShiftMinute = timeManager.ToShiftMinutes(
                    entry.DepartureHour, entry.DepartureMinute);
            }
            // checkpointManager is non-null here, because ProcessPendingNPCQueue returns early
            // when it is missing.
            checkpointManager.AssignNPC(npcController);
            Debug.Log($"[SCHEDULE MANAGER] {npcController.CardData?.EmployeeName} kontrol noktasına yönlendirildi.");
        }

        // Taklit personel: kartı veritabanında doğrulanamıyorsa skinwalker'dır.
        private void ApplySkinwalkerIdentity(NPCController npc, ScheduleEntry entry)
        {
            // Scientist is never a skinwalker here, even when spawned from the skinwalker prefab.
            // SkinwalkerDisguised always is. Any other type counts as one only when a database
            // exists and rejects its card, so with no database it counts as human.
            bool isSkinwalker;
            switch (entry.NPCType)
            {
                case ScheduleNPCType.Scientist:
                    isSkinwalker = false;
                    break;
                case ScheduleNPCType.SkinwalkerDisguised:
                    isSkinwalker = true;
                    break;
                default:
                    isSkinwalker = checkpointManager.Database != null
                        && !checkpointManager.Database.VerifyCard(npc.CardData, out _);
                    break;
            }
            // A component is added only for a skinwalker. An existing component, for example one
            // on the prefab, is set explicitly either way, so the prefab's own value never carries
            // over.
            SkinwalkerComponent skinwalker = npc.GetComponent<SkinwalkerComponent>();
            if (skinwalker == null)
            {
                if (!isSkinwalker)
                {
                    return;
                }

                skinwalker = npc.gameObject.AddComponent<SkinwalkerComponent>();
            }

            skinwalker.SetSkinwalker(isSkinwalker);
            // The UV trace follows the same flag, so only skinwalkers show it.
            skinwalker.SetUVTrace(isSkinwalker);
        }

        private void ExecuteTaskEvent(ScheduleEntry entry)
        {
            // With no TaskManager the event is skipped. Task types other than Feeding and
            // GeneratorFailure do nothing.
            if (TaskManager.Instance == null) return;

            if (entry.TaskType == ScheduleTaskType.Feeding)
            {
                TaskManager.Instance.TriggerFeedingTask();
            }
            else if (entry.TaskType == ScheduleTaskType.GeneratorFailure)
            {
                TaskManager.Instance.TriggerGeneratorTask();
            }
        }

        private void ExecuteEncounterEvent(ScheduleEntry entry)
        {
            switch (entry.EncounterType)
            {
                // DoorAmbush and DirectAttack lead to the same call. Nothing happens when no
                // CreatureEncounterManager instance exists.
                case ScheduleEncounterType.DoorAmbush:
                case ScheduleEncounterType.DirectAttack:
                    CreatureEncounterManager.Instance?.ArmRandomAmbush();
                    break;
                case ScheduleEncounterType.DoorInfiltration:
                    CreatureEncounterManager.Instance?.TriggerInfiltration();
                    break;
            }
        }

        private void OnGUI()
        {
        }
    }
}
