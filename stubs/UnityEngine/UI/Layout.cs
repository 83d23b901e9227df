// Stand-in for Unity's UI module (UnityEngine.UI.dll): layout groups that place their active children each frame (touches hit where they stand), and the canvas scaler.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
        public TextAnchor childAlignment = TextAnchor.UpperLeft;

        protected RectTransform rectTransform => transform as RectTransform;

        /// <summary>
        /// Places the children every frame in LateUpdate, whereas Unity rebuilds a layout only when
        /// it is marked dirty, through its layout rebuilder.
        /// </summary>
        protected virtual void LateUpdate()
        {
            var children = new List<RectTransform>();
            for (int i = 0; i < transform.childCount; i++)
            {
                var c = transform.GetChild(i) as RectTransform;
                // A child with a LayoutElement whose ignoreLayout is set is still placed here,
                // while Unity's layout groups leave such children out.
                if (null != c && c.gameObject.activeSelf) children.Add(c);
            }
            SetLayout(children);
        }

        protected abstract void SetLayout(List<RectTransform> children);

        // Where the children's block of the given size starts, from the left (axis 0) or the top (axis 1), as childAlignment puts it.
        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            Rect r = rectTransform.rect;
            float surplus = (axis == 0 ? r.width - padding.horizontal : r.height - padding.vertical) - requiredSpaceWithoutPadding;
            float alignment = (axis == 0 ? (int)childAlignment % 3 : (int)childAlignment / 3) * 0.5f;
            return (axis == 0 ? padding.left : padding.top) + surplus * alignment;
        }

        // Puts a child's top-left corner at (x, y) from the top-left corner of this rect, with the given size.
        protected static void SetChild(RectTransform child, float x, float y, Vector2 size)
        {
            child.anchorMin = child.anchorMax = new Vector2(0, 1);
            child.sizeDelta = size;
            child.anchoredPosition = new Vector2(x + size.x * child.pivot.x, -y - size.y * (1 - child.pivot.y));
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft, UpperRight, LowerLeft, LowerRight }
        public enum Axis { Horizontal, Vertical }
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

        public Corner startCorner = Corner.UpperLeft;
        public Axis startAxis = Axis.Horizontal;
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing = Vector2.zero;
        public Constraint constraint = Constraint.Flexible;
        public int constraintCount = 2;

        protected override void SetLayout(List<RectTransform> children)
        {
            int n = children.Count;
            if (n == 0) return;
            Rect r = rectTransform.rect;
            int countX, countY;
            if (constraint == Constraint.FixedColumnCount)
            {
                countX = constraintCount;
                countY = (n + countX - 1) / countX;
            }
            else if (constraint == Constraint.FixedRowCount)
            {
                countY = constraintCount;
                countX = (n + countY - 1) / countY;
            }
            else
            {
                countX = cellSize.x + spacing.x <= 0 ? int.MaxValue : Mathf.Max(1, Mathf.FloorToInt((r.width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
                countY = cellSize.y + spacing.y <= 0 ? int.MaxValue : Mathf.Max(1, Mathf.FloorToInt((r.height - padding.vertical + spacing.y + 0.001f) / (cellSize.y + spacing.y)));
            }

            int perMainAxis, actualX, actualY;
            if (startAxis == Axis.Horizontal)
            {
                perMainAxis = countX;
                actualX = Mathf.Clamp(countX, 1, n);
                actualY = Mathf.Clamp(countY, 1, Mathf.CeilToInt(n / (float)perMainAxis));
            }
            else
            {
                perMainAxis = countY;
                actualY = Mathf.Clamp(countY, 1, n);
                actualX = Mathf.Clamp(countX, 1, Mathf.CeilToInt(n / (float)perMainAxis));
            }

            float startX = GetStartOffset(0, actualX * cellSize.x + (actualX - 1) * spacing.x);
            float startY = GetStartOffset(1, actualY * cellSize.y + (actualY - 1) * spacing.y);
            for (int i = 0; i < n; i++)
            {
                int x = i % perMainAxis, y = i / perMainAxis;
                if (startAxis == Axis.Vertical) { x = i / perMainAxis; y = i % perMainAxis; }
                if ((int)startCorner % 2 == 1) x = actualX - 1 - x;
                if ((int)startCorner / 2 == 1) y = actualY - 1 - y;
                SetChild(children[i], startX + (cellSize.x + spacing.x) * x, startY + (cellSize.y + spacing.y) * y, cellSize);
            }
        }
    }

    // Children in a row (or a column), each keeping its own size.
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        protected abstract bool vertical { get; }

        /// <summary>
        /// Each child keeps its current rect size. Unity's group reads each child's minimum,
        /// preferred and flexible sizes, and can resize or expand children through
        /// childControlWidth, childControlHeight and childForceExpand; this stub does none of that.
        /// </summary>
        protected override void SetLayout(List<RectTransform> children)
        {
            int main = vertical ? 1 : 0;
            float total = -spacing;
            foreach (var c in children) total += (vertical ? c.rect.height : c.rect.width) + spacing;
            float pos = GetStartOffset(main, total);
            foreach (var c in children)
            {
                var size = new Vector2(c.rect.width, c.rect.height);
                float cross = GetStartOffset(1 - main, vertical ? size.x : size.y);
                SetChild(c, vertical ? cross : pos, vertical ? pos : cross, size);
                pos += (vertical ? size.y : size.x) + spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override bool vertical => false;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override bool vertical => true;
    }

    // Sets the canvas's scale factor from the screen size, as Unity's does each frame.
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }

        public ScaleMode uiScaleMode = ScaleMode.ConstantPixelSize;
        public float scaleFactor = 1;
        public Vector2 referenceResolution = new Vector2(800, 600);
        public float matchWidthOrHeight = 0;

        protected virtual void OnEnable() { Handle(); }
        protected virtual void Update() { Handle(); }

        protected virtual void Handle()
        {
            var canvas = GetComponent<Canvas>();
            if (null == canvas) return;
            if (uiScaleMode != ScaleMode.ScaleWithScreenSize)
            {
                canvas.scaleFactor = scaleFactor;
                return;
            }
            float logWidth = Mathf.Log(Screen.width / referenceResolution.x, 2);
            float logHeight = Mathf.Log(Screen.height / referenceResolution.y, 2);
            canvas.scaleFactor = Mathf.Pow(2, Mathf.Lerp(logWidth, logHeight, matchWidthOrHeight));
        }
    }
}
