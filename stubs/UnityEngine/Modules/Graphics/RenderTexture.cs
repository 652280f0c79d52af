// Stand-in for UnityEngine.RenderTexture: a plain stand-in written from this program's callers. Keeps its
// size and format; nothing renders into it.
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        private RenderTexture() : this(256, 256, 24) { }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            SetSize(width, height);
            this.depth = depth;
            this.format = format;
        }

        /// <summary>
        /// The readWrite argument is dropped here, while Unity uses it to choose linear or sRGB
        /// conversion.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }

        public RenderTexture(int width, int height, GraphicsFormat colorFormat, GraphicsFormat depthStencilFormat)
        {
            SetSize(width, height);
            graphicsFormat = colorFormat;
            this.depthStencilFormat = depthStencilFormat;
            depth = depthStencilFormat == GraphicsFormat.None ? 0 : 24;
        }

        public RenderTexture(RenderTexture other) : this(other.width, other.height, other.depth, other.format) { }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public GraphicsFormat depthStencilFormat { get; set; }

        private bool _created;

        public bool Create()
        {
            _created = true;
            return true;
        }

        public void Release() { _created = false; }
    }
}
