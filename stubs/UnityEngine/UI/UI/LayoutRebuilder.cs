// Stand-in for UnityEngine.UI.LayoutRebuilder: a plain stand-in written from this program's callers.
// No layout is computed here: a rebuild asks the layout elements and controllers under the rect for their
// input and layout calls, which keep their values; the rect sizes stay as set.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutRebuilder : ICanvasElement
    {
        private static readonly Dictionary<RectTransform, LayoutRebuilder> Pending = new Dictionary<RectTransform, LayoutRebuilder>();
        private readonly RectTransform _root;

        private LayoutRebuilder(RectTransform root) { _root = root; }

        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null || Pending.ContainsKey(rect)) return;
            var r = new LayoutRebuilder(rect);
            if (CanvasUpdateRegistry.TryRegisterCanvasElementForLayoutRebuild(r)) Pending[rect] = r;
        }

        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            new LayoutRebuilder(layoutRoot).Rebuild(CanvasUpdate.Layout);
        }

        public void Rebuild(CanvasUpdate executing)
        {
            if (executing != CanvasUpdate.Layout || _root == null) return;
            var elements = _root.GetComponentsInChildren<ILayoutElement>();
            var controllers = _root.GetComponentsInChildren<ILayoutController>();
            foreach (var e in elements) if (Alive(e)) e.CalculateLayoutInputHorizontal();
            foreach (var c in controllers) if (Alive(c)) c.SetLayoutHorizontal();
            foreach (var e in elements) if (Alive(e)) e.CalculateLayoutInputVertical();
            foreach (var c in controllers) if (Alive(c)) c.SetLayoutVertical();
        }

        private static bool Alive(object o) { return !(o is UIBehaviour b) || b.IsActive(); }

        public void LayoutComplete() { Pending.Remove(_root); }
        public void GraphicUpdateComplete() { }
        public bool IsDestroyed() { return false; }
    }
}
