// Stand-in for Unity's Transform: the parent/child hierarchy with local and world conversion,
// only what the game's scripts call.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;
        internal Transform parentF;
        internal readonly List<Transform> children = new List<Transform>();

        static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(D(a.x, b.x), D(a.y, b.y), D(a.z, b.z));
        static float D(float a, float b) => b == 0f ? 0f : a / b;

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value.normalized; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentF is null ? lp : parentF.TransformPoint(lp);
            set => lp = parentF is null ? value : parentF.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentF is null ? lr : parentF.rotation * lr;
            set => lr = (parentF is null ? value : Quaternion.Inverse(parentF.rotation) * value).normalized;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 lossyScale => parentF is null ? ls : Mul(parentF.lossyScale, ls);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        /// <summary>
        /// Built from the world position, rotation and lossyScale, and lossyScale here multiplies
        /// scales axis by axis. Unity's matrix is the product of the parents' matrices, so the two
        /// differ when a rotated child sits under a non-uniformly scaled parent.
        /// </summary>
        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, lossyScale);

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }
        public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation) { lp = localPosition; this.localRotation = localRotation; }

        public Vector3 TransformPoint(Vector3 p)
        {
            p = lp + lr * Mul(ls, p);
            return parentF is null ? p : parentF.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentF is not null) p = parentF.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(lr) * (p - lp), ls);
        }

        public Vector3 TransformVector(Vector3 v)
        {
            v = lr * Mul(ls, v);
            return parentF is null ? v : parentF.TransformVector(v);
        }

        public Vector3 InverseTransformVector(Vector3 v)
        {
            if (parentF is not null) v = parentF.InverseTransformVector(v);
            return Div(Quaternion.Inverse(lr) * v, ls);
        }

        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        public void Rotate(Vector3 eulers) => localRotation = lr * Quaternion.Euler(eulers);
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        // ---- hierarchy ----
        public Transform parent => parentF;
        public Transform root => parentF is null ? this : parentF.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Enumerates a copy of the child list, so children reparented inside a foreach are all
        /// still visited, unlike Unity, where the loop walks the live hierarchy.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public bool IsChildOf(Transform p)
        {
            for (var t = this; t is not null; t = t.parentF) if (t == p) return true;
            return false;
        }

        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.children.Find(c => c.name == part);
                if (t is null) return null;
            }
            return t;
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentF || (p is not null && p.IsChildOf(this))) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            var scene = gameObject.scene;
            parentF?.children.Remove(this);
            parentF = p;
            p?.children.Add(this);
            if (parentF is null) gameObject.sceneRef = scene;
            if (worldPositionStays)
            {
                rotation = rot;
                position = pos;
                ls = parentF is null ? scale : Div(scale, parentF.lossyScale);
            }
            if (wasActive != gameObject.activeInHierarchy) gameObject.HierarchyActiveChanged(!wasActive);
        }

        internal void CopyLocal(Transform src) { lp = src.lp; lr = src.lr; ls = src.ls; }

        // Used when AddComponent<RectTransform>() replaces the plain Transform.
        internal void TakeOver(Transform old)
        {
            CopyLocal(old);
            parentF = old.parentF;
            if (parentF is not null) parentF.children[parentF.children.IndexOf(old)] = this;
            children.AddRange(old.children);
            foreach (var c in children) c.parentF = this;
        }
    }
}
