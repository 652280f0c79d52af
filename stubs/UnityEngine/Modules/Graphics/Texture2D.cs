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

        public Texture2D(int width, int height, GraphicsFormat format, TextureCreationFlags flags) : this(width, height, TextureFormat.RGBA32, (flags & TextureCreationFlags.MipChain) != 0)
        {
            graphicsFormat = format;
        }

        public TextureFormat format { get; private set; }
        public bool alphaIsTransparency { get; set; }

        private static Texture2D Solid(Color32 c)
        {
            var t = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            t.SetPixels32(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Repeat(c, 16)));
            return t;
        }

        public static Texture2D whiteTexture { get { return Solid(new Color32(255, 255, 255, 255)); } }
        public static Texture2D blackTexture { get { return Solid(new Color32(0, 0, 0, 255)); } }
        public static Texture2D grayTexture { get { return Solid(new Color32(128, 128, 128, 255)); } }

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
            _pixels = PngCodec.IsPng(data) ? PngCodec.Decode(data, out _, out _) : null;
            format = PngCodec.IsPng(data) ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            _encoded = (byte[])data.Clone();
            _modified = false;
            updateCount++;
            return true;
        }

        public bool LoadRawTextureData(byte[] data)
        {
            var px = Pixels;
            int bpp = format == TextureFormat.RGB24 ? 3 : format == TextureFormat.R8 || format == TextureFormat.Alpha8 ? 1 : 4;
            if (data == null || data.Length < px.Length * bpp) throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < px.Length; i++)
            {
                int o = i * bpp;
                px[i] = bpp switch
                {
                    1 => new Color32(data[o], data[o], data[o], format == TextureFormat.Alpha8 ? data[o] : (byte)255),
                    3 => new Color32(data[o], data[o + 1], data[o + 2], 255),
                    _ => format == TextureFormat.ARGB32 ? new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]) : new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]),
                };
            }
            Changed();
            return true;
        }

        public byte[] GetRawTextureData()
        {
            var px = Pixels;
            var data = new byte[px.Length * 4];
            for (int i = 0; i < px.Length; i++)
            {
                data[i * 4] = px[i].r;
                data[i * 4 + 1] = px[i].g;
                data[i * 4 + 2] = px[i].b;
                data[i * 4 + 3] = px[i].a;
            }
            return data;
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

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            Pixels[y * width + x] = color;
            Changed();
        }

        public Color[] GetPixels() { return GetPixels(0, 0, width, height); }
        public Color[] GetPixels(int miplevel) { return GetPixels(); }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    result[j * blockWidth + i] = Pixels[(y + j) * width + x + i];
            return result;
        }

        public Color32[] GetPixels32() { return (Color32[])Pixels.Clone(); }

        public void SetPixels(Color[] colors) { SetPixels(0, 0, width, height, colors); }
        public void SetPixels(Color[] colors, int miplevel) { SetPixels(colors); }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    Pixels[(y + j) * width + x + i] = colors[j * blockWidth + i];
            Changed();
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < width * height) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, Pixels, width * height);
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
        public void Apply(bool updateMipmaps) { Apply(updateMipmaps, false); }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { updateCount++; }

        public bool Reinitialize(int width, int height) { return Reinitialize(width, height, format, mipmapCount > 1); }

        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            SetSize(width, height);
            this.format = format;
            _pixels = null;
            Changed();
            return true;
        }

        public bool Resize(int width, int height) { return Reinitialize(width, height); }
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { return Reinitialize(width, height, format, hasMipMap); }

        public void Compress(bool highQuality) { }
    }
}
