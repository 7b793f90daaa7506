// Stand-in for Unity's RectTransform: only what the game's scripts call, plus the screen-rect
// helper the console player's click and screen features use. The rect follows anchors, size and
// pivot inside the parent's rect (a screen-space root canvas is the screen); anchoredPosition is
// kept in step with the Transform's localPosition.
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        Vector2 aMin = new Vector2(0.5f, 0.5f), aMax = new Vector2(0.5f, 0.5f), size = new Vector2(100f, 100f),
                piv = new Vector2(0.5f, 0.5f), ap;
        Vector3 written;
        bool hasWritten;

        public Vector2 anchorMin { get => aMin; set => Change(() => aMin = value); }
        public Vector2 anchorMax { get => aMax; set => Change(() => aMax = value); }
        public Vector2 sizeDelta { get => size; set => Change(() => size = value); }
        public Vector2 pivot { get => piv; set => Change(() => piv = value); }
        public Vector2 anchoredPosition { get { Pull(); return ap; } set => Change(() => ap = value); }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Mul(size, piv);
            set
            {
                Vector2 d = value - offsetMin;
                Change(() => { size -= d; ap += Mul(d, Vector2.one - piv); });
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Mul(size, Vector2.one - piv);
            set
            {
                Vector2 d = value - offsetMax;
                Change(() => { size += d; ap += Mul(d, piv); });
            }
        }

        public Rect rect
        {
            get { Vector2 s = Size(); return new Rect(-piv.x * s.x, -piv.y * s.y, s.x, s.y); }
        }

        static Vector2 Mul(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        static float Lerp(float a, float b, float t) => a + (b - a) * t;

        Vector2 Size()
        {
            if (parent is RectTransform p)
            {
                Vector2 ps = p.Size();
                return new Vector2(ps.x * (aMax.x - aMin.x) + size.x, ps.y * (aMax.y - aMin.y) + size.y);
            }
            Canvas c = GetComponent<Canvas>();
            return c != null && c.renderMode != RenderMode.WorldSpace ? new Vector2(Screen.width, Screen.height) : size;
        }

        // The point in the parent's space that anchoredPosition is measured from.
        Vector2 Ref()
        {
            if (!(parent is RectTransform p)) return Vector2.zero;
            Rect r = p.rect;
            return new Vector2(r.x + r.width * Lerp(aMin.x, aMax.x, piv.x), r.y + r.height * Lerp(aMin.y, aMax.y, piv.y));
        }

        // Takes up a localPosition that something else (SetParent, a script) wrote since our last write.
        void Pull()
        {
            Vector3 lp = localPosition;
            if (!(parent is RectTransform)) { ap = lp; hasWritten = false; }
            else if (hasWritten ? lp.x != written.x || lp.y != written.y : lp.x != 0f || lp.y != 0f)
                ap = (Vector2)lp - Ref();
        }

        void Push()
        {
            Vector3 lp = localPosition;
            Vector2 p = Ref() + ap;
            if (lp.x != p.x || lp.y != p.y) localPosition = new Vector3(p.x, p.y, lp.z);
            written = localPosition;
            hasWritten = parent is RectTransform;
        }

        // A change of this rect moves the children, whose anchoredPositions stay.
        void Change(Action apply)
        {
            Tree(t => t.Pull());
            apply();
            Tree(t => t.Push());
        }

        // The layout group's one-step placement (equal anchors); nothing changes if all agree.
        internal void Place(Vector2 anchor, Vector2 sizeDelta, Vector2 anchoredPos)
        {
            if (aMin == anchor && aMax == anchor && size == sizeDelta && anchoredPosition == anchoredPos) return;
            Change(() => { aMin = aMax = anchor; size = sizeDelta; ap = anchoredPos; });
        }

        void Tree(Action<RectTransform> f)
        {
            f(this);
            for (int i = 0; i < childCount; i++)
                if (GetChild(i) is RectTransform c) c.Tree(f);
        }

        internal Canvas RootCanvas()
        {
            Canvas root = null;
            for (Transform t = this; t != null; t = t.parent)
            {
                Canvas c = t.GetComponent<Canvas>();
                if (c != null) root = c;
            }
            return root;
        }

        // The rect's bounding box in screen pixels (origin bottom-left, as Input.mousePosition).
        internal bool ScreenRect(out Rect screen)
        {
            screen = default;
            Canvas root = RootCanvas();
            if (root == null) return false;
            for (Transform t = this; t != null; t = t.parent)
                if (t is RectTransform rt) { rt.Pull(); rt.Push(); }
            var rootRt = root.transform as RectTransform;
            bool overlay = root.renderMode != RenderMode.WorldSpace;
            Camera cam = overlay ? null : root.worldCamera != null ? root.worldCamera : Camera.main;
            if (!overlay && cam == null) return false;
            Rect r = rect, rr = rootRt.rect;
            float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
            for (int i = 0; i < 4; i++)
            {
                Vector3 w = TransformPoint(new Vector3(i % 2 == 0 ? r.xMin : r.xMax, i < 2 ? r.yMin : r.yMax, 0f));
                Vector3 s;
                if (overlay) s = (Vector2)rootRt.InverseTransformPoint(w) - new Vector2(rr.x, rr.y);
                else
                {
                    s = cam.WorldToScreenPoint(w);
                    if (s.z <= 0f) return false;
                }
                x0 = Math.Min(x0, s.x); y0 = Math.Min(y0, s.y); x1 = Math.Max(x1, s.x); y1 = Math.Max(y1, s.y);
            }
            screen = new Rect(x0, y0, x1 - x0, y1 - y0);
            return x1 > 0f && y1 > 0f && x0 < Screen.width && y0 < Screen.height;
        }
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = default;
            // Unlike Unity, which uses the cam argument and returns false only when the screen
            // point's ray misses the rect's plane, this stub ignores cam and takes the camera from
            // the root canvas. It returns false when there is no root canvas, when the rect has
            // zero size, or when it lies wholly off screen. It also maps the point linearly
            // through the rect's screen bounding box, so for a rotated rect localPoint differs
            // from Unity's.
            if (!rect.ScreenRect(out Rect s) || s.width <= 0f || s.height <= 0f) return false;
            Rect r = rect.rect;
            localPoint = new Vector2(r.x + (screenPoint.x - s.x) / s.width * r.width,
                                     r.y + (screenPoint.y - s.y) / s.height * r.height);
            return true;
        }
    }
}
