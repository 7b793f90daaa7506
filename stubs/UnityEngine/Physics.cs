// Stand-in for Unity's Physics: only what the game's scripts call. No physics engine: queries test
// the colliders' world boxes (Colliders.cs); bodies fall and stop on colliders (Rigidbody.cs).
// Host hook: CORE calls Physics.StepBodies(Time.fixedDeltaTime) after each FixedUpdate pass.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public static class Physics
    {
        public const int AllLayers = -1;
        internal static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore) { ignored.Add((a, b)); ignored.Add((b, a)); }
            else { ignored.Remove((a, b)); ignored.Remove((b, a)); }
        }

        internal static bool Ignored(Collider a, Collider b) => ignored.Count > 0 && ignored.Contains((a, b));

        // Live colliders; forgets destroyed ones.
        internal static List<Collider> Colliders()
        {
            Collider.All.RemoveAll(c => c == null);
            return Collider.All.Where(c => c.Live).ToList();
        }

        /// <summary>
        /// UseGlobal counts as Collide here, which matches Unity only while
        /// Physics.queriesHitTriggers keeps its default of true; this stub has no such setting.
        /// </summary>
        static bool Accepts(Collider c, int mask, QueryTriggerInteraction q) =>
            (mask & (1 << c.gameObject.layer)) != 0 && (!c.isTrigger || q != QueryTriggerInteraction.Ignore);

        // Every hit along the ray (radius > 0: a sphere sweep), nearest first. Colliders around the
        // origin are left out, or reported at distance 0 when startOverlaps.
        internal static List<RaycastHit> Cast(Vector3 o, Vector3 dir, float radius, float max, int mask,
            QueryTriggerInteraction q, bool startOverlaps, Func<Collider, bool> skip = null)
        {
            var hits = new List<RaycastHit>();
            dir = dir.normalized;
            if (dir == Vector3.zero) return hits;
            foreach (Collider c in Colliders())
            {
                if (!Accepts(c, mask, q) || (skip != null && skip(c))) continue;
                // Because every collider shape is tested as its world box, a ray that passes near
                // the corner of a sphere or capsule collider's box can report a hit that Unity,
                // which tests the true shape, would not.
                if (!c.WorldBox().Ray(o, dir, radius, out float t, out Vector3 n) || t > max) continue;
                if (t < 0f)
                {
                    if (startOverlaps) hits.Add(new RaycastHit { collider = c, normal = -dir });
                    continue;
                }
                hits.Add(new RaycastHit { collider = c, distance = t, normal = n, point = o + dir * t - n * radius });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) =>
            RaycastAll(ray.origin, ray.direction, maxDistance, layerMask);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false).ToArray();

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, false);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask) =>
            Cast(origin, direction, radius, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal, true).ToArray();

        // Boxes of the solid colliders near `area` that `self` can bump into (not its own hierarchy,
        // not ignored pairs).
        internal static List<Box> Obstacles(Transform self, Bounds area, IList<Collider> own)
        {
            var list = new List<Box>();
            foreach (Collider c in Colliders())
            {
                if (c.isTrigger || c.transform == self || c.transform.IsChildOf(self)) continue;
                bool skip = false;
                foreach (Collider m in own) if (Ignored(m, c)) { skip = true; break; }
                if (skip) continue;
                Box b = c.WorldBox();
                if (b.Aabb.Intersects(area)) list.Add(b);
            }
            return list;
        }

        internal static bool Blocked(List<Box> obstacles, Vector3 pc, Vector3 ph)
        {
            foreach (Box b in obstacles) if (b.Overlaps(pc, ph)) return true;
            return false;
        }

        // Moves a world-aligned box by delta, stopping at the first contact (bisection). True if stopped.
        internal static bool Sweep(List<Box> obstacles, ref Vector3 pc, Vector3 ph, Vector3 delta)
        {
            if (delta == Vector3.zero) return false;
            if (!Blocked(obstacles, pc + delta, ph)) { pc += delta; return false; }
            float lo = 0f, hi = 1f;
            for (int i = 0; i < 10; i++)
            {
                float mid = (lo + hi) * 0.5f;
                if (Blocked(obstacles, pc + delta * mid, ph)) hi = mid; else lo = mid;
            }
            pc += delta * lo;
            return true;
        }

        // Per-axis move of a world-aligned box: vertical first, then x and z. Obstacles already
        // overlapping at the start are lifted out of (up to `climb`) or else passed through.
        // Horizontal blocks may step up by `climb`.
        internal static CollisionFlags MoveBox(List<Box> obstacles, ref Vector3 pc, Vector3 ph, Vector3 motion, float climb, bool canStep)
        {
            if (Blocked(obstacles, pc, ph))
            {
                float lift = FreeLift(obstacles, pc, ph, climb);
                if (lift >= 0f) pc.y += lift;
                else { Vector3 at = pc; obstacles.RemoveAll(b => b.Overlaps(at, ph)); }
            }
            var flags = CollisionFlags.None;
            if (Sweep(obstacles, ref pc, ph, new Vector3(0f, motion.y, 0f)))
            {
                flags |= motion.y < 0f ? CollisionFlags.Below : CollisionFlags.Above;
                canStep |= motion.y < 0f;
            }
            for (int axis = 0; axis <= 2; axis += 2)
            {
                var d = Vector3.zero;
                d[axis] = motion[axis];
                Vector3 before = pc;
                if (!Sweep(obstacles, ref pc, ph, d)) continue;
                Vector3 up = before + new Vector3(0f, climb, 0f);
                if (canStep && climb > 0f && !Blocked(obstacles, up, ph))
                {
                    bool stopped = Sweep(obstacles, ref up, ph, d);
                    Sweep(obstacles, ref up, ph, new Vector3(0f, -climb, 0f));
                    if (MathF.Abs(up[axis] - before[axis]) > MathF.Abs(pc[axis] - before[axis]) + 1e-5f)
                    {
                        pc = up;
                        if (!stopped) continue;
                    }
                }
                flags |= CollisionFlags.Sides;
            }
            return flags;
        }

        // Smallest lift (up to max) that frees the box, or -1.
        static float FreeLift(List<Box> obstacles, Vector3 pc, Vector3 ph, float max)
        {
            if (!Blocked(obstacles, pc, ph)) return 0f;
            if (max <= 0f || Blocked(obstacles, pc + new Vector3(0f, max, 0f), ph)) return -1f;
            float lo = 0f, hi = max;
            for (int i = 0; i < 10; i++)
            {
                float mid = (lo + hi) * 0.5f;
                if (Blocked(obstacles, pc + new Vector3(0f, mid, 0f), ph)) lo = mid; else hi = mid;
            }
            return hi;
        }

        // One fixed step of the simple body simulation (Rigidbody.cs).
        internal static void StepBodies(float dt)
        {
            if (dt <= 0f) return;
            foreach (Rigidbody rb in Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None))
                rb.Step(dt);
        }
    }
}
