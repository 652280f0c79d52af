// Stand-in for UnityEngine.UI.MaskableGraphic and the mesh-modifier interfaces: a plain stand-in written
// from this program's callers.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public interface IMeshModifier
    {
        void ModifyMesh(VertexHelper verts);
    }

    public interface IMaskable
    {
        void RecalculateMasking();
    }

    public interface IClippable
    {
        GameObject gameObject { get; }
        void RecalculateClipping();
        RectTransform rectTransform { get; }
        void Cull(Rect clipRect, bool validRect);
        void SetClipRect(Rect value, bool validRect);
    }

    public abstract class MaskableGraphic : Graphic, IMaskable, IClippable
    {
        [Serializable]
        public class CullStateChangedEvent : UnityEvent<bool> { }

        private bool _maskable = true;
        private CullStateChangedEvent _onCullStateChanged = new CullStateChangedEvent();

        public CullStateChangedEvent onCullStateChanged { get { return _onCullStateChanged; } set { _onCullStateChanged = value; } }
        public bool maskable { get { return _maskable; } set { _maskable = value; } }
        public bool isMaskingGraphic { get; set; }

        public virtual void RecalculateMasking() { SetMaterialDirty(); }
        public virtual void RecalculateClipping() { }

        // Culls the graphic when its rect lies wholly outside the clip rect; raises onCullStateChanged on change.
        public virtual void Cull(Rect clipRect, bool validRect)
        {
            var corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);
            var world = Rect.MinMaxRect(corners[0].x, corners[0].y, corners[2].x, corners[2].y);
            bool cull = !validRect || !clipRect.Overlaps(world);
            if (canvasRenderer.cull == cull) return;
            canvasRenderer.cull = cull;
            _onCullStateChanged.Invoke(cull);
        }

        private Rect _clipRect;
        private bool _validClip;

        public virtual void SetClipRect(Rect clipRect, bool validRect)
        {
            _clipRect = clipRect;
            _validClip = validRect;
        }
    }
}
