// Audio file reading for the AudioClip stand-in (no Unity counterpart). WAV (PCM 8/16/24/32-bit and 32-bit
// float) is decoded for real. No MPEG or Vorbis decoder exists here: for those the frame and page headers
// give the true channel count, frequency and length, and the samples are left silent.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    internal static class AudioDecoder
    {
        public static AudioClip Decode(byte[] data, AudioType type, string name)
        {
            if (data == null || data.Length < 4) throw new InvalidDataException("Audio data is empty");
            if (Ascii(data, 0, 4) == "RIFF") return Wav(data, name);
            if (Ascii(data, 0, 4) == "OggS") return Ogg(data, name);
            if (type == AudioType.WAV) throw new InvalidDataException("Not a WAV file");
            return Mpeg(data, name);
        }

        private static string Ascii(byte[] d, int o, int n) { return o + n <= d.Length ? Encoding.ASCII.GetString(d, o, n) : ""; }

        private static AudioClip Wav(byte[] d, string name)
        {
            if (Ascii(d, 8, 4) != "WAVE") throw new InvalidDataException("Not a WAV file");
            int format = 0, channels = 0, rate = 0, bits = 0, o = 12;
            while (o + 8 <= d.Length)
            {
                string id = Ascii(d, o, 4);
                int len = BitConverter.ToInt32(d, o + 4);
                int body = o + 8;
                if (id == "fmt ")
                {
                    format = BitConverter.ToUInt16(d, body);
                    channels = BitConverter.ToUInt16(d, body + 2);
                    rate = BitConverter.ToInt32(d, body + 4);
                    bits = BitConverter.ToUInt16(d, body + 14);
                    if (format == 0xFFFE && len >= 26) format = BitConverter.ToUInt16(d, body + 24);
                }
                else if (id == "data")
                {
                    if (channels <= 0 || rate <= 0 || bits <= 0) break;
                    len = Math.Min(len, d.Length - body);
                    int size = bits / 8, count = len / size;
                    var samples = new float[count - count % channels];
                    for (int i = 0; i < samples.Length; i++)
                    {
                        int p = body + i * size;
                        samples[i] = format == 3 && bits == 32 ? BitConverter.ToSingle(d, p)
                            : bits == 8 ? (d[p] - 128) / 128f
                            : bits == 16 ? BitConverter.ToInt16(d, p) / 32768f
                            : bits == 24 ? ((d[p] | (d[p + 1] << 8) | (d[p + 2] << 16)) << 8 >> 8) / 8388608f
                            : BitConverter.ToInt32(d, p) / 2147483648f;
                    }
                    var clip = AudioClip.Create(name, Math.Max(1, samples.Length / channels), channels, rate, false);
                    if (samples.Length > 0) clip.SetData(samples, 0);
                    return clip;
                }
                o = body + len + (len & 1);
            }
            throw new InvalidDataException("WAV file has no readable format or data chunk");
        }

        private static readonly int[][] Bitrates =
        {
            new[] { 0, 32, 64, 96, 128, 160, 192, 224, 256, 288, 320, 352, 384, 416, 448 },
            new[] { 0, 32, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 384 },
            new[] { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 },
            new[] { 0, 32, 48, 56, 64, 80, 96, 112, 128, 144, 160, 176, 192, 224, 256 },
            new[] { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 },
        };

        private static readonly int[] Rates = { 44100, 48000, 32000 };

        // Walks the MPEG audio frames to count samples.
        private static AudioClip Mpeg(byte[] d, string name)
        {
            int o = 0;
            if (Ascii(d, 0, 3) == "ID3" && d.Length > 10) o = 10 + ((d[6] << 21) | (d[7] << 14) | (d[8] << 7) | d[9]);
            long total = 0;
            int rate = 0, channels = 0, frames = 0;
            while (o + 4 <= d.Length)
            {
                if (d[o] != 0xFF || (d[o + 1] & 0xE0) != 0xE0) { o++; continue; }
                int version = (d[o + 1] >> 3) & 3, layer = (d[o + 1] >> 1) & 3;
                int bitrateIndex = d[o + 2] >> 4, rateIndex = (d[o + 2] >> 2) & 3, padding = (d[o + 2] >> 1) & 1;
                if (version == 1 || layer == 0 || bitrateIndex == 0 || bitrateIndex == 15 || rateIndex == 3) { o++; continue; }
                bool v1 = version == 3;
                int table = v1 ? (layer == 3 ? 0 : layer == 2 ? 1 : 2) : (layer == 3 ? 3 : 4);
                int bitrate = Bitrates[table][bitrateIndex] * 1000;
                int sampleRate = Rates[rateIndex] >> (v1 ? 0 : version == 2 ? 1 : 2);
                int perFrame = layer == 3 ? 384 : (layer == 1 && !v1) ? 576 : 1152;
                int length = layer == 3 ? (12 * bitrate / sampleRate + padding) * 4 : perFrame / 8 * bitrate / sampleRate + padding;
                if (length <= 0) { o++; continue; }
                rate = sampleRate;
                channels = ((d[o + 3] >> 6) & 3) == 3 ? 1 : 2;
                total += perFrame;
                frames++;
                o += length;
            }
            if (frames == 0) throw new InvalidDataException("No MPEG audio frames found");
            return AudioClip.Create(name, (int)total, channels, rate, false);
        }

        // The identification header gives channels and rate; the last page's granule position the length.
        private static AudioClip Ogg(byte[] d, string name)
        {
            int channels = 0, rate = 0;
            long granule = 0;
            for (int o = 0; o + 27 <= d.Length;)
            {
                if (Ascii(d, o, 4) != "OggS") break;
                long g = BitConverter.ToInt64(d, o + 6);
                int segments = d[o + 26], body = o + 27 + segments, size = 0;
                for (int i = 0; i < segments && o + 27 + i < d.Length; i++) size += d[o + 27 + i];
                if (channels == 0 && body + 16 <= d.Length && d[body] == 1 && Ascii(d, body + 1, 6) == "vorbis")
                {
                    channels = d[body + 11];
                    rate = BitConverter.ToInt32(d, body + 12);
                }
                if (g > 0) granule = g;
                o = body + size;
            }
            if (channels <= 0 || rate <= 0 || granule <= 0) throw new InvalidDataException("Not a readable Ogg Vorbis stream");
            return AudioClip.Create(name, (int)granule, channels, rate, false);
        }
    }
}
