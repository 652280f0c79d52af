// Stand-in for UnityEngine.UI.Image: a plain stand-in written from this program's callers.
// Keeps its sprite and fill settings; its mesh is a quad (cut to fillAmount when filled horizontally or
// vertically). Nothing is drawn.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        private Sprite _sprite;
        private Sprite _overrideSprite;
        private Type _type = Type.Simple;
        private FillMethod _fillMethod = FillMethod.Radial360;
        private float _fillAmount = 1f;

        public Sprite sprite
        {
            get { return _sprite; }
            set
            {
                if (_sprite == value) return;
                _sprite = value;
                SetAllDirty();
            }
        }

        public Sprite overrideSprite
        {
            get { return _overrideSprite != null ? _overrideSprite : _sprite; }
            set
            {
                if (_overrideSprite == value) return;
                _overrideSprite = value;
                SetAllDirty();
            }
        }
        public float fillAmount { get { return _fillAmount; } set { _fillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }
        public int fillOrigin { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;

        public override Texture mainTexture { get { return overrideSprite != null ? overrideSprite.texture : null; } }

        public override void SetNativeSize()
        {
            var s = overrideSprite;
            if (s == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = s.rect.size / pixelsPerUnitMultiplier;
            SetAllDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            base.OnPopulateMesh(vh);
            if (_type != Type.Filled || _fillAmount >= 1f) return;
            if (_fillMethod != FillMethod.Horizontal && _fillMethod != FillMethod.Vertical) return;
            var r = GetPixelAdjustedRect();
            int axis = _fillMethod == FillMethod.Horizontal ? 0 : 1;
            bool fromEnd = fillOrigin == 1;
            var v = new UIVertex();
            for (int i = 0; i < vh.currentVertCount; i++)
            {
                vh.PopulateUIVertex(ref v, i);
                float min = axis == 0 ? r.xMin : r.yMin, size = axis == 0 ? r.width : r.height;
                float t = size > 0f ? (v.position[axis] - min) / size : 0f;
                t = fromEnd ? 1f - (1f - t) * _fillAmount : t * _fillAmount;
                var p = v.position;
                // Only positions move; the UVs keep their full-quad values, where Unity trims the
                // UVs along with the fill.
                p[axis] = min + t * size;
                v.position = p;
                vh.SetUIVertex(v, i);
            }
        }

        public virtual float minWidth { get { return 0f; } }
        /// <summary>
        /// Divides the sprite's pixel size by pixelsPerUnitMultiplier alone; Unity also scales by
        /// the sprite's pixels per unit against the canvas reference pixels per unit.
        /// </summary>
        public virtual float preferredWidth { get { return overrideSprite != null ? overrideSprite.rect.width / pixelsPerUnitMultiplier : 0f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float preferredHeight { get { return overrideSprite != null ? overrideSprite.rect.height / pixelsPerUnitMultiplier : 0f; } }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
    }
}
