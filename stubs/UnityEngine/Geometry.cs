// Stand-in for Unity's geometry types (Rect, Bounds, Ray, Plane, RaycastHit): only what the game's
// scripts call; plain real math.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public float xMin => x;
        public float yMin => y;
        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 center => new Vector2(x + width * 0.5f, y + height * 0.5f);
        public bool Contains(Vector2 p) => p.x >= x && p.x < x + width && p.y >= y && p.y < y + height;
        public override string ToString() => $"(x:{x:F2}, y:{y:F2}, width:{width:F2}, height:{height:F2})";
    }

    [Serializable]
    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

        public Vector3 size => extents * 2f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        void SetMinMax(Vector3 mn, Vector3 mx) { extents = (mx - mn) * 0.5f; center = mn + extents; }
        public void Encapsulate(Vector3 p) => SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p));
        public void Encapsulate(Bounds b) { Encapsulate(b.min); Encapsulate(b.max); }
        public void Expand(Vector3 amount) => extents += amount * 0.5f;
        public bool Contains(Vector3 p)
        {
            Vector3 a = min, b = max;
            return p.x >= a.x && p.x <= b.x && p.y >= a.y && p.y <= b.y && p.z >= a.z && p.z <= b.z;
        }

        internal bool Intersects(Bounds o)
        {
            Vector3 a = min, b = max, c = o.min, d = o.max;
            return a.x <= d.x && b.x >= c.x && a.y <= d.y && b.y >= c.y && a.z <= d.z && b.z >= c.z;
        }

        internal Vector3 ClosestPoint(Vector3 p) => Vector3.Min(Vector3.Max(p, min), max);

        // Slab test: distance along the ray to the entry point (0 when the origin is inside) and the
        // entry face's normal.
        internal bool IntersectRay(Vector3 o, Vector3 d, out float dist, out Vector3 normal)
        {
            float tMin = 0f, tMax = float.MaxValue;
            normal = -d;
            Vector3 a = min, b = max;
            for (int i = 0; i < 3; i++)
            {
                if (MathF.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < a[i] || o[i] > b[i]) { dist = 0f; return false; }
                    continue;
                }
                float t1 = (a[i] - o[i]) / d[i], t2 = (b[i] - o[i]) / d[i];
                float sign = -1f;
                if (t1 > t2) { (t1, t2) = (t2, t1); sign = 1f; }
                if (t1 > tMin) { tMin = t1; normal = Vector3.zero; normal[i] = sign; }
                if (t2 < tMax) tMax = t2;
                if (tMin > tMax) { dist = 0f; return false; }
            }
            dist = tMin;
            return true;
        }

        public override string ToString() => $"Center: {center}, Extents: {extents}";
    }

    public struct Ray
    {
        Vector3 dir;
        public Vector3 origin;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
        public Vector3 direction => dir;
        public Vector3 GetPoint(float distance) => origin + dir * distance;
    }

    public struct Plane
    {
        public Vector3 normal;
        public float distance;
        public Plane(Vector3 inNormal, Vector3 inPoint) { normal = inNormal.normalized; distance = -Vector3.Dot(normal, inPoint); }

        public bool Raycast(Ray ray, out float enter)
        {
            float vd = Vector3.Dot(ray.direction, normal), nd = -Vector3.Dot(ray.origin, normal) - distance;
            if (MathF.Abs(vd) < 1e-7f) { enter = 0f; return false; }
            enter = nd / vd;
            return enter > 0f;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
    }
}
