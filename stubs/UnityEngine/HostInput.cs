// Stand-in for the player's hands and eyes (not Unity API): the one device state that legacy Input
// and the Input System devices read, set by the console player, and the text it reads off the
// screen. CORE's Host calls BeginFrame/EndFrame around each frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class HostInput
    {
        static readonly HashSet<string> down = new HashSet<string>(), prev = new HashSet<string>(),
            toPress = new HashSet<string>(), toRelease = new HashSet<string>(), taps = new HashSet<string>();
        static Vector2 moveQueued;
        static float scrollQueued;
        static readonly Queue<string> clicks = new Queue<string>();
        static bool frameClick;
        static string frameLabel;
        static GameObject hovered;

        static readonly string[][] padNames =
        {
            new[] { "buttonSouth", "south", "a", "cross" }, new[] { "buttonEast", "east", "b", "circle" },
            new[] { "buttonWest", "west", "x", "square" }, new[] { "buttonNorth", "north", "y", "triangle" },
            new[] { "leftShoulder", "lb", "l1" }, new[] { "rightShoulder", "rb", "r1" },
            new[] { "leftTrigger", "lt", "l2" }, new[] { "rightTrigger", "rt", "r2" },
            new[] { "leftStickButton", "ls", "l3" }, new[] { "rightStickButton", "rs", "r3" },
            new[] { "startButton", "start", "options" }, new[] { "selectButton", "select", "view", "share" },
            new[] { "dpad.up", "up" }, new[] { "dpad.down", "down" }, new[] { "dpad.left", "left" }, new[] { "dpad.right", "right" }
        };

        // This frame's mouse movement in pixels, wheel notches and pointer (pixels, origin bottom-left).
        internal static Vector2 MouseDelta { get; private set; }
        internal static float ScrollDelta { get; private set; }
        internal static Vector2 Pointer { get; private set; } = new Vector2(Screen.width / 2f, Screen.height / 2f);

        // After the frame of a labelled click: whether a uGUI element or IMGUI control took it.
        public static bool LastClickHit { get; private set; }

        public static void Tap(KeyCode key) => Tap(key.ToString());
        public static void Hold(KeyCode key) => toPress.Add(key.ToString());
        public static void Release(KeyCode key) => toRelease.Add(key.ToString());
        public static void MouseMove(float dx, float dy) => moveQueued += new Vector2(dx, dy);
        public static void Scroll(float notches) => scrollQueued += notches;
        public static void RightClick() => Tap(KeyCode.Mouse1);

        // Left button down on the next frame the button is up, up on the frame after; clicks queue.
        public static void Click(string label = null) => clicks.Enqueue(string.IsNullOrWhiteSpace(label) ? null : label);
        public static bool ClickPending => clicks.Count > 0;

        // Taps a gamepad button (Unity control name, or A/B/X/Y, cross/circle..., lb/rt..., up/down...).
        // The first use plugs the pad in. False for an unknown button.
        public static bool Pad(string button)
        {
            string[] names = padNames.FirstOrDefault(n => n.Any(a => string.Equals(a, button?.Trim(), StringComparison.OrdinalIgnoreCase)));
            if (names == null) return false;
            if (Gamepad.current == null) Gamepad.current = new Gamepad();
            Tap("pad." + names[0]);
            return true;
        }

        // Holds a gamepad stick at (x, y), each clamped to -1..1, until the next call for it; plugs the pad in.
        public static void Stick(bool left, float x, float y)
        {
            if (Gamepad.current == null) Gamepad.current = new Gamepad();
            Vector2 v = new Vector2(Math.Clamp(x, -1f, 1f), Math.Clamp(y, -1f, 1f));
            if (left) LeftStick = v; else RightStick = v;
        }

        internal static Vector2 LeftStick { get; private set; }
        internal static Vector2 RightStick { get; private set; }

        static void Tap(string id) { toPress.Add(id); taps.Add(id); }

        internal static bool IsDown(string id) => down.Contains(id);
        internal static bool WasDown(string id) => prev.Contains(id);
        internal static bool WentDown(string id) => down.Contains(id) && !prev.Contains(id);
        internal static bool AnyWentDown(bool mouse) =>
            down.Any(k => !prev.Contains(k) && !k.StartsWith("pad.") && (mouse || !k.StartsWith("Mouse")));

        internal static void BeginFrame()
        {
            prev.Clear();
            prev.UnionWith(down);
            var release = new HashSet<string>(toRelease);
            toRelease.Clear();
            down.ExceptWith(release);
            foreach (string k in toPress.ToList())
            {
                if (release.Contains(k) && prev.Contains(k)) continue;  // up for one frame first
                toPress.Remove(k);
                down.Add(k);
                if (taps.Remove(k)) toRelease.Add(k);
            }
            MouseDelta = moveQueued; moveQueued = Vector2.zero;
            ScrollDelta = scrollQueued; scrollQueued = 0f;
            Pointer = Cursor.lockState == CursorLockMode.Locked
                ? new Vector2(Screen.width / 2f, Screen.height / 2f)
                : new Vector2(Math.Clamp(Pointer.x + MouseDelta.x, 0f, Screen.width), Math.Clamp(Pointer.y + MouseDelta.y, 0f, Screen.height));
            if (clicks.Count > 0 && !prev.Contains("Mouse0") && !down.Contains("Mouse0"))
            {
                down.Add("Mouse0");
                toRelease.Add("Mouse0");
                frameClick = true;
                frameLabel = clicks.Dequeue();
            }
        }

        internal static void EndFrame()
        {
            if (!frameClick) return;
            frameClick = false;
            LastClickHit = frameLabel == null;
        }

        internal static void Reset()
        {
            foreach (var s in new[] { down, prev, toPress, toRelease, taps }) s.Clear();
            moveQueued = MouseDelta = LeftStick = RightStick = Vector2.zero;
            scrollQueued = ScrollDelta = 0f;
            frameClick = LastClickHit = false;
            clicks.Clear();
            hovered = null;
            Gamepad.current = null;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            GuiFrame.Begin();
            GuiFrame.End();
        }

        // ---- clicks on uGUI (EventSystem.Update) and IMGUI (GUI buttons) ----

        internal static void DeliverUiClick()
        {
            if (!frameClick) return;
            GameObject hit;
            if (frameLabel != null)
            {
                hit = FindLabel(frameLabel, out Rect at);
                if (hit == null) return;  // maybe an IMGUI control in this frame's OnGUI
                Pointer = at.center;
            }
            else hit = UiAt(Pointer)?.gameObject;

            var canvas = hit != null && hit.transform is RectTransform rt ? rt.RootCanvas() : null;
            var data = new PointerEventData
            {
                position = Pointer,
                pressEventCamera = canvas == null || canvas.renderMode != RenderMode.WorldSpace ? null
                    : canvas.worldCamera != null ? canvas.worldCamera : Camera.main
            };
            if (hovered != hit)
            {
                Send<IPointerExitHandler>(hovered, h => h.OnPointerExit(data));
                hovered = hit;
                Send<IPointerEnterHandler>(hit, h => h.OnPointerEnter(data));
            }
            if (hit == null) return;
            // Unity's EventSystem also sends pointer down and up (and drag events) around a click,
            // but this stub sends only enter, exit and click, so down, up and drag handlers never
            // run.
            Send<IPointerClickHandler>(hit, h => h.OnPointerClick(data));
            frameClick = false;
            LastClickHit = true;
        }

        internal static bool TakeGuiClick(string text, Rect screen)
        {
            if (!frameClick) return false;
            bool hit = frameLabel != null ? Match(text, frameLabel) > 0
                : screen.Contains(new Vector2(Pointer.x, Screen.height - Pointer.y));
            if (!hit) return false;
            frameClick = false;
            LastClickHit = true;
            return true;
        }

        // The nearest object from go upward with an enabled handler of type T.
        static GameObject Up<T>(GameObject go) where T : class
        {
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Any()) return t.gameObject;
            return null;
        }

        static void Send<T>(GameObject go, Action<T> call) where T : class
        {
            GameObject target = Up<T>(go);
            if (target == null) return;
            foreach (T h in Handlers<T>(target).ToList()) call(h);
        }

        static IEnumerable<T> Handlers<T>(GameObject go) where T : class =>
            go.components.OfType<MonoBehaviour>().Where(b => b.isActiveAndEnabled).OfType<T>();

        // ---- what the screen shows ----

        static readonly Regex tags = new Regex(@"</?(b|i|color|size|material|quad)\b[^>]*>", RegexOptions.IgnoreCase);
        internal static string Plain(string s) => tags.Replace(s, "");
        static string Norm(string s) => Regex.Replace(Plain(s ?? ""), @"\s+", " ").Trim().ToLowerInvariant();
        static string Loose(string s) => Norm(s).Trim(' ', '>', '<', '[', ']', '(', ')', '*', ':');

        // 2: same text, 1: same apart from markers such as "> " or brackets, 0: different.
        static int Match(string shown, string label)
        {
            string a = Norm(shown);
            if (a.Length == 0) return 0;
            if (a == Norm(label)) return 2;
            return Loose(shown).Length > 0 && Loose(shown) == Loose(label) ? 1 : 0;
        }

        static void Layout()
        {
            foreach (var g in Object.FindObjectsByType<VerticalLayoutGroup>().OrderBy(g => Depth(g.transform))) g.Apply();
        }

        static int Depth(Transform t) { int d = 0; for (; t != null; t = t.parent) d++; return d; }

        // A graphic is seen when it and its canvases are on, its CanvasGroups leave some alpha and
        // its rect is on screen (a world-space text also big enough to read). usable: it can take
        // clicks (raycaster on the root canvas, groups interactable and blocking raycasts).
        static bool Visible(Graphic g, out Rect screen, out int order, out bool usable)
        {
            screen = default; order = 0; usable = false;
            if (!g.isActiveAndEnabled || g.rectTransform == null) return false;
            float alpha = g.color.a;
            bool open = true;
            Canvas root = null;
            for (Transform t = g.transform; t != null; t = t.parent)
            {
                var c = t.GetComponent<Canvas>();
                if (c != null) { if (!c.enabled) return false; root = c; }
                var grp = t.GetComponent<CanvasGroup>();
                if (grp != null && grp.enabled) { alpha *= grp.alpha; open &= grp.interactable && grp.blocksRaycasts; }
            }
            if (root == null || alpha <= 0.01f || !g.rectTransform.ScreenRect(out screen)) return false;
            float h = g.rectTransform.rect.height;
            if (root.renderMode == RenderMode.WorldSpace && g is Text tx && h > 0f && screen.height / h * tx.fontSize < 6f) return false;
            order = root.sortingOrder;
            usable = open && root.GetComponent<GraphicRaycaster>() != null;
            return true;
        }

        static GameObject FindLabel(string label, out Rect at)
        {
            Layout();
            at = default;
            Text best = null;
            int bestScore = 0, bestOrder = int.MinValue;
            foreach (var t in Object.FindObjectsByType<Text>())
            {
                int score = Match(t.text, label);
                if (score == 0 || score < bestScore || !Visible(t, out Rect r, out int order, out bool usable) || !usable
                    || Up<IPointerClickHandler>(t.gameObject) == null || (score == bestScore && order <= bestOrder)) continue;
                best = t; bestScore = score; bestOrder = order; at = r;
            }
            return best != null ? best.gameObject : null;
        }

        // The topmost raycast target under a screen point: highest canvas order, then deepest.
        internal static Graphic UiAt(Vector2 point)
        {
            Layout();
            // Hits are ranked by canvas sortingOrder, then by how deep the graphic sits in the
            // hierarchy. Unity's GraphicRaycaster ranks by draw order instead, so here siblings at
            // equal depth keep whatever order FindObjectsByType gives.
            return Object.FindObjectsByType<Graphic>()
                .Where(g => g.raycastTarget && Visible(g, out Rect r, out _, out bool usable) && usable && r.Contains(point))
                .OrderByDescending(g => g.rectTransform.RootCanvas().sortingOrder).ThenByDescending(g => Depth(g.transform))
                .FirstOrDefault();
        }

        // Every text on screen, top to bottom: uGUI texts (clickable ones in brackets), TextMesh
        // labels in view and the last OnGUI pass.
        public static string DescribeScreen()
        {
            Layout();
            var items = new List<(float y, float x, string s)>();
            foreach (var t in Object.FindObjectsByType<Text>())
            {
                if (string.IsNullOrWhiteSpace(t.text) || !Visible(t, out Rect r, out _, out bool usable)) continue;
                string s = Line(t.text);
                items.Add((Screen.height - r.yMax, r.x, usable && Up<IPointerClickHandler>(t.gameObject) != null ? "[" + s + "]" : s));
            }
            Camera cam = Camera.main;
            if (cam != null)
                foreach (var tm in Object.FindObjectsByType<TextMesh>())
                {
                    if (string.IsNullOrWhiteSpace(tm.text)) continue;
                    Vector3 p = cam.WorldToScreenPoint(tm.transform.position);
                    if (p.z > 0f && p.z < 15f && p.x >= 0f && p.x <= Screen.width && p.y >= 0f && p.y <= Screen.height)
                        items.Add((Screen.height - p.y, p.x, Line(tm.text)));
                }
            foreach (var it in GuiFrame.Last) items.Add((it.rect.y, it.rect.x, Line(it.text)));

            var kept = new List<(float y, float x, string s)>();
            foreach (var it in items.Where(i => i.s.Length > 0).OrderBy(i => i.y).ThenBy(i => i.x))
                if (!kept.Any(k => k.s == it.s && Math.Abs(k.y - it.y) <= 4f && Math.Abs(k.x - it.x) <= 4f)) kept.Add(it);
            return string.Join("\n", kept.Select(k => k.s));
        }

        static string Line(string s) =>
            string.Join(" | ", Plain(s).Split('\n').Select(l => Regex.Replace(l, @"\s+", " ").Trim()).Where(l => l.Length > 0));
    }
}
