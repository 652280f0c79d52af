// Reads a video file's size, frame rate and length for the VideoPlayer stand-in (no Unity counterpart).
// MP4/MOV (ISO base media) headers are read: no video decoder exists here, so no frame is ever drawn.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Video
{
    /// <summary>
    /// Walk descends through the moov, trak, mdia, minf and stbl boxes, resetting the per-track
    /// fields at each trak. The first vide track with a nonzero width gives the size, and its
    /// sample count over duration/timescale gives the rate: 300 samples over 12000 ticks at
    /// timescale 1000 make 12 s and 25 fps. Each soun track adds one audio track, and a file with
    /// no video track gives an error.
    /// </summary>
    internal sealed class VideoFileInfo
    {
        public uint Width, Height;
        public ulong FrameCount;
        public double FrameRate;
        public ushort AudioTracks;

        public static VideoFileInfo Read(string path, out string error)
        {
            error = null;
            try
            {
                var info = new VideoFileInfo();
                using var stream = File.OpenRead(path);
                using var reader = new BinaryReader(stream);
                info.Walk(reader, stream.Length, null);
                if (info.Width == 0 || info.Height == 0) error = "VideoPlayer cannot play url : " + path + " (no video track found)";
                return error == null ? info : null;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                error = "VideoPlayer cannot play url : " + path;
                return null;
            }
        }

        private uint _trackWidth, _trackHeight, _timescale, _samples;
        private ulong _duration;
        private string _handler;

        private static uint U32(BinaryReader r)
        {
            var b = r.ReadBytes(4);
            return b.Length < 4 ? 0 : (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }

        private void Walk(BinaryReader r, long end, string parent)
        {
            var s = r.BaseStream;
            while (s.Position + 8 <= end)
            {
                long start = s.Position;
                ulong size = U32(r);
                string type = Encoding.ASCII.GetString(r.ReadBytes(4));
                if (size == 1) size = ((ulong)U32(r) << 32) | U32(r);
                else if (size == 0) size = (ulong)(end - start);
                long boxEnd = start + (long)size;
                if (size < 8 || boxEnd > end) return;
                switch (type)
                {
                    case "moov":
                    case "mdia":
                    case "minf":
                    case "stbl":
                        Walk(r, boxEnd, type);
                        break;
                    case "trak":
                        _trackWidth = _trackHeight = _timescale = _samples = 0;
                        _duration = 0;
                        _handler = null;
                        Walk(r, boxEnd, type);
                        if (_handler == "vide" && Width == 0)
                        {
                            Width = _trackWidth;
                            Height = _trackHeight;
                            FrameCount = _samples;
                            double seconds = _timescale > 0 ? (double)_duration / _timescale : 0;
                            FrameRate = seconds > 0 ? _samples / seconds : 0;
                        }
                        if (_handler == "soun") AudioTracks++;
                        break;
                    case "tkhd":
                        s.Position = boxEnd - 8;
                        _trackWidth = U32(r) >> 16;
                        _trackHeight = U32(r) >> 16;
                        break;
                    case "mdhd":
                        int version = r.ReadByte();
                        r.ReadBytes(3);
                        r.ReadBytes(version == 1 ? 16 : 8);
                        _timescale = U32(r);
                        _duration = version == 1 ? ((ulong)U32(r) << 32) | U32(r) : U32(r);
                        break;
                    case "hdlr":
                        r.ReadBytes(8);
                        _handler = Encoding.ASCII.GetString(r.ReadBytes(4));
                        break;
                    case "stts":
                        r.ReadBytes(4);
                        uint entries = U32(r);
                        for (uint i = 0; i < entries && s.Position + 8 <= boxEnd; i++)
                        {
                            _samples += U32(r);
                            U32(r);
                        }
                        break;
                }
                s.Position = boxEnd;
            }
        }
    }
}
