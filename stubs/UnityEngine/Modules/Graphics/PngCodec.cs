// PNG reading and writing for the Texture2D stand-in (no Unity counterpart): decodes 8- and 16-bit
// non-interlaced PNGs and encodes RGBA/RGB 8-bit ones, with the zlib streams of the base library.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    internal static class PngCodec
    {
        private static readonly byte[] Signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        public static bool IsPng(byte[] data) { return data != null && data.Length > 24 && data.AsSpan(0, 8).SequenceEqual(Signature); }

        public static bool IsJpeg(byte[] data) { return data != null && data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8; }

        private static int BE32(byte[] d, int o) { return (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3]; }

        // Image size from the header: PNG's IHDR or JPEG's start-of-frame marker.
        public static bool TryReadSize(byte[] data, out int width, out int height)
        {
            width = height = 0;
            if (IsPng(data))
            {
                width = BE32(data, 16);
                height = BE32(data, 20);
                return width > 0 && height > 0;
            }
            if (!IsJpeg(data)) return false;
            int i = 2;
            while (i + 9 < data.Length)
            {
                if (data[i] != 0xFF) { i++; continue; }
                byte marker = data[i + 1];
                if (marker == 0xFF) { i++; continue; }
                if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
                int length = (data[i + 2] << 8) | data[i + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    height = (data[i + 5] << 8) | data[i + 6];
                    width = (data[i + 7] << 8) | data[i + 8];
                    return width > 0 && height > 0;
                }
                i += 2 + length;
            }
            return false;
        }

        // Pixels bottom row first, as Unity stores them; null when the PNG cannot be decoded here.
        public static Color32[] Decode(byte[] data, out int width, out int height)
        {
            width = height = 0;
            if (!IsPng(data)) return null;
            int depth = 0, colorType = 0, interlace = 0;
            byte[] palette = null, alphaTable = null;
            var idat = new MemoryStream();
            for (int o = 8; o + 8 <= data.Length;)
            {
                int len = BE32(data, o);
                string type = System.Text.Encoding.ASCII.GetString(data, o + 4, 4);
                int body = o + 8;
                // Chunk CRCs are never checked when reading, so a damaged chunk is taken as it
                // stands.
                if (len < 0 || body + len > data.Length) break;
                if (type == "IHDR")
                {
                    width = BE32(data, body);
                    height = BE32(data, body + 4);
                    depth = data[body + 8];
                    colorType = data[body + 9];
                    interlace = data[body + 12];
                }
                else if (type == "PLTE") palette = data.AsSpan(body, len).ToArray();
                else if (type == "tRNS") alphaTable = data.AsSpan(body, len).ToArray();
                else if (type == "IDAT") idat.Write(data, body, len);
                else if (type == "IEND") break;
                o = body + len + 4;
            }
            if (width <= 0 || height <= 0 || interlace != 0 || (depth != 8 && depth != 16)) return null;
            int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (channels == 0) return null;
            int bpp = channels * depth / 8, stride = width * bpp;
            var raw = new byte[(stride + 1) * height];
            idat.Position = 0;
            using (var z = new ZLibStream(idat, CompressionMode.Decompress))
            {
                int read = 0, n;
                while (read < raw.Length && (n = z.Read(raw, read, raw.Length - read)) > 0) read += n;
                if (read < raw.Length) return null;
            }
            var prev = new byte[stride];
            var line = new byte[stride];
            var pixels = new Color32[width * height];
            for (int y = 0; y < height; y++)
            {
                int filter = raw[y * (stride + 1)];
                Array.Copy(raw, y * (stride + 1) + 1, line, 0, stride);
                for (int x = 0; x < stride; x++)
                {
                    int a = x >= bpp ? line[x - bpp] : 0, b = prev[x], c = x >= bpp ? prev[x - bpp] : 0;
                    int add = filter switch { 1 => a, 2 => b, 3 => (a + b) / 2, 4 => Paeth(a, b, c), _ => 0 };
                    line[x] = (byte)(line[x] + add);
                }
                // For 16-bit images only the high byte of each big-endian sample is read, so the
                // pixels keep just 8 bits of precision.
                int step = depth / 8;
                for (int x = 0; x < width; x++)
                {
                    int p = x * bpp;
                    byte S(int ch) { return line[p + ch * step]; }
                    Color32 c32;
                    // The tRNS table is used only for palette images; a transparent key colour in
                    // a grey or RGB image is not applied, so such pixels stay opaque.
                    switch (colorType)
                    {
                        case 0: c32 = new Color32(S(0), S(0), S(0), 255); break;
                        case 2: c32 = new Color32(S(0), S(1), S(2), 255); break;
                        case 3:
                            int idx = line[p];
                            c32 = palette != null && idx * 3 + 2 < palette.Length
                                ? new Color32(palette[idx * 3], palette[idx * 3 + 1], palette[idx * 3 + 2], alphaTable != null && idx < alphaTable.Length ? alphaTable[idx] : (byte)255)
                                : new Color32(0, 0, 0, 255);
                            break;
                        case 4: c32 = new Color32(S(0), S(0), S(0), S(1)); break;
                        default: c32 = new Color32(S(0), S(1), S(2), S(3)); break;
                    }
                    pixels[(height - 1 - y) * width + x] = c32;
                }
                (prev, line) = (line, prev);
            }
            return pixels;
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        public static byte[] Encode(Color32[] pixels, int width, int height, bool alpha)
        {
            int bpp = alpha ? 4 : 3;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                // line[0] is never set and stays 0, so every row is written with filter type None.
                var line = new byte[width * bpp + 1];
                for (int y = height - 1; y >= 0; y--)
                {
                    for (int x = 0; x < width; x++)
                    {
                        // With null pixels every sample is zero, giving a black image (transparent
                        // when alpha is written).
                        var c = pixels == null ? default : pixels[y * width + x];
                        int p = 1 + x * bpp;
                        line[p] = c.r;
                        line[p + 1] = c.g;
                        line[p + 2] = c.b;
                        if (alpha) line[p + 3] = c.a;
                    }
                    z.Write(line, 0, line.Length);
                }
            }
            var png = new MemoryStream();
            png.Write(Signature, 0, 8);
            var header = new byte[13];
            WriteBE(header, 0, width);
            WriteBE(header, 4, height);
            header[8] = 8;
            header[9] = (byte)(alpha ? 6 : 2);
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void WriteBE(byte[] d, int o, int v)
        {
            d[o] = (byte)(v >> 24);
            d[o + 1] = (byte)(v >> 16);
            d[o + 2] = (byte)(v >> 8);
            d[o + 3] = (byte)v;
        }

        private static void Chunk(Stream s, string type, byte[] body)
        {
            var head = new byte[8];
            WriteBE(head, 0, body.Length);
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(body, 0, body.Length);
            // The checksum is the standard PNG CRC-32 over the type and body, not the length.
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8; i++) crc = Crc(crc, head[i]);
            foreach (var b in body) crc = Crc(crc, b);
            var tail = new byte[4];
            WriteBE(tail, 0, (int)~crc);
            s.Write(tail, 0, 4);
        }

        private static uint Crc(uint crc, byte b)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            return crc;
        }
    }
}
