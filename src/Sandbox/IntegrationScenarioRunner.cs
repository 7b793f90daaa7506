/*
 * Runs one chained playtest as a coroutine: the generator task, the security door, a corridor
 * creature, and a checkpoint inspection, ending with a log of tokens gained and errors added. The
 * coroutine advances by polling scene state, such as the door being open and the generator task
 * going inactive, and by watching currentStep. Three event handlers subscribed in Start also move
 * currentStep forward. The last stage ends only when HandleCheckpointDecision sets a completed or
 * failed step. Token and error counts are captured as a baseline when a run starts and compared at
 * the end, and the debug panel starts runs and shows the current step and objective.
 */
using System.Collections;
using UnityEngine;
using Project.Tasks;
using Project.Checkpoint;
using Project.Interaction;
using Project.Core;
using Project.NPC;
using Project.Scientist;
using Project.Creature;
using Project.Data;

namespace Project.Sandbox
{
    /// <summary>
    /// =========================================================================
    /// PROJECT SANDBOX: IntegrationScenarioRunner
    /// -------------------------------------------------------------------------
    /// Full cross-system integration scenario test pipeline running sequentially
    /// to validate task, door, creature and checkpoint interactions together.
    /// 
    /// Chained Scenario Sequence:
    /// 1. Task Phase: The generator task is triggered.
    /// 2. Door Trigger: Player opens the security door to exit the booth.
    /// 3. Ambush Trigger: A creature is spawned in the corridor and starts chasing.
    /// 4. Generator Integration: Player repairs the generator.
    /// 5. Checkpoint Phase: A disguised Skinwalker is assigned to the checkpoint.
    /// 6. Result: The checkpoint decision completes or fails the scenario, and
    ///    the token and error changes are logged.
    /// =========================================================================
    /// </summary>
    [DisallowMultipleComponent]
    public class IntegrationScenarioRunner : MonoBehaviour
    {
        // Singleton
        public static IntegrationScenarioRunner Instance { get; private set; }

        [Header("NPC & Creature Prefabs")]
        [SerializeField] private GameObject skinwalkerNPCPrefab;
        /// <summary>
        /// Applied to the spawned skinwalker's ScientistComponent. If unassigned, the skinwalker is
        /// still spawned and assigned, only without this data.
        /// </summary>
        [SerializeField] private ScientistDataSO drArisData;
        /// <summary>
        /// Required: without it SpawnSkinwalkerDrAris logs an error and spawns nothing. The final
        /// stage then keeps waiting until some checkpoint decision is evaluated.
        /// </summary>
        [SerializeField] private Transform npcSpawnPoint;

        [Header("Encounter References")]
        [SerializeField] private Door securityDoor;
        /// <summary>
        /// Optional. Without it the creature appears four units along world forward from this
        /// object's position.
        /// </summary>
        [SerializeField] private Transform creatureCorridorSpawnPoint;
        [SerializeField] private GameObject creaturePrefab;

        // Runtime Scenario State Machine
        public enum IntegrationStep
        {
            /// <summary>
            /// The panel shows Idle until the first run. The step changes only through the
            /// coroutine and the event handlers.
            /// </summary>
            Idle,
            Step1_GeneratorAlarm,
            Step2_DoorOpenedLeaving,
            Step3_CreatureAmbush,
            Step4_GeneratorRepaired,
            Step5_BoothInspection,
            /// <summary>
            /// The two terminal steps are set only by HandleCheckpointDecision, and either one
            /// releases the coroutine's final wait.
            /// </summary>
            ScenarioCompleted,
            ScenarioFailed
        }

        [Header("Runtime Scenario State")]
        [SerializeField] private IntegrationStep currentStep = IntegrationStep.Idle;
        [SerializeField] private string currentObjective = "Senaryoyu başlatmak için 'Run Integration Scenario' butonuna basın.";

        /// <summary>
        /// Kept so that starting again stops the running scenario. Reset to null only when the
        /// routine reaches its end.
        /// </summary>
        private Coroutine activeScenarioCoroutine;
        /// <summary>
        /// Baseline counts captured when a run starts. A missing manager makes its baseline 0.
        /// </summary>
        private int startTokens;
        private int startErrors;

        public IntegrationStep CurrentStep => currentStep;
        public string CurrentObjective => currentObjective;

        private void Awake()
        {
            // A second runner destroys its own GameObject and leaves the existing Instance in
            // place.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
        }

        /// <summary>
        /// The door lookup and event binding run in Start, after every scene object's Awake, so
        /// singletons set up in an Awake can be found.
        /// </summary>
        private void Start()
        {
            if (securityDoor == null)
                securityDoor = FindFirstObjectByType<Door>();

            BindIntegrationEvents();
        }

        private void OnDestroy()
        {
            UnbindIntegrationEvents();
        }

        private void BindIntegrationEvents()
        {
            if (securityDoor != null)
            {
                securityDoor.OnDoorStateChanged += HandleDoorStateChanged;
            }

            // Each subscription is skipped if its source is absent at Start and is not retried
            // later. Without the CheckpointManager subscription, the inspection stage cannot end.
            if (TaskManager.Instance != null)
            {
                TaskManager.Instance.OnTaskResolved += HandleTaskResolved;
            }

            if (CheckpointManager.Instance != null)
            {
                CheckpointManager.Instance.OnDecisionEvaluated += HandleCheckpointDecision;
            }
        }

        /// <summary>
        /// Mirrors BindIntegrationEvents, using the same singleton lookups at destroy time.
        /// </summary>
        private void UnbindIntegrationEvents()
        {
            if (securityDoor != null)
            {
                securityDoor.OnDoorStateChanged -= HandleDoorStateChanged;
            }

            if (TaskManager.Instance != null)
            {
                TaskManager.Instance.OnTaskResolved -= HandleTaskResolved;
            }

            if (CheckpointManager.Instance != null)
            {
                CheckpointManager.Instance.OnDecisionEvaluated -= HandleCheckpointDecision;
            }
        }

        // =========================================================================
        // SCENARIO MASTER CONTROL
        // =========================================================================

        public void StartIntegrationScenario()
        {
            // Restarting stops any run in progress. The step is not reset here; the new routine
            // overwrites it on its first lines.
            if (activeScenarioCoroutine != null)
            {
                StopCoroutine(activeScenarioCoroutine);
            }

            // The baseline is taken before the coroutine starts, so the rewards and penalties of
            // the whole run are measured.
            startTokens = EconomyManager.Instance != null ? EconomyManager.Instance.CurrentTokens : 0;
            startErrors = ErrorManager.Instance != null ? ErrorManager.Instance.CurrentErrors : 0;

            activeScenarioCoroutine = StartCoroutine(RunFullScenarioRoutine());
        }

        private IEnumerator RunFullScenarioRoutine()
        {
            Debug.Log("<color=#ffff55><b>==================== ENTEGRASYON SENARYOSU BAŞLADI ====================</b></color>");
            
            // =========================================================================
            // STEP 1. Start Generator Task & Await Door Open
            // =========================================================================
            currentStep = IntegrationStep.Step1_GeneratorAlarm;
            currentObjective = "1. Aşama: Jeneratör arızalandı! Ekipman çantasını alıp kulübeden çıkın.";
            Debug.Log(currentObjective);

            // Skipped when there is no TaskManager. In that case the later generator wait also
            // passes at once.
            if (TaskManager.Instance != null)
            {
                TaskManager.Instance.TriggerGeneratorTask();
            }

            // Wait until the security door is opened
            while (securityDoor != null && !securityDoor.IsOpen)
            {
                // Polls once per frame. HandleDoorStateChanged may already have set Step2, and the
                // assignment after the loop sets it either way.
                yield return null;
            }

            // =========================================================================
            // STEP 2. Creature Corridor Ambush Trigger
            // =========================================================================
            currentStep = IntegrationStep.Step2_DoorOpenedLeaving;
            currentObjective = "2. Aşama: Kapı açıldı. Koridorda dikkatli ilerleyin (Kapı açık uyarısı!).";
            Debug.Log(currentObjective);
            // Three-second gap between the door opening and the creature spawn.
            yield return new WaitForSeconds(3f);

            currentStep = IntegrationStep.Step3_CreatureAmbush;
            currentObjective = "3. Aşama: Tehlike! Açık kapıdan sızan yaratık saldırıyor, pompalıyla etkisiz hale getirin!";
            Debug.LogWarning($"<color=red>{currentObjective}</color>");
            // Spawns the creature and forces a chase. Nothing waits for the creature to be dealt
            // with; the next wait is on the generator task.
            SpawnCorridorCreature();

            // =========================================================================
            // STEP 3. Player handles creature ambush and reaches generator panel
            // =========================================================================
            currentObjective = "4. Aşama: Yaratığı savuşturun, jeneratör paneline ulaşıp tamir edin.";
            // Waits while the generator task exists and is active. A missing TaskManager or task
            // ends the wait at once. HandleTaskResolved may set Step4 first when the task
            // completes.
            while (TaskManager.Instance != null && TaskManager.Instance.GeneratorTask != null && TaskManager.Instance.GeneratorTask.IsActive)
            {
                yield return null;
            }

            currentStep = IntegrationStep.Step4_GeneratorRepaired;
            currentObjective = "5. Aşama: Jeneratör onarıldı. Güvenlik kulübesine dönün ve kapıyı kapatın!";
            Debug.Log($"<color=#55ff55>{currentObjective}</color>");
            // Two-second pause before the checkpoint stage.
            yield return new WaitForSeconds(2f);

            // =========================================================================
            // STEP 4. Spawn Skinwalker Dr Aris at Checkpoint & Await Resolution
            // =========================================================================
            currentStep = IntegrationStep.Step5_BoothInspection;
            currentObjective = "6. Aşama: Kabinde şüpheli var! UV Dedektörü ve Diyalog hafızasıyla kontrol edip müdahale edin.";
            Debug.LogWarning($"<color=#ffff55>{currentObjective}</color>");
            
            SpawnSkinwalkerDrAris();

            // Wait until checkpoint evaluation is resolved by the player
            while (currentStep == IntegrationStep.Step5_BoothInspection)
            {
                // Only HandleCheckpointDecision moves the step away from Step5_BoothInspection, so
                // this loop runs until a checkpoint decision is evaluated.
                yield return null;
            }

            // =========================================================================
            // FINAL RESULT LOG
            // =========================================================================
            int gainedTokens = (EconomyManager.Instance != null ? EconomyManager.Instance.CurrentTokens : 0) - startTokens;
            // Example: 10 tokens and 2 errors at the start, with 25 and 3 now, logs +15 and +1.
            int addedErrors = (ErrorManager.Instance != null ? ErrorManager.Instance.CurrentErrors : 0) - startErrors;

            Debug.Log("<color=#55ff55><b>==================== ENTEGRASYON SENARYOSU BİTTİ ====================</b></color>");
            Debug.Log($"[ENTEGRASYON RAPORU] Kazanılan Token: +{gainedTokens} | Eklenen Hata: +{addedErrors}");

            // Cleared only on normal completion. A run stopped by StopCoroutine never reaches this
            // line.
            activeScenarioCoroutine = null;
        }

        private void SpawnCorridorCreature()
        {
            if (creaturePrefab == null) return;

            // Example fallback: a runner at (2, 0, 0) spawns the creature at (2, 0, 4) with
            // identity rotation.
            Vector3 pos = creatureCorridorSpawnPoint != null ? creatureCorridorSpawnPoint.position : transform.position + (Vector3.forward * 4f);
            Quaternion rot = creatureCorridorSpawnPoint != null ? creatureCorridorSpawnPoint.rotation : Quaternion.identity;

            GameObject creatureObj = Instantiate(creaturePrefab, pos, rot);
            CreatureController cc = creatureObj.GetComponent<CreatureController>();
            if (cc != null)
            {
                cc.ForceChase();
            }
        }

        private void SpawnSkinwalkerDrAris()
        {
            // Both the prefab and the spawn point are required. A missing ScientistDataSO is
            // tolerated below.
            if (skinwalkerNPCPrefab == null || npcSpawnPoint == null)
            {
                Debug.LogError("Eksik Skinwalker Prefab veya Spawn Point!");
                return;
            }

            GameObject npcObj = Instantiate(skinwalkerNPCPrefab, npcSpawnPoint.position, npcSpawnPoint.rotation);
            NPCController npcController = npcObj.GetComponent<NPCController>();
            ScientistComponent sciComp = npcObj.GetComponent<ScientistComponent>();

            if (sciComp != null && drArisData != null)
            {
                sciComp.Initialize(drArisData);
            }

            // The ?. skips assignment when there is no CheckpointManager, leaving the NPC standing
            // at the spawn point.
            CheckpointManager.Instance?.AssignNPC(npcController);
        }

        // =========================================================================
        // INTEGRATION EVENT BINDINGS
        // =========================================================================

        private void HandleDoorStateChanged(bool isOpen)
        {
            // Only the move out of Step1 counts. Opening or closing the door at any other stage
            // changes nothing.
            if (currentStep == IntegrationStep.Step1_GeneratorAlarm && isOpen)
            {
                currentStep = IntegrationStep.Step2_DoorOpenedLeaving;
            }
        }

        private void HandleTaskResolved(TaskBase task)
        {
            // Only a completed generator task advances the step. Other tasks, or a generator task
            // resolved in another state, are ignored. Unlike the door handler, this one does not
            // check the current step.
            if (task is GeneratorTask && task.CurrentState == TaskState.Completed)
            {
                currentStep = IntegrationStep.Step4_GeneratorRepaired;
            }
        }

        private void HandleCheckpointDecision(NPCController npc, CheckpointDecisionType decision, bool isCorrect)
        {
            // Any evaluated decision during the inspection stage settles the scenario, whichever
            // NPC it was made for.
            if (currentStep == IntegrationStep.Step5_BoothInspection)
            {
                if (isCorrect)
                {
                    currentStep = IntegrationStep.ScenarioCompleted;
                    currentObjective = "<color=#55ff55>BAŞARILI: Zincirleme senaryo sıfır hata ve ödül ile tamamlandı!</color>";
                }
                else
                {
                    currentStep = IntegrationStep.ScenarioFailed;
                    currentObjective = "<color=#ff5555>BAŞARISIZ: Yanlış karar verildi veya güvenlik ihlali oluştu!</color>";
                }
            }
        }

        private void OnGUI()
        {
            if (DebugController.Instance == null || !DebugController.Instance.ShowDebugPanels) return;

            // Starts at y 560, below the creature spawner panel that ends at y 550.
            GUILayout.BeginArea(new Rect(10f, 560f, 300f, 150f), GUI.skin.box);
            GUILayout.Label("<b>INTEGRATION SCENARIO</b>");
            if (GUILayout.Button("Run Integration Scenario")) StartIntegrationScenario();
            GUILayout.Label($"Step: {currentStep}");
            GUILayout.Label(currentObjective);
            GUILayout.EndArea();
        }
    }
}
