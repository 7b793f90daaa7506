/*
 * Builds the level's NavMesh in Awake, ahead of other scripts because of the very early execution
 * order. It creates a new agent-type settings entry with the serialized radius, height, climb and
 * slope values. It then points the attached NavMeshSurface at that agent type, optionally
 * overrides the voxel size, and bakes with street-gate colliders switched off. The resulting agent
 * type id is published statically until OnDestroy removes the settings.
 */
using Project.Interaction;
using System.Collections.Generic;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.AI;

namespace Project.Level
{
    /// <summary>
    /// Procedural level'ın NavMesh'ini play başlamadan önce üretir; ajan
    /// kapasite değerlerini (yarıçap/yükseklik) NavMesh ayarlarına yazar.
    /// Manuel baking gerekmez.
    /// </summary>
    [DefaultExecutionOrder(-1000)]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(NavMeshSurface))]
    public class RuntimeNavMeshBaker : MonoBehaviour
    {
        [SerializeField] private float agentRadius = 0.3f;
        [SerializeField] private float agentHeight = 1.8f;
        [SerializeField] private float agentClimb = 0.4f;
        [SerializeField] private float agentSlope = 45f;
        [Tooltip("Voxel boyutu (m). Varsayılan (yarıçap/3) 1 m'lik güvenlik kapısı boşluğunu koparabiliyordu; küçük değer dar açıklıkları korur.")]
        [SerializeField] private float voxelSize = 0.05f;

        public static int? AgentTypeId { get; private set; }

        private void Awake()
        {
            NavMeshBuildSettings settings = NavMesh.CreateSettings();
            settings.agentRadius = agentRadius;
            settings.agentHeight = agentHeight;
            settings.agentClimb = agentClimb;
            settings.agentSlope = agentSlope;

            NavMeshSurface surface = GetComponent<NavMeshSurface>();
            surface.agentTypeID = settings.agentTypeID;
            // The override is enabled only for a positive size. With zero or a negative value, the
            // surface keeps its default voxel size.
            surface.overrideVoxelSize = voxelSize > 0f;
            if (surface.overrideVoxelSize)
            {
                surface.voxelSize = voxelSize;
            }
            BuildIgnoringStreetGate(surface);
            // The id is published only after the bake has finished. Readers that see a value can
            // rely on the NavMesh for that agent type already existing.
            AgentTypeId = settings.agentTypeID;
        }

        /// <summary>
        /// Kapıların NavMesh'te yok sayılacak kolider'larını toplar, bake sırasında
        /// geçici olarak kapatır ve BuildNavMesh'ten sonra yeniden açar. Zaten
        /// kapalı olan kolider'lara dokunulmaz.
        /// </summary>
        private void BuildIgnoringStreetGate(NavMeshSurface surface)
        {
            List<Collider> skipped = new List<Collider>();
            foreach (StreetGateDoor door in GetComponentsInChildren<StreetGateDoor>(true))
            {
                door.CollectNavMeshIgnoredColliders(skipped);
            }

            // Colliders that were already disabled are dropped from the list. This keeps the
            // re-enable loop below from switching on colliders that were off before the bake.
            skipped.RemoveAll(c => !c.enabled);
            foreach (Collider c in skipped)
            {
                c.enabled = false;
            }
            // The bake runs while the gate colliders are disabled, so their geometry is left out
            // of the NavMesh. They are re-enabled straight after.
            surface.BuildNavMesh();
            foreach (Collider c in skipped)
            {
                c.enabled = true;
            }
        }

        private void OnDestroy()
        {
            if (AgentTypeId.HasValue)
            {
                // Removing the settings created in Awake and clearing the id leaves the static
                // property null for later readers.
                NavMesh.RemoveSettings(AgentTypeId.Value);
                AgentTypeId = null;
            }
        }
    }
}
