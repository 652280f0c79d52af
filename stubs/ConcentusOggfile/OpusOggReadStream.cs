// Stands in for Concentus.Oggfile's OpusOggReadStream: a plain stand-in written from this program's
// callers. It reads the Ogg pages of a stream, joins their segments into packets, skips the
// OpusHead/OpusTags headers and decodes each audio packet with the real Concentus decoder into
// interleaved 16-bit samples.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Concentus.Oggfile
{
    public class OpusOggReadStream
    {
        private const int MaxFrameSize = 5760; // 120 ms at 48 kHz
        private readonly IOpusDecoder _decoder;
        private readonly Stream _stream;
        private readonly Queue<byte[]> _packets = new Queue<byte[]>();
        private readonly MemoryStream _partial = new MemoryStream();
        private bool _endOfStream;
        private int _headerPackets;
        private int _samplesToSkip;

        public OpusOggReadStream(IOpusDecoder decoder, Stream oggFileInput)
        {
            _decoder = decoder ?? throw new ArgumentNullException(nameof(decoder));
            _stream = oggFileInput ?? throw new ArgumentNullException(nameof(oggFileInput));
        }

        /// <summary>True while another audio packet can be read.</summary>
        public bool HasNextPacket => EnsurePacket();

        public string LastError { get; private set; }

        public int InputSampleRate { get; private set; }

        public int InputChannels { get; private set; }

        /// <summary>Decodes the next packet; null when there is none or it cannot be decoded.</summary>
        public short[] DecodeNextPacket()
        {
            if (!EnsurePacket())
            {
                return null;
            }
            var packet = _packets.Dequeue();
            var channels = _decoder.NumChannels;
            var output = new short[MaxFrameSize * channels];
            int samples;
            try
            {
                samples = _decoder.Decode(packet, output, MaxFrameSize, false);
            }
            catch (Exception e)
            {
                LastError = e.Message;
                return null;
            }
            var skip = Math.Min(_samplesToSkip, samples);
            _samplesToSkip -= skip;
            var result = new short[(samples - skip) * channels];
            Array.Copy(output, skip * channels, result, 0, result.Length);
            return result;
        }

        private bool EnsurePacket()
        {
            while (_packets.Count == 0 && !_endOfStream)
            {
                ReadPage();
            }
            return _packets.Count > 0;
        }

        private void ReadPage()
        {
            var header = new byte[27];
            // A page that lacks the OggS capture pattern ends the stream here instead of being
            // skipped over. Ogg pages also carry a CRC and a stream serial number, and this stub
            // checks neither, so pages of any other multiplexed logical stream are read as part of
            // this one.
            if (ReadFully(header, 27) < 27 || Encoding.ASCII.GetString(header, 0, 4) != "OggS")
            {
                _endOfStream = true;
                return;
            }
            var segmentCount = header[26];
            var lacing = new byte[segmentCount];
            if (ReadFully(lacing, segmentCount) < segmentCount)
            {
                _endOfStream = true;
                return;
            }
            foreach (var size in lacing)
            {
                var segment = new byte[size];
                if (ReadFully(segment, size) < size)
                {
                    _endOfStream = true;
                    return;
                }
                _partial.Write(segment, 0, size);
                if (size < 255)
                {
                    OnPacket(_partial.ToArray());
                    _partial.SetLength(0);
                }
            }
            if ((header[5] & 0x04) != 0)
            {
                _endOfStream = true; // last page of the stream
            }
        }

        private void OnPacket(byte[] packet)
        {
            if (_headerPackets == 0 && packet.Length >= 19 && Encoding.ASCII.GetString(packet, 0, 8) == "OpusHead")
            {
                _headerPackets = 1;
                InputChannels = packet[9];
                _samplesToSkip = BitConverter.ToUInt16(packet, 10);
                InputSampleRate = BitConverter.ToInt32(packet, 12);
                return;
            }
            // The OpusTags packet is only recognised and dropped here, while Concentus.Oggfile's
            // reader parses it into its Tags property.
            if (_headerPackets == 1 && packet.Length >= 8 && Encoding.ASCII.GetString(packet, 0, 8) == "OpusTags")
            {
                _headerPackets = 2;
                return;
            }
            if (_headerPackets == 0)
            {
                LastError = "The stream does not begin with an Opus header";
                _endOfStream = true;
                return;
            }
            _packets.Enqueue(packet);
        }

        private int ReadFully(byte[] buffer, int count)
        {
            var read = 0;
            while (read < count)
            {
                var n = _stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    break;
                }
                read += n;
            }
            return read;
        }
    }
}
