/*
 * Spawns test NPCs into the checkpoint booth from an on-screen debug panel and records the outcome
 * of the checkpoint's latest decision. Each spawn method checks its serialized references and
 * refuses to run while the booth holds an NPC or a decision is being processed. Otherwise it
 * instantiates a prefab at the spawn point, initializes it, and hands its NPCController to the
 * CheckpointManager. The manager's OnDecisionEvaluated event is subscribed in Start and removed in
 * OnDestroy, and it feeds lastEvaluationLog, which the panel shows under its buttons. The panel
 * draws only while DebugController reports debug panels as shown.
 */
using UnityEngine;
using Project.Checkpoint;
using Project.NPC;
using Project.Scientist;
using Project.Creature;
using Project.Data;
using Project.Core;

namespace Project.Sandbox
{
    /// <summary>
    /// =========================================================================
    /// PROJECT SANDBOX: CheckpointDebugSpawner
    /// -------------------------------------------------------------------------
    /// Manages test setups for the Checkpoint system.
    /// Handles spawning of:
    /// 1. Scientists initialized from test scientist data.
    /// 2. Skinwalkers disguised as scientists.
    /// 3. Base NPCs carrying one of the test case identities.
    /// Keeps a log of the last decision evaluation.
    /// =========================================================================
    /// </summary>
    [DisallowMultipleComponent]
    public class CheckpointDebugSpawner : MonoBehaviour
    {
        /// <summary>
        /// Base NPC prefab used by SpawnTestNPC. It needs an NPCController: without one the spawned
        /// object stays in the scene but is never initialized or assigned.
        /// </summary>
        [Header("Spawn Settings")]
        [Tooltip("Prefab of the base NPC to instantiate.")]
        [SerializeField] private GameObject npcPrefab;
        /// <summary>
        /// Shared by all three spawn methods. Every spawned object takes this position and
        /// rotation, and each method refuses to run while this is unassigned.
        /// </summary>
        [Tooltip("Spawn location (usually Waypoint_Exit).")]
        [SerializeField] private Transform spawnPoint;

        /// <summary>
        /// When left empty, Start falls back to the CheckpointManager singleton. A spawner with no
        /// manager at all refuses every spawn.
        /// </summary>
        [Header("References")]
        [SerializeField] private CheckpointManager checkpointManager;

        [Header("Scientist & Skinwalker Prefabs")]
        [SerializeField] private GameObject scientistPrefab;
        /// <summary>
        /// Required by both the scientist spawn and the skinwalker spawn. The same data initializes
        /// either prefab's ScientistComponent.
        /// </summary>
        [SerializeField] private ScientistDataSO testScientistData;
        [Tooltip("Prefab representing a Skinwalker disguised as a scientist.")]
        [SerializeField] private GameObject skinwalkerPrefab;

        /// <summary>
        /// Last decision summary shown at the bottom of the debug panel. It keeps this placeholder
        /// text until the first OnDecisionEvaluated call.
        /// </summary>
        private string lastEvaluationLog = "No decision evaluated yet.";

        private void Start()
        {
            // The fallback runs in Start, after every scene object's Awake, so a singleton set up
            // in an Awake is already available. The subscription below only happens if a manager
            // was found.
            if (checkpointManager == null)
                checkpointManager = CheckpointManager.Instance;

            if (checkpointManager != null)
            {
                checkpointManager.OnDecisionEvaluated += HandleDecisionEvaluated;
            }
        }

        /// <summary>
        /// Removes the handler so the manager stops calling into a destroyed spawner. The null
        /// check mirrors Start, where a missing manager meant nothing was subscribed.
        /// </summary>
        private void OnDestroy()
        {
            if (checkpointManager != null)
            {
                checkpointManager.OnDecisionEvaluated -= HandleDecisionEvaluated;
            }
        }

        private void HandleDecisionEvaluated(
            NPCController npc,
            CheckpointDecisionType decision,
            bool isCorrect)
        {
            // The color tags render in the Unity console. Any incorrect decision is labelled a
            // security breach, whichever decision type was made.
            string result = isCorrect ? "<color=#55ff55>CORRECT DECISION</color>" : "<color=#ff5555>INCORRECT DECISION (SECURITY BREACH)</color>";
            // CardData?. keeps a missing card from throwing. The name then interpolates as empty,
            // giving "NPC:  | Decision: ..." with the enum name of the decision.
            lastEvaluationLog = $"NPC: {npc.CardData?.EmployeeName} | Decision: {decision} | Result: {result}";
            Debug.Log($"[CHECKPOINT EVALUATION] {lastEvaluationLog}");
        }

        // =========================================================================
        // DEBUG CONTROLS
        // =========================================================================

        /// <summary>
        /// Spawns a test scientist prefab and assigns it to the checkpoint.
        /// </summary>
        public void SpawnTestScientist()
        {
            // All four references are needed, including testScientistData. If any one is missing,
            // an error is logged and nothing spawns.
            if (scientistPrefab == null || spawnPoint == null || checkpointManager == null || testScientistData == null)
            {
                Debug.LogError("[CheckpointDebugSpawner] Missing scientist references!");
                return;
            }

            // Only one NPC is handled at a time. A spawn is rejected while someone stands at the
            // booth and also while a decision is still being processed.
            if (checkpointManager.HasNPCAtBooth || checkpointManager.IsProcessingDecision)
            {
                Debug.LogWarning("[CheckpointDebugSpawner] Checkpoint booth is currently occupied!");
                return;
            }

            GameObject npcObj = Instantiate(scientistPrefab, spawnPoint.position, spawnPoint.rotation);
            
            // Configure ScientistComponent
            ScientistComponent sci = npcObj.GetComponent<ScientistComponent>();
            // The component is optional. A prefab without it is still assigned to the checkpoint,
            // only without scientist data.
            if (sci != null)
            {
                sci.Initialize(testScientistData);
            }

            // Assign to checkpoint
            NPCController npcController = npcObj.GetComponent<NPCController>();
            // Without an NPCController the instance stays at the spawn point but never reaches the
            // checkpoint.
            if (npcController != null)
            {
                checkpointManager.AssignNPC(npcController);
            }
        }

        /// <summary>
        /// Spawns a test scientist-disguised skinwalker prefab and assigns it to the checkpoint.
        /// </summary>
        public void SpawnTestSkinwalker()
        {
            // Same checks as the scientist spawn. testScientistData is required here too because
            // the skinwalker is initialized with the same scientist data.
            if (skinwalkerPrefab == null || spawnPoint == null || checkpointManager == null || testScientistData == null)
            {
                Debug.LogError("[CheckpointDebugSpawner] Missing Skinwalker references! Assign skinwalkerPrefab in Inspector.");
                return;
            }

            if (checkpointManager.HasNPCAtBooth || checkpointManager.IsProcessingDecision)
            {
                Debug.LogWarning("[CheckpointDebugSpawner] Checkpoint booth is currently occupied!");
                return;
            }

            // Only the prefab differs from SpawnTestScientist. The initialization and assignment
            // steps below are identical.
            GameObject npcObj = Instantiate(skinwalkerPrefab, spawnPoint.position, spawnPoint.rotation);
            
            // Configure ScientistComponent
            ScientistComponent sci = npcObj.GetComponent<ScientistComponent>();
            if (sci != null)
            {
                sci.Initialize(testScientistData);
            }

            // Assign to checkpoint
            NPCController npcController = npcObj.GetComponent<NPCController>();
            if (npcController != null)
            {
                checkpointManager.AssignNPC(npcController);
            }
        }

        /// <summary>
        /// Spawns one of four test case NPCs based on the index [0..3].
        /// </summary>
        public void SpawnTestNPC(int testCaseIndex)
        {
            // testScientistData is not checked here because the identity comes from
            // GenerateTestCaseIdentity instead.
            if (npcPrefab == null || spawnPoint == null || checkpointManager == null)
            {
                Debug.LogError("[CheckpointDebugSpawner] Missing NPC prefab, spawn point, or CheckpointManager!");
                return;
            }

            if (checkpointManager.HasNPCAtBooth || checkpointManager.IsProcessingDecision)
            {
                Debug.LogWarning("[CheckpointDebugSpawner] Checkpoint booth is currently occupied!");
                return;
            }

            GameObject npcObj = Instantiate(npcPrefab, spawnPoint.position, spawnPoint.rotation);
            NPCController npc = npcObj.GetComponent<NPCController>();

            // Returns without destroying the instance, so a prefab lacking an NPCController leaves
            // an unassigned object in the scene.
            if (npc == null)
                return;

            // The card is built and passed to Initialize before assignment, so the NPC already
            // carries its identity when the checkpoint receives it.
            IDCardData cardData = GenerateTestCaseIdentity(testCaseIndex);
            npc.Initialize(cardData);

            // Register the NPC at the checkpoint booth
            checkpointManager.AssignNPC(npc);
        }

        /// <summary>
        /// Generates test identity card tailored to test scenarios.
        /// </summary>
        private IDCardData GenerateTestCaseIdentity(int testCaseIndex)
        {
            // The index is the case number minus one. For example, the panel button "Spawn Test
            // NPC 3" passes 2 and gets the mismatched-name card.
            switch (testCaseIndex)
            {
                case 0: // Case 1: Normal Employee
                    return new IDCardData(
                        name: "Marcus Vance",
                        id: "MNT-401",
                        dept: "Maintenance",
                        date: "Day 1",
                        photoColor: Color.blue
                    );

                // Identical to case 0 except for the ID number.
                case 1: // Case 2: Same employee with a different ID number
                    return new IDCardData(
                        name: "Marcus Vance",
                        id: "MNT-999",
                        dept: "Maintenance",
                        date: "Day 1",
                        photoColor: Color.blue
                    );

                // Keeps case 0's ID number, department, date and photo color, but changes the
                // name.
                case 2: // Case 3: Stolen ID / mismatched name
                    return new IDCardData(
                        name: "Travis Scott",
                        id: "MNT-401",
                        dept: "Maintenance",
                        date: "Day 1",
                        photoColor: Color.blue
                    );

                // Differs from the other cases in department, ID prefix and a red photo color.
                case 3: // Case 4: Logistics employee with red stamp
                    return new IDCardData(
                        name: "Elena Rostova",
                        id: "LOG-108",
                        dept: "Logistics",
                        date: "Day 1",
                        photoColor: Color.red
                    );

                // Any index outside 0 to 3, such as -1 or 4, yields this placeholder card rather
                // than an error.
                default:
                    return new IDCardData(
                        name: "Unknown Subject",
                        id: "XXX-000",
                        dept: "Unknown",
                        date: "Day 1",
                        photoColor: Color.black
                    );
            }
        }

        private void OnGUI()
        {
            // Nothing draws unless the DebugController exists and has panels enabled.
            if (DebugController.Instance == null || !DebugController.Instance.ShowDebugPanels) return;

            // Placed at y 130 with height 260, so it ends at y 390. That puts it below the sandbox
            // HUD panel (y 10 to 120) and above the creature spawner panel, which starts at y 400.
            GUILayout.BeginArea(new Rect(10f, 130f, 300f, 260f), GUI.skin.box);
            GUILayout.Label("<b>CHECKPOINT SPAWNER</b>");
            // Draws four buttons for indices 0 to 3, labelled 1 to 4.
            for (int i = 0; i < 4; i++)
            {
                if (GUILayout.Button($"Spawn Test NPC {i + 1}")) SpawnTestNPC(i);
            }
            if (GUILayout.Button("Spawn Test Scientist")) SpawnTestScientist();
            if (GUILayout.Button("Spawn Test Skinwalker")) SpawnTestSkinwalker();
            GUILayout.Label(lastEvaluationLog);
            GUILayout.EndArea();
        }
    }
}
