// Stand-in for Unity's uGUI (Canvas, CanvasGroup, UnityEngine.UI components): only what the game's
// scripts call. The components hold their values and draw nothing; a vertical layout group places
// its children when the console player reads the screen.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Font : Object
    {
        /// <summary>
        /// Ignores size and loads no glyphs, keeping only the first name, whereas Unity creates a
        /// dynamic font from the operating system's fonts.
        /// </summary>
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) => new Font { name = fontnames[0] };
    }

    public enum FontStyle { Normal, Bold }
    /// <summary>
    /// Unity's TextAnchor also has LowerRight, which this stub leaves out.
    /// </summary>
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
    /// <summary>
    /// Unity has ScreenSpaceCamera between these two, so WorldSpace is 1 here but 2 in Unity.
    /// </summary>
    public enum RenderMode { ScreenSpaceOverlay, WorldSpace }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public Camera worldCamera { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public int vertical => top + bottom;
    }

    // A rough size estimate for text: every character is 0.55 em wide, a line is 1.15 em high.
    internal static class TextMetrics
    {
        internal static float CharWidth(int fontSize) => fontSize * 0.55f;

        internal static int Lines(string text, int fontSize, float wrapWidth)
        {
            int lines = 0;
            foreach (string line in HostInput.Plain(text ?? "").Split('\n'))
                lines += wrapWidth > 0f ? Math.Max(1, (int)Math.Ceiling(line.Length * CharWidth(fontSize) / wrapWidth)) : 1;
            return lines;
        }

        internal static float Width(string text, int fontSize)
        {
            int longest = 0;
            foreach (string line in HostInput.Plain(text ?? "").Split('\n')) longest = Math.Max(longest, line.Length);
            return longest * CharWidth(fontSize);
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public float lineSpacing { get; set; } = 1f;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;

        /// <summary>
        /// Estimated from character counts by TextMetrics rather than measured from the font, as
        /// Unity does.
        /// </summary>
        public float preferredHeight =>
            TextMetrics.Lines(text, fontSize, horizontalOverflow == HorizontalWrapMode.Wrap && rectTransform != null
                ? rectTransform.rect.width : 0f) * fontSize * 1.15f * lineSpacing;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Filled }
        public enum FillMethod { Horizontal }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; }
        public float fillAmount { get; set; } = 1f;
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }

    public class Shadow : UIBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }

    public class Outline : Shadow { }

    public class RectMask2D : UIBehaviour { }

    public class GraphicRaycaster : UIBehaviour { }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }

        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public float matchWidthOrHeight { get; set; }
        public float dynamicPixelsPerUnit { get; set; } = 1f;
    }

    public class LayoutElement : UIBehaviour
    {
        public float preferredHeight { get; set; } = -1f;
    }

    public class VerticalLayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public float spacing { get; set; }
        public TextAnchor childAlignment { get; set; }
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;

        // Stacks the active children from the top, as the layout pass would before drawing.
        internal void Apply()
        {
            if (!(transform is RectTransform rt)) return;
            Rect r = rt.rect;
            float y = padding.top;
            for (int i = 0; i < rt.childCount; i++)
            {
                if (!(rt.GetChild(i) is RectTransform c) || !c.gameObject.activeSelf) continue;
                Rect cr = c.rect;
                float w = childControlWidth ? r.width - padding.left - padding.right : cr.width, h = cr.height;
                if (childControlHeight)
                {
                    var le = c.GetComponent<LayoutElement>();
                    var tx = c.GetComponent<Text>();
                    h = le != null && le.preferredHeight >= 0f ? le.preferredHeight : tx != null ? tx.preferredHeight : 0f;
                }
                Vector2 pv = c.pivot;
                c.Place(new Vector2(0f, 1f), new Vector2(w, h), new Vector2(padding.left + w * pv.x, -(y + h * (1f - pv.y))));
                y += h + spacing;
            }
        }
    }
}
