// Stand-in for UnityEngine.Texture: a plain stand-in written from this program's callers. Nothing is
// drawn here; a texture keeps its size and settings.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Texture : Object
    {
        private int _width, _height;

        protected Texture() { }

        public virtual int width { get { return _width; } set { _width = value; } }
        public virtual int height { get { return _height; } set { _height = value; } }
        public virtual bool isReadable { get { return true; } }
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int mipmapCount { get; protected set; } = 1;
        public uint updateCount { get; protected set; }
        public Experimental.Rendering.GraphicsFormat graphicsFormat { get; protected set; } = Experimental.Rendering.GraphicsFormat.R8G8B8A8_UNorm;

        internal void SetSize(int w, int h)
        {
            _width = w;
            _height = h;
        }
    }
}
