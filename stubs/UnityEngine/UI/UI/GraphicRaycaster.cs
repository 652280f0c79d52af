// Stand-in for UnityEngine.UI.GraphicRaycaster: a plain stand-in written from this program's callers.
// Finds the raycast-target graphics of its canvas whose rect holds the pointer; later siblings lie on top.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects { None = 0, TwoD = 1, ThreeD = 2, All = 3 }

        public bool ignoreReversedGraphics { get; set; } = true;
        public BlockingObjects blockingObjects { get; set; }

        private Canvas Canvas { get { return GetComponent<Canvas>(); } }

        public override Camera eventCamera
        {
            get
            {
                var c = Canvas;
                if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay) return null;
                return c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }

        public override int sortOrderPriority { get { return Canvas != null ? Canvas.sortingOrder : base.sortOrderPriority; } }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var canvas = Canvas;
            if (canvas == null) return;
            var cam = eventCamera;
            var graphics = GetComponentsInChildren<Graphic>();
            for (int i = 0; i < graphics.Length; i++)
            {
                var g = graphics[i];
                if (!g.raycastTarget || !g.isActiveAndEnabled || g.GetComponentInParent<Canvas>() != canvas) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, cam)) continue;
                if (!g.Raycast(eventData.position, cam) || Blocked(g.transform, eventData.position, cam)) continue;
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = g.gameObject,
                    module = this,
                    depth = i,
                    sortingOrder = canvas.sortingOrder,
                    screenPosition = eventData.position,
                    worldPosition = g.transform.position,
                    worldNormal = -g.transform.forward,
                });
            }
        }

        // A canvas group that blocks no raycasts or a 2D rect mask that leaves the point out hides the graphic.
        private static bool Blocked(Transform t, Vector2 sp, Camera cam)
        {
            for (; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.blocksRaycasts) return true;
                var mask = t.GetComponent<RectMask2D>();
                if (mask != null && !mask.IsRaycastLocationValid(sp, cam)) return true;
                if (group != null && group.enabled && group.ignoreParentGroups) return false;
            }
            return false;
        }
    }
}
