// Stand-in for Unity's navigation (UnityEngine.AI and the Unity.AI.Navigation package): only what
// the game's scripts call. There is no baked mesh: the "NavMesh" is the top of the solid, static
// colliders; paths are straight lines and agents walk straight toward their destination.
// Host hook: CORE calls NavMesh.TickAgents(Time.deltaTime) once per frame after Update.

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public struct NavMeshHit
    {
        public Vector3 position;
        public bool hit;
    }

    public struct NavMeshQueryFilter
    {
        public int agentTypeID { get; set; }
        public int areaMask { get; set; }
    }

    public struct NavMeshBuildSettings
    {
        public int agentTypeID;
        public float agentRadius, agentHeight, agentClimb, agentSlope;
    }

    public class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        static int nextAgentType;

        public static NavMeshBuildSettings CreateSettings() => new NavMeshBuildSettings
        {
            agentTypeID = ++nextAgentType, agentRadius = 0.5f, agentHeight = 2f, agentClimb = 0.75f, agentSlope = 45f,
        };

        public static void RemoveSettings(int agentTypeID) { }

        // Colliders that a baked mesh would not include: triggers and moving things.
        static bool Dynamic(Collider c) =>
            c is CharacterController || c.GetComponentInParent<Rigidbody>() != null || c.GetComponentInParent<NavMeshAgent>() != null;

        // The walkable point under `p`: the top of the first static collider within `down` below it.
        internal static bool Ground(Vector3 p, float down, out Vector3 ground)
        {
            float lift = Mathf.Min(0.5f, down);
            var hits = Physics.Cast(p + Vector3.up * lift, Vector3.down, 0f, down + lift, Physics.AllLayers,
                QueryTriggerInteraction.Ignore, false, Dynamic);
            ground = hits.Count > 0 ? hits[0].point : p;
            return hits.Count > 0;
        }

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, NavMeshQueryFilter filter)
        {
            // Ignores the filter and looks only straight down from the point, where Unity returns
            // the nearest mesh point within maxDistance in any direction.
            bool found = Ground(sourcePosition, maxDistance, out Vector3 g);
            hit = new NavMeshHit { position = g, hit = found };
            return found;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, NavMeshQueryFilter filter, NavMeshPath path)
        {
            path.corners = new[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }

        // True when a static solid collider stands between the two points at knee height.
        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, NavMeshQueryFilter filter)
        {
            Vector3 knee = Vector3.up * 0.4f, d = targetPosition - sourcePosition;
            var hits = Physics.Cast(sourcePosition + knee, d, 0f, d.magnitude, Physics.AllLayers, QueryTriggerInteraction.Ignore, false, Dynamic);
            bool blocked = hits.Count > 0;
            hit = new NavMeshHit { hit = blocked, position = blocked ? hits[0].point - knee : targetPosition };
            return blocked;
        }

        internal static void TickAgents(float dt)
        {
            foreach (NavMeshAgent a in Object.FindObjectsByType<NavMeshAgent>(FindObjectsSortMode.None))
                if (a.isActiveAndEnabled) a.Tick(dt);
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public int agentTypeID { get; set; }
        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float acceleration { get; set; } = 8f;
        public float stoppingDistance { get; set; }
        public float radius { get; set; } = 0.5f;
        public float baseOffset { get; set; }
        public bool autoBraking { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool isStopped { get; set; }
        public bool hasPath { get; private set; }
        public bool pathPending => false;
        public NavMeshPathStatus pathStatus => NavMeshPathStatus.PathComplete;
        /// <summary>
        /// True whenever enabled, even far from any ground, where Unity reports false for an agent
        /// that is not placed on the mesh.
        /// </summary>
        public bool isOnNavMesh => isActiveAndEnabled;
        Vector3 destination;

        public Vector3 nextPosition => transform.position - Vector3.up * baseOffset;
        public float remainingDistance => hasPath ? Vector3.Distance(nextPosition, destination) : 0f;

        public bool SetDestination(Vector3 target)
        {
            destination = NavMesh.Ground(target, 2f, out Vector3 g) ? g : new Vector3(target.x, nextPosition.y, target.z);
            hasPath = true;
            return true;
        }

        public void ResetPath() => hasPath = false;

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition + Vector3.up * baseOffset;
            hasPath = false;
            return true;
        }

        /// <summary>
        /// Moves freely, off any ground, where Unity's Move keeps the agent on the mesh.
        /// </summary>
        public void Move(Vector3 offset) => transform.position += offset;

        internal void Tick(float dt)
        {
            // Walks at full speed from the first frame: acceleration, autoBraking and radius are
            // stored but never read here, unlike Unity, which eases speed and steers around other
            // agents.
            if (!hasPath || isStopped || dt <= 0f) return;
            Vector3 pos = nextPosition, to = destination - pos;
            float dist = to.magnitude, step = speed * dt;
            if (dist <= Mathf.Max(stoppingDistance, 1e-3f)) { hasPath = false; return; }
            float travel = Mathf.Min(step, dist - stoppingDistance);
            transform.position = pos + to / dist * travel + Vector3.up * baseOffset;
            Vector3 flat = new Vector3(to.x, 0f, to.z);
            if (updateRotation && flat.sqrMagnitude > 1e-6f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * dt);
            if (travel >= dist - stoppingDistance - 1e-4f) hasPath = false;
        }
    }
}

namespace Unity.AI.Navigation
{
    using UnityEngine;

    public class NavMeshSurface : Behaviour
    {
        public int agentTypeID { get; set; }
        public bool overrideVoxelSize { get; set; }
        public float voxelSize { get; set; }
        public void BuildNavMesh() { }
    }

    public class NavMeshLink : Behaviour
    {
        public int agentTypeID { get; set; }
        public Vector3 startPoint { get; set; }
        public Vector3 endPoint { get; set; }
        public float width { get; set; }
        public bool bidirectional { get; set; }
        public void UpdateLink() { }
    }
}
