// Stand-in for UnityEngine.UI.Graphic: a plain stand-in written from this program's callers.
// Keeps colour, material and raycast settings; when marked dirty it rebuilds its mesh through
// OnPopulateMesh and the mesh effects on its object. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour, ICanvasElement
    {
        private Material _material;
        private Color _color = Color.white;
        private bool _verticesDirty;
        private bool _materialDirty;
        private CanvasRenderer _canvasRenderer;

        public virtual Color color
        {
            get { return _color; }
            set
            {
                if (_color == value) return;
                _color = value;
                SetVerticesDirty();
            }
        }
        public RectTransform rectTransform { get { return (RectTransform)transform; } }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (_canvasRenderer == null) _canvasRenderer = GetComponent<CanvasRenderer>();
                if (_canvasRenderer == null) _canvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                return _canvasRenderer;
            }
        }

        /// <summary>
        /// Returns null here, where Unity gives the canvas's default UI material, so material and
        /// materialForRendering stay null until one is assigned.
        /// </summary>
        public virtual Material defaultMaterial { get { return null; } }
        public virtual Material material
        {
            get { return _material != null ? _material : defaultMaterial; }
            set
            {
                if (_material == value) return;
                _material = value;
                SetMaterialDirty();
            }
        }
        public virtual Material materialForRendering { get { return material; } }
        public virtual Texture mainTexture { get { return null; } }

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        public virtual void SetLayoutDirty()
        {
            if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }

        public virtual void SetVerticesDirty()
        {
            _verticesDirty = true;
            if (IsActive()) CanvasUpdateRegistry.RegisterCanvasElementForGraphicRebuild(this);
        }

        public virtual void SetMaterialDirty()
        {
            _materialDirty = true;
            if (IsActive()) CanvasUpdateRegistry.RegisterCanvasElementForGraphicRebuild(this);
        }

        public virtual void Rebuild(CanvasUpdate update)
        {
            if (update != CanvasUpdate.PreRender) return;
            if (_verticesDirty)
            {
                UpdateGeometry();
                _verticesDirty = false;
            }
            if (_materialDirty)
            {
                canvasRenderer.SetMaterial(materialForRendering, mainTexture);
                _materialDirty = false;
            }
        }

        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }

        protected virtual void UpdateGeometry()
        {
            using (var vh = new VertexHelper())
            {
                if (rectTransform.rect.width >= 0f && rectTransform.rect.height >= 0f) OnPopulateMesh(vh);
                foreach (var c in GetComponents<Component>())
                {
                    if (c is IMeshModifier m && (!(c is Behaviour b) || b.isActiveAndEnabled)) m.ModifyMesh(vh);
                }
                canvasRenderer.VertexCount = vh.currentVertCount;
            }
        }

        // The default mesh: one quad over the rect, in this graphic's colour.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = GetPixelAdjustedRect();
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        /// <summary>
        /// Returns the rect unchanged; Unity snaps it to whole pixels when the canvas is pixel
        /// perfect in a screen-space render mode.
        /// </summary>
        public Rect GetPixelAdjustedRect() { return rectTransform.rect; }

        public virtual void SetNativeSize() { }

        // No tween runs here: the target colour or alpha is applied at once.
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            var current = canvasRenderer.GetColor();
            if (useRGB) { current.r = targetColor.r; current.g = targetColor.g; current.b = targetColor.b; }
            if (useAlpha) current.a = targetColor.a;
            canvasRenderer.SetColor(current);
        }

        /// <summary>
        /// Duration and ignoreTimeScale are ignored and the alpha is set at once, where Unity
        /// tweens it over duration.
        /// </summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            canvasRenderer.SetAlpha(alpha);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }

        protected override void OnDisable()
        {
            CanvasUpdateRegistry.UnRegisterCanvasElementForRebuild(this);
            canvasRenderer.Clear();
            base.OnDisable();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            // Only the vertices are marked dirty; Unity also marks the layout dirty unless a
            // layout rebuild is already running.
            if (gameObject.activeInHierarchy) SetVerticesDirty();
        }
    }
}
