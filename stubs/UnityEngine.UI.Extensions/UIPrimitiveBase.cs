// Stand-in for UnityEngine.UI.Extensions.UIPrimitiveBase (the base of the extension's drawn primitives):
// a plain stand-in written from this program's callers. A maskable graphic with an optional sprite.
namespace UnityEngine.UI.Extensions
{

    public class UIPrimitiveBase : MaskableGraphic, ILayoutElement
    {
        private Sprite _sprite;
        public override Texture mainTexture { get { return _sprite != null ? _sprite.texture : null; } }

        public virtual float minWidth { get { return 0f; } }
        public virtual float preferredWidth { get { return _sprite != null ? _sprite.rect.width : 0f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float preferredHeight { get { return _sprite != null ? _sprite.rect.height : 0f; } }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
    }
}
