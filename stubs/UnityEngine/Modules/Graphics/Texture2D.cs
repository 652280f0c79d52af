// Stand-in for UnityEngine.Texture2D: a plain stand-in written from this program's callers. Pixels are
// kept in memory (bottom row first); LoadImage keeps the encoded bytes, reads the size from the PNG/JPEG
// header and decodes PNG pixels. EncodeToPNG encodes the pixels for real (or gives back the loaded PNG
// bytes while unchanged). No JPEG encoder exists here: EncodeToJPG gives back loaded JPEG bytes while
// unchanged, else PNG bytes of the pixels.
using System;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private Color32[] _pixels;
        private byte[] _encoded;
        private bool _modified;

        // A blank placeholder for a texture field no asset fills.
        private Texture2D() : this(2, 2, TextureFormat.RGBA32, false) { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            SetSize(width, height);
            format = textureFormat;
            mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear) : this(width, height, textureFormat, mipCount > 1, linear) { }

        /// <summary>
        /// format stays RGBA32 whatever GraphicsFormat is given, while Unity reports the
        /// TextureFormat matching it.
        /// </summary>
        public Texture2D(int width, int height, GraphicsFormat format, TextureCreationFlags flags) : this(width, height, TextureFormat.RGBA32, (flags & TextureCreationFlags.MipChain) != 0)
        {
            graphicsFormat = format;
        }

        public TextureFormat format { get; private set; }

        private Color32[] Pixels
        {
            get
            {
                if (_pixels == null || _pixels.Length != width * height) _pixels = new Color32[Math.Max(0, width * height)];
                return _pixels;
            }
        }

        private void Changed()
        {
            _modified = true;
        }

        public bool LoadImage(byte[] data) { return LoadImage(data, false); }

        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || !PngCodec.TryReadSize(data, out var w, out var h))
            {
                // Unity leaves an 8x8 placeholder when the data is not an image it can read.
                SetSize(8, 8);
                _pixels = null;
                _encoded = null;
                return false;
            }
            SetSize(w, h);
            // JPEG data, or a PNG this decoder rejects, leaves _pixels null, so the pixels read
            // back as zero until set, whereas Unity decodes the image. markNonReadable is ignored
            // and isReadable stays true.
            _pixels = PngCodec.IsPng(data) ? PngCodec.Decode(data, out _, out _) : null;
            format = PngCodec.IsPng(data) ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            _encoded = (byte[])data.Clone();
            _modified = false;
            updateCount++;
            return true;
        }

        public byte[] EncodeToPNG()
        {
            if (!_modified && _encoded != null && PngCodec.IsPng(_encoded)) return (byte[])_encoded.Clone();
            return PngCodec.Encode(Pixels, width, height, true);
        }

        public byte[] EncodeToJPG() { return EncodeToJPG(75); }

        public byte[] EncodeToJPG(int quality)
        {
            if (!_modified && _encoded != null && PngCodec.IsJpeg(_encoded)) return (byte[])_encoded.Clone();
            return PngCodec.Encode(Pixels, width, height, false);
        }

        public Color GetPixel(int x, int y)
        {
            if (width == 0 || height == 0) return Color.clear;
            x = Wrap(x, width);
            y = Wrap(y, height);
            return Pixels[y * width + x];
        }

        private int Wrap(int v, int size)
        {
            if (wrapMode == TextureWrapMode.Repeat) return ((v % size) + size) % size;
            return Math.Clamp(v, 0, size - 1);
        }

        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * width - 0.5f, y = v * height - 0.5f;
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            var bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            var top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(bottom, top, fy);
        }

        public Color[] GetPixels() { return GetPixels(0, 0, width, height); }
        /// <summary>
        /// The mip level is ignored and the full-size pixels come back, where Unity returns the
        /// smaller array of that level.
        /// </summary>
        public Color[] GetPixels(int miplevel) { return GetPixels(); }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    result[j * blockWidth + i] = Pixels[(y + j) * width + x + i];
            return result;
        }

        public void SetPixels(Color[] colors) { SetPixels(0, 0, width, height, colors); }
        /// <summary>
        /// The mip level is ignored and level 0 is written.
        /// </summary>
        public void SetPixels(Color[] colors, int miplevel) { SetPixels(colors); }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    Pixels[(y + j) * width + x + i] = colors[j * blockWidth + i];
            Changed();
        }

        // Nothing is ever drawn here, so the screen and render textures read back as cleared pixels.
        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var px = Pixels;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                {
                    int x = destX + i, y = destY + j;
                    if (x >= 0 && y >= 0 && x < width && y < height) px[y * width + x] = new Color32(0, 0, 0, 255);
                }
            Changed();
        }

        public void Apply() { Apply(true, false); }
        /// <summary>
        /// Only updateCount advances; makeNoLongerReadable is ignored, so isReadable stays true,
        /// unlike Unity.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { updateCount++; }
    }
}
