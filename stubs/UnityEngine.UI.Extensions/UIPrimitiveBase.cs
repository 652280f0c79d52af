// Stand-in for UnityEngine.UI.Extensions.UIPrimitiveBase (the base of the extension's drawn primitives):
// a plain stand-in written from this program's callers. A maskable graphic with an optional sprite.
namespace UnityEngine.UI.Extensions
{
    public enum ResolutionMode { None, PerSegment, PerLine }

    public class UIPrimitiveBase : MaskableGraphic, ILayoutElement
    {
        private Sprite _sprite;

        public Sprite sprite { get { return _sprite; } set { if (_sprite != value) { _sprite = value; SetAllDirty(); } } }
        public ResolutionMode ImproveResolution { get; set; }
        public float Resolution { get; set; }
        public bool UseNativeSize { get; set; }
        public override Texture mainTexture { get { return _sprite != null ? _sprite.texture : null; } }

        public virtual float minWidth { get { return 0f; } }
        public virtual float preferredWidth { get { return _sprite != null ? _sprite.rect.width : 0f; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float preferredHeight { get { return _sprite != null ? _sprite.rect.height : 0f; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return 0; } }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
    }
}
