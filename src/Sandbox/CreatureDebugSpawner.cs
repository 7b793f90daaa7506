/*
 * Gives the debug panel three ways to start a creature encounter: instantiating the creature
 * prefab and forcing a chase, arming a random ambush, or triggering an infiltration through the
 * encounter manager. Start resolves missing references from the scene. It also caches the player's
 * health so the panel can show current and maximum HP.
 */
using UnityEngine;
using Project.Creature;
using Project.Interaction;
using Project.Core;

namespace Project.Sandbox
{
    /// <summary>
    /// =========================================================================
    /// PROJECT SANDBOX: CreatureDebugSpawner
    /// -------------------------------------------------------------------------
    /// Custom diagnostic utility to configure and test Creature Encounter
    /// systems directly within the Unity Editor playmode.
    /// 
    /// Controls:
    /// 1. Direct Encounter: Instantiates the creature prefab directly.
    /// 2. Ambush Corridor: Arms a random ambush through the encounter manager.
    /// 3. Infiltration: Triggers an infiltration through the encounter manager.
    /// =========================================================================
    /// </summary>
    [DisallowMultipleComponent]
    public class CreatureDebugSpawner : MonoBehaviour
    {
        [Header("Prefabs & Spawn Points")]
        [Tooltip("Doğrudan karşılaşmada spawn edilecek yaratık prefab'ı.")]
        [SerializeField] private GameObject creaturePrefab;
        /// <summary>
        /// Optional. Without it the creature spawns at world position (0, 0, 4) with identity
        /// rotation.
        /// </summary>
        [Tooltip("Oyuncunun görüş alanında belirecek test doğma noktası.")]
        [SerializeField] private Transform directSpawnPoint;

        [Header("References")]
        [SerializeField] private CreatureEncounterManager encounterManager;
        /// <summary>
        /// Used only as a presence check in TriggerAmbushTest. The ambush itself is armed through
        /// the encounter manager singleton.
        /// </summary>
        [SerializeField] private DoorAmbushTrigger ambushTrigger;

        private Project.Player.PlayerHealth cachedPlayerHealth;

        private void Start()
        {
            // Fallbacks run in Start. The player lookup depends on an object tagged "Player"; if
            // none exists, cachedPlayerHealth stays null and the HP line is left off the panel.
            if (encounterManager == null)
                encounterManager = CreatureEncounterManager.Instance;

            if (ambushTrigger == null)
                ambushTrigger = FindFirstObjectByType<DoorAmbushTrigger>();

            GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
            if (playerObj != null)
                cachedPlayerHealth = playerObj.GetComponent<Project.Player.PlayerHealth>();
        }

        // =========================================================================
        // DEBUG CONTROLS
        // =========================================================================

        public void SpawnDirectEncounter()
        {
            if (creaturePrefab == null)
            {
                Debug.LogError("[CREATURE DEBUG] Creature Prefab referansı eksik!");
                return;
            }

            // The fallback is an absolute world position, not relative to this object or to the
            // player.
            Vector3 pos = directSpawnPoint != null ? directSpawnPoint.position : Vector3.forward * 4f;
            Quaternion rot = directSpawnPoint != null ? directSpawnPoint.rotation : Quaternion.identity;

            GameObject creatureObj = Instantiate(creaturePrefab, pos, rot);
            
            // Try to instantly trigger chase if controller is attached
            CreatureController cc = creatureObj.GetComponent<CreatureController>();
            // A prefab without a CreatureController still spawns but is never forced into a chase.
            if (cc != null)
                cc.ForceChase();

            Debug.Log("<color=#ff8800>[CREATURE DEBUG] Doğrudan yaratık karşılaşması başlatıldı!</color>");
        }

        public void TriggerAmbushTest()
        {
            if (ambushTrigger != null)
            {
                // Reads the singleton directly rather than the cached encounterManager. A manager
                // assigned only in the Inspector is therefore not used here.
                if (CreatureEncounterManager.Instance != null)
                    CreatureEncounterManager.Instance.ArmRandomAmbush();
            }
            else
            {
                Debug.LogWarning("[CREATURE DEBUG] Sahne üzerinde DoorAmbushTrigger bulunamadı!");
            }
        }

        public void TriggerInfiltrationTest()
        {
            if (encounterManager != null)
            {
                // Uses the reference resolved in Start, which may come from the Inspector or from
                // the singleton.
                encounterManager.TriggerInfiltration();
            }
            else
            {
                Debug.LogWarning("[CREATURE DEBUG] CreatureEncounterManager bulunamadı!");
            }
        }

        private void OnGUI()
        {
            if (DebugController.Instance == null || !DebugController.Instance.ShowDebugPanels) return;

            // Starts at y 400, just below the checkpoint spawner panel that ends at y 390.
            GUILayout.BeginArea(new Rect(10f, 400f, 300f, 150f), GUI.skin.box);
            GUILayout.Label("<b>CREATURE SPAWNER</b>");
            if (GUILayout.Button("Spawn Direct Encounter")) SpawnDirectEncounter();
            if (GUILayout.Button("Trigger Ambush Test")) TriggerAmbushTest();
            if (GUILayout.Button("Trigger Infiltration Test")) TriggerInfiltrationTest();
            // F0 rounds to whole numbers, so 73.6 of 100 shows as "74/100".
            if (cachedPlayerHealth != null)
                GUILayout.Label($"Player HP: {cachedPlayerHealth.CurrentHealth:F0}/{cachedPlayerHealth.MaxHealth:F0}");
            GUILayout.EndArea();
        }
    }
}
