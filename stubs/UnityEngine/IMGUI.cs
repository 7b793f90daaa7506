// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle...): only what the game's
// scripts call. It draws nothing: each OnGUI pass records the texts it shows with their screen
// rects (GuiFrame), and a button or toggle fires when the console player clicks its label.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextClipping { Overflow }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.white;
    }

    public class GUIStyle
    {
        internal float pad;
        internal GUIStyle(float pad) { this.pad = pad; }

        public GUIStyle(GUIStyle other)
        {
            normal = new GUIStyleState { textColor = other.normal.textColor };
            fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
            wordWrap = other.wordWrap; richText = other.richText; clipping = other.clipping;
            font = other.font; pad = other.pad;
        }

        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public TextClipping clipping { get; set; }
        public Font font { get; set; }

        int Size => fontSize > 0 ? fontSize : 13;

        /// <summary>
        /// The style's font is ignored: width comes from TextMetrics at the font size plus padding
        /// on both sides, where Unity measures with the font itself.
        /// </summary>
        public Vector2 CalcSize(GUIContent content) =>
            new Vector2(TextMetrics.Width(content.text, Size) + 2f * pad, Height(content.text, 0f));

        internal float Height(string text, float width) =>
            TextMetrics.Lines(text, Size, wordWrap ? width - 2f * pad : 0f) * Size * 1.15f + 2f * pad;
    }

    public class GUIContent
    {
        public GUIContent(string text) { this.text = text; }
        public string text { get; set; }
    }

    public class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle(2f);
        public GUIStyle box { get; } = new GUIStyle(4f) { alignment = TextAnchor.UpperCenter };
        public GUIStyle button { get; } = new GUIStyle(6f) { alignment = TextAnchor.MiddleCenter };
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static GUISkin skin { get; } = new GUISkin();
        public static Color color { get; set; } = Color.white;
        public static int depth { get; set; }
        public static bool enabled { get; set; } = true;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void Label(Rect position, string text, GUIStyle style) => GuiFrame.Add(position, text, style, text);
        /// <summary>
        /// Draws nothing in this stub, unlike Unity, which draws the texture; the texture also
        /// leaves no record in GuiFrame.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }
        /// <summary>
        /// Does nothing here; in Unity it lets the window be dragged by that rect.
        /// </summary>
        public static void DragWindow(Rect position) { }
    }

    public sealed class GUILayoutOption
    {
        internal readonly int kind;  // 0 width, 1 height, 2 expand width
        internal readonly float value;
        internal GUILayoutOption(int kind, float value) { this.kind = kind; this.value = value; }
    }

    public static class GUILayout
    {
        const float Spacing = 4f;

        sealed class Group { public bool horizontal; public float x, y, width, used, across; }

        static readonly Stack<Group> groups = new Stack<Group>();

        internal static void Reset() => groups.Clear();

        static Group Top
        {
            get
            {
                if (groups.Count == 0) groups.Push(new Group { width = Screen.width });
                return groups.Peek();
            }
        }

        // The next control's rect in the current group: fixed size from the options, else the
        // preferred size (full width in a vertical group).
        static Rect Next(GUIStyle style, string text, float prefHeight, GUILayoutOption[] options)
        {
            Group g = Top;
            float? w = null, h = null;
            bool expand = false;
            foreach (var o in options)
                if (o.kind == 0) w = o.value; else if (o.kind == 1) h = o.value; else expand = o.value > 0f;
            float width = w ?? (g.horizontal
                ? expand ? Math.Max(20f, g.width - g.used) : style != null ? style.CalcSize(new GUIContent(text)).x : 80f
                : g.width);
            float height = h ?? (style != null ? style.Height(text, width) : prefHeight);
            return Advance(g, width, height);
        }

        static Rect Advance(Group g, float width, float height)
        {
            Rect r = g.horizontal ? new Rect(g.x + g.used, g.y, width, height) : new Rect(g.x, g.y + g.used, width, height);
            g.used += (g.horizontal ? width : height) + Spacing;
            g.across = Math.Max(g.across, g.horizontal ? height : width);
            return r;
        }

        static void Begin(bool horizontal)
        {
            Group p = Top;
            groups.Push(new Group
            {
                horizontal = horizontal,
                x = p.horizontal ? p.x + p.used : p.x,
                y = p.horizontal ? p.y : p.y + p.used,
                width = p.horizontal ? Math.Max(20f, p.width - p.used) : p.width
            });
        }

        static void End()
        {
            if (groups.Count < 2) return;
            Group g = groups.Pop();
            float used = Math.Max(0f, g.used - Spacing);
            if (g.horizontal) Advance(Top, used, g.across); else Advance(Top, g.width, used);
        }

        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text)
        {
            GuiFrame.Add(new Rect(screenRect.x, screenRect.y, screenRect.width, 20f), text, GUI.skin.label, text);
            groups.Push(new Group { x = screenRect.x + 6f, y = screenRect.y + 22f, width = screenRect.width - 12f });
            int depth = groups.Count;
            func(id);
            while (groups.Count >= depth) groups.Pop();
            // The rect comes back unchanged, so unlike Unity's GUILayout.Window the window never
            // moves or grows to fit its content.
            return screenRect;
        }

        public static void BeginArea(Rect screenRect, GUIStyle style) =>
            groups.Push(new Group { x = screenRect.x + style.pad, y = screenRect.y + style.pad, width = screenRect.width - 2f * style.pad });
        public static void EndArea() { if (groups.Count > 0) groups.Pop(); }
        public static void BeginHorizontal() => Begin(true);
        public static void EndHorizontal() => End();
        public static void BeginVertical() => Begin(false);
        public static void EndVertical() => End();
        /// <summary>
        /// Returns the scroll position unchanged and clips nothing; the scroll view lays out like a
        /// plain vertical group.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition) { Begin(false); return scrollPosition; }
        public static void EndScrollView() => End();

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) =>
            GuiFrame.Add(Next(style, text, 0f, options), text, style, text);

        public static void Label(string text, params GUILayoutOption[] options) => Label(text, GUI.skin.label, options);
        public static bool Button(string text, params GUILayoutOption[] options) => Button(text, GUI.skin.button, options);

        /// <summary>
        /// Unity's button fires on a mouse release inside it. Here it fires on the frame of a
        /// pending console click whose label matches the text, or of an unlabelled click whose
        /// pointer lies in the rect.
        /// </summary>
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            Rect r = Next(style, text, 0f, options);
            GuiFrame.Add(r, text, style, "[" + text + "]");
            return GuiFrame.Clicked(r, text);
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            Rect r = Next(GUI.skin.label, text, 0f, options);
            GuiFrame.Add(r, text, GUI.skin.label, (value ? "[x] " : "[ ] ") + text.Trim());
            return GuiFrame.Clicked(r, text) ? !value : value;
        }

        /// <summary>
        /// Always returns the value it was given, so unlike Unity's slider it can't be dragged; it
        /// only takes layout room, 16 pixels high unless a Height option is given.
        /// </summary>
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            Next(null, null, 16f, options);
            return value;
        }

        public static GUILayoutOption Width(float width) => new GUILayoutOption(0, width);
        public static GUILayoutOption Height(float height) => new GUILayoutOption(1, height);
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption(2, expand ? 1f : 0f);
    }

    // The record of one OnGUI pass: the texts shown, in drawing order, with their screen rects
    // (pixels, origin top-left). CORE's Host calls Begin before the pass and End after it.
    internal static class GuiFrame
    {
        internal struct Item { public Rect rect; public string text; }

        static List<Item> current = new List<Item>();
        internal static List<Item> Last { get; private set; } = new List<Item>();

        internal static void Begin()
        {
            current = new List<Item>();
            GUI.color = Color.white;
            GUI.enabled = true;
            GUI.matrix = Matrix4x4.identity;
            GUILayout.Reset();
        }

        internal static void End() => Last = current;

        static Rect ToScreen(Rect r)
        {
            Matrix4x4 m = GUI.matrix;
            // Only the matrix's x and y scale and translation are used; any rotation or skew that
            // Unity's GUI.matrix would apply is ignored.
            return new Rect(r.x * m.m00 + m.m03, r.y * m.m11 + m.m13, r.width * m.m00, r.height * m.m11);
        }

        internal static void Add(Rect r, string text, GUIStyle style, string shown)
        {
            if (string.IsNullOrEmpty(text) || GUI.color.a * style.normal.textColor.a <= 0.01f) return;
            current.Add(new Item { rect = ToScreen(r), text = shown });
        }

        internal static bool Clicked(Rect r, string text) => GUI.enabled && HostInput.TakeGuiClick(text, ToScreen(r));
    }
}
