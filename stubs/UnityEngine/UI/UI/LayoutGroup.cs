// Stand-in for UnityEngine.UI.LayoutGroup and its horizontal, vertical and grid forms: a plain stand-in
// written from this program's callers. They keep their settings and report their children's summed
// sizes as their own; children are not moved (no layout is computed here).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        private RectOffset _padding = new RectOffset();
        private TextAnchor _childAlignment = TextAnchor.UpperLeft;

        public RectOffset padding { get { return _padding; } set { _padding = value; SetDirty(); } }
        public TextAnchor childAlignment { get { return _childAlignment; } set { _childAlignment = value; SetDirty(); } }
        protected RectTransform rectTransform { get { return (RectTransform)transform; } }

        // The active children that take part in layout.
        protected List<RectTransform> rectChildren
        {
            get
            {
                var list = new List<RectTransform>();
                foreach (Transform t in transform)
                {
                    if (!(t is RectTransform rt) || !t.gameObject.activeInHierarchy) continue;
                    var ignorer = t.GetComponent<ILayoutIgnorer>();
                    if (ignorer != null && ignorer.ignoreLayout) continue;
                    list.Add(rt);
                }
                return list;
            }
        }

        protected float Sum(int axis, bool preferred)
        {
            float total = 0f;
            foreach (var c in rectChildren)
            {
                var e = c.GetComponent<ILayoutElement>();
                // Takes the first ILayoutElement on the child; Unity's LayoutUtility weighs every
                // active element on the object by layoutPriority.
                total += e == null ? 0f : axis == 0 ? (preferred ? e.preferredWidth : e.minWidth) : (preferred ? e.preferredHeight : e.minHeight);
            }
            return total;
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return padding.horizontal + Sum(0, false); } }
        public virtual float preferredWidth { get { return padding.horizontal + Sum(0, true); } }
        public virtual float minHeight { get { return padding.vertical + Sum(1, false); } }
        public virtual float preferredHeight { get { return padding.vertical + Sum(1, true); } }
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }

        protected void SetDirty()
        {
            if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
        public bool reverseArrangement { get; set; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        /// <summary>
        /// Spacing is added to preferredWidth only, so minWidth stays padding plus summed minimums,
        /// where Unity adds the spacing between children to both.
        /// </summary>
        public override float preferredWidth { get { return base.preferredWidth + spacing * Mathf.Max(0, rectChildren.Count - 1); } }
        public override float preferredHeight { get { return padding.vertical + Max(1); } }

        private float Max(int axis)
        {
            float m = 0f;
            foreach (var c in rectChildren)
            {
                var e = c.GetComponent<ILayoutElement>();
                if (e != null) m = Mathf.Max(m, axis == 0 ? e.preferredWidth : e.preferredHeight);
            }
            return m;
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        /// <summary>
        /// As in HorizontalLayoutGroup, minHeight gets no spacing here, unlike Unity.
        /// </summary>
        public override float preferredHeight { get { return base.preferredHeight + spacing * Mathf.Max(0, rectChildren.Count - 1); } }
        public override float preferredWidth
        {
            get
            {
                float m = 0f;
                foreach (var c in rectChildren)
                {
                    var e = c.GetComponent<ILayoutElement>();
                    if (e != null) m = Mathf.Max(m, e.preferredWidth);
                }
                return padding.horizontal + m;
            }
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }

        public Corner startCorner { get; set; }
    }
}
