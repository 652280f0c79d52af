// Stand-in for UnityEngine.UI.Mask and RectMask2D: a plain stand-in written from this program's callers.
// They keep their settings; RectMask2D reports whether a point lies within its rect.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    public class Mask : UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
        public Graphic graphic { get { return GetComponent<Graphic>(); } }
        public virtual bool MaskEnabled() { return IsActive() && graphic != null; }
    }

    [DisallowMultipleComponent]
    public class RectMask2D : UIBehaviour
    {
        public Vector4 padding { get; set; }
        public RectTransform rectTransform { get { return (RectTransform)transform; } }

        public Rect canvasRect
        {
            get
            {
                var r = rectTransform.rect;
                return Rect.MinMaxRect(r.xMin + padding.x, r.yMin + padding.y, r.xMax - padding.z, r.yMax - padding.w);
            }
        }

        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            return !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
        }
    }
}
