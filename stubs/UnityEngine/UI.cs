// Stand-in for the Unity engine's UI: RectTransform geometry, the layout that Canvas runs, and the UGUI,
// TextMeshPro and EventSystems types that the project calls. It draws nothing; the components hold data.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition, sizeDelta = new Vector2(100, 100);
        internal Rect lastRect;

        // A root's rect is its sizeDelta; a child's grows with the part of its parent between its anchors.
        public Rect rect
        {
            get
            {
                Rect p = ParentRect;
                float w = p.width * (anchorMax.x - anchorMin.x) + sizeDelta.x, h = p.height * (anchorMax.y - anchorMin.y) + sizeDelta.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        Rect ParentRect => parent is RectTransform p ? p.rect : new Rect();

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { Vector2 d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { Vector2 d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }

        // The pivot's place in the canvas; nothing is scaled or rotated.
        public Vector2 WorldPosition()
        {
            Rect p = ParentRect;
            var local = new Vector2(p.x + p.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x),
                p.y + p.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y)) + anchoredPosition;
            return parent is RectTransform pr ? pr.WorldPosition() + local : local;
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            Vector2 w = WorldPosition();
            fourCornersArray[0] = new Vector3(w.x + r.x, w.y + r.y, 0);
            fourCornersArray[1] = new Vector3(w.x + r.x, w.y + r.yMax, 0);
            fourCornersArray[2] = new Vector3(w.x + r.xMax, w.y + r.yMax, 0);
            fourCornersArray[3] = new Vector3(w.x + r.xMax, w.y + r.y, 0);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector2 w = WorldPosition();
            return new Vector3(position.x - w.x, position.y - w.y, position.z);
        }
    }

    public class Canvas : MonoBehaviour
    {
        // Lays out every object from the roots down, then tells each behaviour whose rect changed size.
        public static void ForceUpdateCanvases()
        {
            foreach (var root in PlayerLoop.roots.ToList()) Layout((RectTransform)root);
            foreach (var go in PlayerLoop.ActiveObjects.ToList())
            {
                var rt = (RectTransform)go.transform;
                Rect r = rt.rect;
                if (r.width == rt.lastRect.width && r.height == rt.lastRect.height) continue;
                rt.lastRect = r;
                foreach (var b in go.components.OfType<MonoBehaviour>().ToList()) b.Send("OnRectTransformDimensionsChange");
            }
        }

        static List<RectTransform> Children(RectTransform t) => t.children.Cast<RectTransform>().Where(c => c.gameObject.activeSelf).ToList();

        static void Layout(RectTransform t)
        {
            var go = t.gameObject;
            var kids = Children(t);
            var fitter = go.GetComponent<ContentSizeFitter>();
            // Only the vertical fit is applied here; horizontalFit is never read, while Unity also
            // sizes the width to its preferred value when that mode is set.
            if (fitter != null && fitter.verticalFit == ContentSizeFitter.FitMode.PreferredSize)
                t.sizeDelta.y = PreferredHeight(t) - t.rect.height + t.sizeDelta.y;
            var aspect = go.GetComponent<AspectRatioFitter>();
            if (aspect != null && aspect.aspectMode == AspectRatioFitter.AspectMode.EnvelopeParent && t.parent is RectTransform p)
            {
                Rect pr = p.rect;
                float w = Math.Max(pr.width, pr.height * aspect.aspectRatio);
                t.anchorMin = Vector2.zero;
                t.anchorMax = Vector2.one;
                t.anchoredPosition = Vector2.zero;
                t.sizeDelta = new Vector2(w - pr.width, w / aspect.aspectRatio - pr.height);
            }
            var vertical = go.GetComponent<VerticalLayoutGroup>();
            var grid = go.GetComponent<GridLayoutGroup>();
            // The childForceExpand flags are never read here, so children are not stretched to
            // fill spare space as Unity's VerticalLayoutGroup does when they are set.
            if (vertical != null)
            {
                float y = vertical.padding.top, width = t.rect.width - vertical.padding.left - vertical.padding.right;
                foreach (var c in kids)
                {
                    float h = vertical.childControlHeight ? PreferredHeight(c) : c.rect.height;
                    Place(c, vertical.padding.left, y, vertical.childControlWidth ? width : c.rect.width, h);
                    y += h + vertical.spacing;
                }
            }
            else if (grid != null)
            {
                // This stub always treats constraintCount as the column count, whatever constraint
                // holds, while Unity's Flexible constraint fits as many columns as the width
                // allows.
                int n = Math.Max(1, grid.constraintCount);
                for (int i = 0; i < kids.Count; i++)
                    Place(kids[i], grid.padding.left + i % n * (grid.cellSize.x + grid.spacing.x),
                        grid.padding.top + i / n * (grid.cellSize.y + grid.spacing.y), grid.cellSize.x, grid.cellSize.y);
            }
            kids.ForEach(Layout);
        }

        // Layout groups anchor the children they drive at their own upper-left corner.
        static void Place(RectTransform c, float x, float y, float width, float height)
        {
            c.anchorMin = c.anchorMax = new Vector2(0, 1);
            c.sizeDelta = new Vector2(width, height);
            c.anchoredPosition = new Vector2(x + width * c.pivot.x, -y - height * (1 - c.pivot.y));
        }

        static float PreferredHeight(RectTransform t)
        {
            var kids = Children(t);
            var vertical = t.GetComponent<VerticalLayoutGroup>();
            if (vertical != null)
                return vertical.padding.top + vertical.padding.bottom + kids.Sum(PreferredHeight) + vertical.spacing * Math.Max(0, kids.Count - 1);
            var grid = t.GetComponent<GridLayoutGroup>();
            if (grid != null)
            {
                int n = Math.Max(1, grid.constraintCount), rows = (kids.Count + n - 1) / n;
                return grid.padding.top + grid.padding.bottom + rows * grid.cellSize.y + Math.Max(0, rows - 1) * grid.spacing.y;
            }
            return t.GetComponent<TMPro.TextMeshProUGUI>()?.preferredHeight ?? 0;
        }
    }

    public class CanvasGroup : MonoBehaviour
    {
        public float alpha = 1;
    }

    public class Texture2D : Object
    {
        private BigGustave.Png _png;
        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // PNG only; false leaves the texture as it was.
        public bool LoadImage(byte[] data)
        {
            try { _png = BigGustave.Png.Open(data); }
            catch (Exception) { return false; }
            width = _png.Width;
            height = _png.Height;
            return true;
        }

        public byte[] EncodeToPNG() => (_png != null ? BigGustave.PngBuilder.FromPng(_png) : BigGustave.PngBuilder.Create(width, height, true)).Save();
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// The rect and pivot are ignored and the sprite keeps only its texture, while Unity uses
        /// them to choose the texture area and the sprite's origin.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private readonly List<Action> _listeners = new List<Action>();
        public void AddListener(Action call) => _listeners.Add(call);
        public void Invoke() => _listeners.ToList().ForEach(l => l());
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced }
        public Sprite sprite;
        public Type type;
        public float pixelsPerUnitMultiplier = 1;
        public bool preserveAspect;
    }

    public struct ColorBlock
    {
        public Color highlightedColor;
    }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
        public ColorBlock colors;
    }

    public class Mask : MonoBehaviour
    {
        public bool showMaskGraphic = true;
    }

    public class RectMask2D : MonoBehaviour { }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content, viewport;
        public bool horizontal = true, vertical = true;
        public float scrollSensitivity = 1;
        public Vector2 velocity;
    }

    public class VerticalLayoutGroup : MonoBehaviour
    {
        public bool childControlHeight = true, childControlWidth = true, childForceExpandHeight = true, childForceExpandWidth = true;
        public float spacing;
        public RectOffset padding = new RectOffset();
    }

    public class GridLayoutGroup : MonoBehaviour
    {
        public enum Constraint { Flexible, FixedColumnCount }
        public Vector2 cellSize = new Vector2(100, 100), spacing;
        public RectOffset padding = new RectOffset();
        public Constraint constraint;
        public int constraintCount = 2;
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained, PreferredSize }
        public FitMode horizontalFit, verticalFit;
    }

    public class AspectRatioFitter : MonoBehaviour
    {
        public enum AspectMode { None, EnvelopeParent }
        public AspectMode aspectMode;
        public float aspectRatio = 1;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }
    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
}

namespace TMPro
{
    public enum FontStyles { Normal, Bold }
    public enum TextAlignmentOptions { Left, Center }
    public enum TextOverflowModes { Overflow, Ellipsis }

    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text = "";
        public float fontSize = 36;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment;
        public UnityEngine.Vector4 margin;
        public bool enableAutoSizing;
        public TextOverflowModes overflowMode;

        // One line per line break, 1.2 times the font size each.
        public float preferredHeight => text.Split('\n').Length * fontSize * 1.2f;
    }
}
