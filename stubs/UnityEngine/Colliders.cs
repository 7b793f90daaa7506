// Stand-in for Unity's colliders: only what the game's scripts call. No physics engine: every
// collider is an oriented box in the world (its shape's local box through the transform), which the
// queries in Physics.cs test.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // An oriented box: world centre and three half-axis vectors.
    internal struct Box
    {
        public Collider col;
        public Vector3 c, a0, a1, a2;

        public Vector3 Axis(int i) => i == 0 ? a0 : i == 1 ? a1 : a2;
        public Bounds Aabb => new Bounds(c, 2f * new Vector3(
            MathF.Abs(a0.x) + MathF.Abs(a1.x) + MathF.Abs(a2.x),
            MathF.Abs(a0.y) + MathF.Abs(a1.y) + MathF.Abs(a2.y),
            MathF.Abs(a0.z) + MathF.Abs(a1.z) + MathF.Abs(a2.z)));

        // Separating-axis test against a world-aligned box; touching faces do not count.
        public bool Overlaps(Vector3 pc, Vector3 ph)
        {
            Vector3 d = c - pc;
            for (int i = 0; i < 15; i++)
            {
                Vector3 l = i < 3 ? Axis0(i) : i < 6 ? Axis(i - 3) : Vector3.Cross(Axis0((i - 6) / 3), Axis((i - 6) % 3));
                float m = l.magnitude;
                if (m < 1e-6f) continue;
                l /= m;
                float ra = ph.x * MathF.Abs(l.x) + ph.y * MathF.Abs(l.y) + ph.z * MathF.Abs(l.z);
                float rb = MathF.Abs(Vector3.Dot(l, a0)) + MathF.Abs(Vector3.Dot(l, a1)) + MathF.Abs(Vector3.Dot(l, a2));
                if (MathF.Abs(Vector3.Dot(l, d)) >= ra + rb - 1e-4f) return false;
            }
            return true;
        }

        static Vector3 Axis0(int i) => i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward;

        // Slab test of a ray against the box grown by r; t < 0 means the origin is inside.
        public bool Ray(Vector3 o, Vector3 dir, float r, out float t, out Vector3 n)
        {
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            t = 0f; n = -dir;
            for (int i = 0; i < 3; i++)
            {
                Vector3 a = Axis(i);
                float len = a.magnitude;
                Vector3 u = len > 1e-7f ? a / len : Axis0(i);
                float half = len + r, e = Vector3.Dot(u, c - o), f = Vector3.Dot(u, dir);
                if (MathF.Abs(f) < 1e-9f)
                {
                    if (MathF.Abs(e) > half) return false;
                    continue;
                }
                float t1 = (e - half) / f, t2 = (e + half) / f;
                Vector3 fn = -u;
                if (t1 > t2) { (t1, t2) = (t2, t1); fn = u; }
                if (t1 > tMin) { tMin = t1; n = fn; }
                if (t2 < tMax) tMax = t2;
                if (tMin > tMax || tMax < 0f) return false;
            }
            t = tMin;
            return true;
        }
    }

    public class Collider : Component
    {
        internal static readonly List<Collider> All = new List<Collider>();

        public Collider() { All.Add(this); }

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicsMaterial sharedMaterial { get; set; }

        public Bounds bounds => WorldBox().Aabb;

        internal bool Live => this != null && enabled && gameObject.activeInHierarchy;

        // The shape as a box in the collider's local space.
        internal virtual void LocalBox(out Vector3 center, out Vector3 size) { center = Vector3.zero; size = Vector3.one; }

        internal virtual Box ComputeBox()
        {
            LocalBox(out Vector3 lc, out Vector3 s);
            Transform t = transform;
            return new Box
            {
                col = this, c = t.TransformPoint(lc),
                a0 = t.TransformVector(new Vector3(s.x * 0.5f, 0f, 0f)),
                a1 = t.TransformVector(new Vector3(0f, s.y * 0.5f, 0f)),
                a2 = t.TransformVector(new Vector3(0f, 0f, s.z * 0.5f)),
            };
        }

        // The world box is kept until the shape or a transform up the hierarchy changes.
        Box box;
        Vector3 keyCenter, keySize;
        (Transform t, Vector3 p, Quaternion r, Vector3 s)[] chain;

        internal Box WorldBox()
        {
            LocalBox(out Vector3 lc, out Vector3 ls);
            if (chain == null || !lc.Equals(keyCenter) || !ls.Equals(keySize) || !SameChain())
            {
                var links = new List<(Transform, Vector3, Quaternion, Vector3)>();
                for (Transform t = transform; t is not null; t = t.parentF) links.Add((t, t.lp, t.lr, t.ls));
                chain = links.ToArray();
                keyCenter = lc; keySize = ls;
                box = ComputeBox();
            }
            return box;
        }

        bool SameChain()
        {
            int i = 0;
            for (Transform t = transform; t is not null; t = t.parentF, i++)
            {
                if (i >= chain.Length) return false;
                var l = chain[i];
                if (!ReferenceEquals(l.t, t) || !l.p.Equals(t.lp) || !l.r.Equals(t.lr) || !l.s.Equals(t.ls)) return false;
            }
            return i == chain.Length;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override void LocalBox(out Vector3 c, out Vector3 s) { c = center; s = size; }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override void LocalBox(out Vector3 c, out Vector3 s) { c = center; s = Vector3.one * (radius * 2f); }

        internal override Box ComputeBox()
        {
            Vector3 s = transform.lossyScale;
            float r = radius * MathF.Max(MathF.Abs(s.x), MathF.Max(MathF.Abs(s.y), MathF.Abs(s.z)));
            return new Box { col = this, c = transform.TransformPoint(center), a0 = new Vector3(r, 0f, 0f), a1 = new Vector3(0f, r, 0f), a2 = new Vector3(0f, 0f, r) };
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal override void LocalBox(out Vector3 c, out Vector3 s)
        {
            c = center;
            float d = radius * 2f;
            s = new Vector3(d, d, d);
            // A non-uniform scale stretches each side of this box through the transform, whereas
            // Unity scales a capsule's radius by the larger of its two cross-axis scales and its
            // height by the scale along its axis.
            s[direction] = MathF.Max(height, d);
        }
    }

    // Built by CreatePrimitive (Quad, Plane): the MeshFilter's mesh bounds stand for the mesh.
    public class MeshCollider : Collider
    {
        /// <summary>
        /// Unity's MeshCollider has its own sharedMesh and does not read the MeshFilter, but this
        /// stub has no sharedMesh, takes the MeshFilter's mesh bounds and falls back to a unit box
        /// at the origin.
        /// </summary>
        internal override void LocalBox(out Vector3 c, out Vector3 s)
        {
            MeshFilter f = GetComponent<MeshFilter>();
            Bounds b = f != null && f.sharedMesh != null ? f.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
            c = b.center; s = b.size;
        }
    }

    public class PhysicsMaterial : Object
    {
        /// <summary>
        /// Unity also has a parameterless constructor, but here a name must be given.
        /// </summary>
        public PhysicsMaterial(string name) { this.name = name; }
        public float dynamicFriction { get; set; }
        public float staticFriction { get; set; }
        public float bounciness { get; set; }
        public PhysicsMaterialCombine frictionCombine { get; set; }
        public PhysicsMaterialCombine bounceCombine { get; set; }
    }

    /// <summary>
    /// Unity orders these Average, Multiply, Minimum, Maximum, so every value but Average maps to a
    /// different integer here.
    /// </summary>
    public enum PhysicsMaterialCombine { Average, Minimum, Multiply, Maximum }
}
