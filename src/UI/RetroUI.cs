/*
 * Builds a retro terminal-style menu from legacy UI Text rows, plus static helpers for UI objects,
 * procedural textures, audio blips and the event system. RetroMenu owns a list of items whose
 * labels sit under one container. Pointer events from RetroMenuItemView and RetroAdjustButton, and
 * keyboard or pad input read in HandleKeyboard, all write the shared selected index and then call
 * Refresh, which repaints every row's prefix, value and color. RetroMenu is a plain class, so keys
 * are only read when a caller invokes HandleKeyboard. Each Add also reruns FitRows, so all rows
 * shrink together as the list grows.
 */
using System;
using System.Collections.Generic;
using Project.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace Project.UI
{
    public class RetroMenu
    {
        /// <summary>
        /// One menu row. Value, Minus and Plus are only created when Add receives an onAdjust
        /// callback.
        /// </summary>
        public class Item
        {
            public Text Label;
            public string Text;
            public Func<bool> IsEnabled;
            public Action OnSubmit;
            public Action<int> OnAdjust;
            public RetroAdjustButton Minus;
            public RetroAdjustButton Plus;
            public Text Value;
            /// <summary>
            /// A null IsEnabled means the row is always enabled. The delegate is re-run on every
            /// read, so a state change shows up on the next Refresh.
            /// </summary>
            public bool Enabled => IsEnabled == null || IsEnabled();
        }

        private readonly Transform container;
        private readonly Font font;
        private readonly int fontSize;
        private readonly List<Item> items = new List<Item>();
        /// <summary>
        /// Index into items. Nothing keeps it on an enabled row, and HandleKeyboard clamps it
        /// before use.
        /// </summary>
        private int selected;

        public Color NormalColor = new Color(0.25f, 0.65f, 0.35f);
        public Color SelectedColor = new Color(0.55f, 1f, 0.65f);
        public Color DisabledColor = new Color(0.15f, 0.3f, 0.18f);
        public FontStyle ItemFontStyle;
        public Action OnNavigate;
        public Action OnConfirm;

        public RetroMenu(Transform container, Font font, int fontSize)
        {
            this.container = container;
            this.font = font;
            this.fontSize = fontSize;
        }

        public int Count => items.Count;

        /// <summary>
        /// Rows are deactivated before Destroy because Unity defers destruction to the end of the
        /// frame; deactivating hides them at once and drops them out of layout.
        /// </summary>
        public void Clear()
        {
            foreach (var item in items)
            {
                if (item.Label != null)
                {
                    item.Label.gameObject.SetActive(false);
                    UnityEngine.Object.Destroy(item.Label.gameObject);
                }
            }
            items.Clear();
            selected = 0;
        }

        public Item Add(string text, Action onSubmit = null, Func<bool> isEnabled = null, Action<int> onAdjust = null)
        {
            var label = RetroUI.CreateText("Item_" + items.Count, container, font, fontSize, NormalColor, TextAnchor.MiddleLeft);
            label.raycastTarget = true;
            label.fontStyle = ItemFontStyle;
            label.horizontalOverflow = HorizontalWrapMode.Overflow;
            var rowSize = label.gameObject.AddComponent<LayoutElement>();
            // Natural row height is 1.55 times the font size, which FitRows may lower.
            rowSize.preferredHeight = fontSize * 1.55f;
            var item = new Item { Label = label, Text = text, IsEnabled = isEnabled, OnSubmit = onSubmit, OnAdjust = onAdjust };
            // Each closure below captures this index. Items are only appended, and Clear empties
            // the whole list, so the index stays valid for the row's lifetime.
            int index = items.Count;
            items.Add(item);

            var pointer = label.gameObject.AddComponent<RetroMenuItemView>();
            // Hover only moves the highlight to an enabled row, and only when it changes, so
            // OnNavigate does not fire repeatedly while the pointer rests on a row.
            pointer.Entered = () =>
            {
                if (!item.Enabled || selected == index) return;
                selected = index;
                OnNavigate?.Invoke();
                Refresh();
            };
            // The click side is ignored. Clicking the body of an adjustable row only selects it;
            // stepping is left to the + and - buttons.
            pointer.Clicked = side =>
            {
                if (!item.Enabled) return;
                selected = index;
                if (item.OnAdjust == null) Submit(item);
                Refresh();
            };

            // Controls are laid out leftward from the row's right edge. With fontSize 20, the plus
            // button is 48 px wide at offset 0, the value is 68 px wide at offset 48, and the
            // minus button is 48 px wide at offset 116.
            if (onAdjust != null)
            {
                const float padW = 2.4f;
                const float valueW = 3.4f;
                item.Plus = CreateAdjustButton(label, "[ + ]", 0f, fontSize * padW, () => Adjust(item, index, +1));
                item.Value = RetroUI.CreateText("Value", label.transform, font, fontSize, NormalColor, TextAnchor.MiddleCenter);
                item.Value.raycastTarget = false;
                item.Value.horizontalOverflow = HorizontalWrapMode.Overflow;
                PlaceRight(item.Value.rectTransform, fontSize * padW, fontSize * valueW);
                item.Minus = CreateAdjustButton(label, "[ - ]", fontSize * padW + fontSize * valueW, fontSize * padW, () => Adjust(item, index, -1));
            }

            Refresh();
            FitRows();
            return item;
        }

        // shrink every row's text so a tall menu fits the panel
        void FitRows()
        {
            // Each row gets an equal share of the container height after spacing and padding,
            // capped at the natural height. The font size is the row height divided by 1.4,
            // clamped to at most the original size. Example: height 300, 12 rows, spacing 4,
            // vertical padding 10, fontSize 24. Chrome is 44 + 10 = 54, the share is 246 / 12 =
            // 20.5 (below the natural 37.2), and the font size is floor(14.64) = 14.
            var rect = container as RectTransform;
            if (rect == null || items.Count == 0) return;
            float availableHeight = rect.rect.height;
            // A container with almost no height would give useless sizes, so the rows keep their
            // natural size.
            if (availableHeight <= 1f) return;

            var group = container.GetComponent<VerticalLayoutGroup>();
            float chrome = group != null ? group.spacing * (items.Count - 1) + group.padding.vertical : 0f;
            float rowHeight = Mathf.Min(fontSize * 1.55f, (availableHeight - chrome) / items.Count);
            int size = Mathf.Clamp(Mathf.FloorToInt(rowHeight / 1.4f), 8, fontSize);

            foreach (var item in items)
            {
                if (item.Label == null) continue;
                var layout = item.Label.GetComponent<LayoutElement>();
                if (layout != null) layout.preferredHeight = rowHeight;
                item.Label.fontSize = size;
                if (item.Value != null) item.Value.fontSize = size;
                if (item.Minus != null && item.Minus.Label != null) item.Minus.Label.fontSize = size;
                if (item.Plus != null && item.Plus.Label != null) item.Plus.Label.fontSize = size;
            }
        }

        /// <summary>
        /// The text may contain a tab to split the label from the right-hand value (see Refresh).
        /// </summary>
        public void SetText(Item item, string text)
        {
            item.Text = text;
            Refresh();
        }

        public void SelectFirstEnabled()
        {
            // If no row is enabled, selected stays 0 and Refresh shows no highlight, because a row
            // only counts as selected when it is enabled.
            selected = 0;
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Enabled) { selected = i; break; }
            }
            Refresh();
        }

        public void HandleKeyboard()
        {
            if (items.Count == 0) return;

            // Keyboard and D-pad up/down both move the highlight between rows
            var pad = GameInput.PadNavigate;
            // Only one move happens per call; up is tested first. A negative pad y moves up and a
            // positive one moves down.
            if (Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.UpArrow) || pad.y < 0) Move(-1);
            else if (Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.DownArrow) || pad.y > 0) Move(+1);

            var current = items[Mathf.Clamp(selected, 0, items.Count - 1)];
            // A disabled current row ignores adjust and confirm input.
            if (!current.Enabled) return;

            if (current.OnAdjust != null)
            {
                if (Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(KeyCode.LeftArrow) || pad.x < 0) { current.OnAdjust(-1); Refresh(); }
                else if (Input.GetKeyDown(KeyCode.D) || Input.GetKeyDown(KeyCode.RightArrow) || pad.x > 0) { current.OnAdjust(+1); Refresh(); }
            }

            if (GameInput.ConfirmPressed)
            {
                // On an adjustable row, confirm steps the value forward by one, so a single button
                // can cycle through the options.
                if (current.OnAdjust != null) current.OnAdjust(+1);
                else Submit(current);
                Refresh();
            }
        }

        /// <summary>
        /// Used by the + and - buttons. It selects the row and fires OnNavigate before applying the
        /// step.
        /// </summary>
        void Adjust(Item item, int index, int delta)
        {
            if (!item.Enabled || item.OnAdjust == null) return;
            selected = index;
            OnNavigate?.Invoke();
            item.OnAdjust(delta);
            Refresh();
        }

        RetroAdjustButton CreateAdjustButton(Text row, string text, float offsetFromRight, float width, Action onClick)
        {
            // The object name comes from the trimmed caption, for example "Adjust_[ + ]".
            var button = RetroUI.CreateText("Adjust_" + text.Trim(), row.transform, font, fontSize, NormalColor, TextAnchor.MiddleCenter);
            button.raycastTarget = true;
            button.fontStyle = FontStyle.Bold;
            button.horizontalOverflow = HorizontalWrapMode.Overflow;
            button.text = text;
            PlaceRight(button.rectTransform, offsetFromRight, width);
            var view = button.gameObject.AddComponent<RetroAdjustButton>();
            view.Label = button;
            view.Clicked = onClick;
            return view;
        }

        // Anchor a child of the row to its right edge, width px wide, offset from that edge.
        static void PlaceRight(RectTransform rt, float offsetFromRight, float width)
        {
            // The child stretches the row's full height and is pinned by its right edge. A
            // negative x moves it left from that edge by offsetFromRight.
            rt.anchorMin = new Vector2(1f, 0f);
            rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(1f, 0.5f);
            rt.sizeDelta = new Vector2(width, 0f);
            rt.anchoredPosition = new Vector2(-offsetFromRight, 0f);
        }

        /// <summary>
        /// OnConfirm fires before the row's own action.
        /// </summary>
        void Submit(Item item)
        {
            OnConfirm?.Invoke();
            item.OnSubmit?.Invoke();
        }

        void Move(int delta)
        {
            // Stepping wraps around, and adding Count keeps the value non-negative: from 0 with
            // -1, (0 - 1 + 4) % 4 = 3. The loop is capped at Count tries, so if every row is
            // disabled it stops back where it started instead of spinning.
            for (int attempts = 0; attempts < items.Count; attempts++)
            {
                selected = (selected + delta + items.Count) % items.Count;
                if (items[selected].Enabled) break;
            }
            OnNavigate?.Invoke();
            Refresh();
        }

        public void Refresh()
        {
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                if (item.Label == null) continue;
                // A disabled row that holds the index is not drawn as selected.
                bool isSelected = i == selected && item.Enabled;
                string text = item.Text ?? string.Empty;
                string value = string.Empty;
                // "Label\tValue" rows show the value near the row's right edge,
                // between the bracketed adjust controls
                int tab = text.IndexOf('\t');
                if (tab >= 0)
                {
                    value = text.Substring(tab + 1);
                    text = text.Substring(0, tab);
                }
                // The two-space prefix keeps unselected text aligned with the "> " marker.
                item.Label.text = (isSelected ? "> " : "  ") + text;
                // Disabled beats selected, and selected beats normal. The value and both buttons
                // share the label's color.
                var color = !item.Enabled ? DisabledColor : isSelected ? SelectedColor : NormalColor;
                item.Label.color = color;
                if (item.Value != null)
                {
                    item.Value.text = value;
                    item.Value.color = color;
                }
                if (item.Minus != null) item.Minus.SetBaseColor(color);
                if (item.Plus != null) item.Plus.SetBaseColor(color);
            }
        }
    }

    /// <summary>
    /// Text-only button that turns white while hovered and otherwise shows the base color pushed by
    /// RetroMenu.Refresh.
    /// </summary>
    public class RetroAdjustButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        public Text Label;
        public Action Clicked;
        private bool hovered;
        private Color baseColor = Color.white;

        public void SetBaseColor(Color color)
        {
            // Re-applies the color right away but keeps the hover highlight if the pointer is over
            // the button.
            baseColor = color;
            Apply();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            hovered = true;
            Apply();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            hovered = false;
            Apply();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            Clicked?.Invoke();
        }

        void Apply()
        {
            if (Label != null) Label.color = hovered ? Color.white : baseColor;
        }
    }

    /// <summary>
    /// Forwards pointer enter and click from a menu row to the delegates set in RetroMenu.Add.
    /// </summary>
    public class RetroMenuItemView : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler
    {
        public Action Entered;
        public Action<int> Clicked;

        public void OnPointerEnter(PointerEventData eventData)
        {
            Entered?.Invoke();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // The side defaults to +1 and stays +1 if the screen point can't be mapped into the
            // rect.
            int side = +1;
            var rt = transform as RectTransform;
            if (rt != null && RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, eventData.position, eventData.pressEventCamera, out Vector2 local))
                side = local.x < rt.rect.center.x - rt.rect.width * 0.1f ? -1 : +1;
            Clicked?.Invoke(side);
        }
    }

    public static class RetroUI
    {
        /// <summary>
        /// Cached after the first successful lookup, so the OS font search runs once.
        /// </summary>
        private static Font hudFont;

        // Terminal-style monospace: the first installed candidate, else Unity's
        // bundled proportional font as a last resort.
        public static Font HudFont
        {
            get
            {
                if (hudFont != null) return hudFont;
                try
                {
                    // 24 is the dynamic font's base size; Text components render it at their own
                    // fontSize.
                    hudFont = Font.CreateDynamicFontFromOSFont(new[] { "Consolas", "Lucida Console", "Courier New", "DejaVu Sans Mono" }, 24);
                }
                catch (Exception)
                {
                    hudFont = null;
                }
                // If no candidate could be loaded or the call threw, the built-in
                // LegacyRuntime.ttf is used.
                if (hudFont == null) hudFont = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
                return hudFont;
            }
        }

        public static GameObject CreateUIObject(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            // worldPositionStays is false, so the new object keeps its local layout values under
            // the parent.
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// Fills the parent exactly, with zero margins.
        /// </summary>
        public static void Stretch(RectTransform rt)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }

        /// <summary>
        /// The anchors are fractions of the parent with zero offsets. For example, (0, 0, 0.5, 1)
        /// fills the left half.
        /// </summary>
        public static void Place(RectTransform rt, float x0, float y0, float x1, float y1)
        {
            rt.anchorMin = new Vector2(x0, y0);
            rt.anchorMax = new Vector2(x1, y1);
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }

        /// <summary>
        /// Defaults are horizontal wrap, vertical overflow, rich text on and no raycasts; callers
        /// that need clicks turn raycastTarget back on.
        /// </summary>
        public static Text CreateText(string name, Transform parent, Font font, int size, Color color, TextAnchor alignment)
        {
            var go = CreateUIObject(name, parent);
            var text = go.AddComponent<Text>();
            text.font = font;
            text.fontSize = size;
            text.color = color;
            text.alignment = alignment;
            text.supportRichText = true;
            text.horizontalOverflow = HorizontalWrapMode.Wrap;
            text.verticalOverflow = VerticalWrapMode.Overflow;
            text.raycastTarget = false;
            return text;
        }

        public static Image CreateImage(string name, Transform parent, Color color)
        {
            var go = CreateUIObject(name, parent);
            var image = go.AddComponent<Image>();
            image.color = color;
            image.raycastTarget = false;
            return image;
        }

        public static Texture2D CreateScanlineTexture(float darkness)
        {
            // A 1x2 texture with a dark row and a clear row. With point filtering and Repeat wrap,
            // tiling it darkens every other line.
            var texture = new Texture2D(1, 2, TextureFormat.RGBA32, false);
            texture.filterMode = FilterMode.Point;
            texture.wrapMode = TextureWrapMode.Repeat;
            texture.SetPixel(0, 0, new Color(0f, 0f, 0f, darkness));
            texture.SetPixel(0, 1, new Color(0f, 0f, 0f, 0f));
            texture.Apply();
            return texture;
        }

        public static Texture2D CreateVignetteTexture(int width, int height, float strength)
        {
            var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            texture.wrapMode = TextureWrapMode.Clamp;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Pixel centers map to -1..1 across each axis.
                    float nx = (x + 0.5f) / width * 2f - 1f;
                    float ny = (y + 0.5f) / height * 2f - 1f;
                    // The sum of fourth powers stays near zero in the middle and climbs steeply
                    // near the edges, which gives a rounded-rectangle falloff. At nx = 0.5, ny = 0
                    // it is 0.0625; at the border it reaches 1, where alpha approaches strength.
                    float dist = Mathf.Clamp01(Mathf.Pow(Mathf.Abs(nx), 4f) + Mathf.Pow(Mathf.Abs(ny), 4f));
                    texture.SetPixel(x, y, new Color(0f, 0f, 0f, Mathf.SmoothStep(0f, strength, dist)));
                }
            }
            texture.Apply();
            return texture;
        }

        public static AudioClip CreateBlip(string name, float frequency, float duration, float volume)
        {
            // Mono at 44100 Hz, with at least one sample so a zero duration still makes a valid
            // clip. For example, 0.1 s gives 4410 samples.
            int length = Mathf.Max(1, (int)(44100 * duration));
            var data = new float[length];
            for (int i = 0; i < length; i++)
            {
                float t = i / 44100f;
                // A sine wave scaled by a linear fade from full volume down to zero at the last
                // sample.
                data[i] = Mathf.Sin(2f * Mathf.PI * frequency * t) * (1f - (float)i / length) * volume;
            }
            var clip = AudioClip.Create(name, length, 1, 44100, false);
            clip.SetData(data, 0);
            return clip;
        }

        public static void EnsureEventSystem()
        {
            // Reuses any existing EventSystem, otherwise creates one.
            var existing = UnityEngine.Object.FindAnyObjectByType<EventSystem>();
            if (existing == null)
            {
                var go = new GameObject("EventSystem");
                existing = go.AddComponent<EventSystem>();
            }
            // Drive the UI through the Input System module and drop any legacy
            // StandaloneInputModule.
            if (existing.GetComponent<InputSystemUIInputModule>() == null)
                existing.gameObject.AddComponent<InputSystemUIInputModule>().AssignDefaultActions();
            var legacy = existing.GetComponent<StandaloneInputModule>();
            // Destroy is deferred to the end of the frame, so the legacy module is gone from the
            // next frame on.
            if (legacy != null) UnityEngine.Object.Destroy(legacy);
        }
    }
}
