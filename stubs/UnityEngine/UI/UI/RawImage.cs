// Stand-in for UnityEngine.UI.RawImage: a plain stand-in written from this program's callers.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        private Texture _texture;
        /// <summary>
        /// uvRect only feeds SetNativeSize here; Unity also maps it onto the mesh UVs.
        /// </summary>
        private Rect _uvRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get { return _texture; }
            set
            {
                if (_texture == value) return;
                _texture = value;
                SetVerticesDirty();
                SetMaterialDirty();
            }
        }

        public override Texture mainTexture { get { return _texture; } }

        public override void SetNativeSize()
        {
            if (_texture == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(_texture.width * _uvRect.width, _texture.height * _uvRect.height);
        }
    }
}
