// The backend stand-in's model functions (llm, tts, transcribe), written from this program's callers
// (ApiLargeLanguageModel, TtsLoader, Transcriber). No model runs here: each answer is worked out from the
// request. The language model answers with what it was asked (the report's scroller, "report-scroll", with
// the number of the report row that shares the most words with the exchange it is given), the speech
// synthesis gives silence as long as the text takes to say, and the transcription states the length and
// loudness of the audio it got.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Backend
{
    public static class Models
    {
        private const int Rate = 16000;
        private const double WordsPerSecond = 2.5;

        public static string Chat(JsonNode asked)
        {
            var messages = asked["Messages"].AsArray();
            var question = (string)messages.LastOrDefault(m => (string)m["role"] == "user")?["content"] ?? "";
            if ((string)asked["Model"] == "report-scroll") return Section(messages, question);
            var words = question.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length;
            return $"{(string)asked["Model"]}: you asked \"{question}\" ({words} words, after {messages.Count - 1} earlier messages).";
        }

        // The system prompt lists the report's rows, a line each ending in "<number> - <text>": the first row
        // that shares the most words with the question, or -1 when none shares any.
        private static string Section(JsonArray messages, string question)
        {
            var asked = Words(question);
            var (number, shared) = ("-1", 0);
            foreach (var prompt in messages.Where(m => (string)m["role"] == "system"))
                foreach (Match row in Regex.Matches((string)prompt["content"] ?? "", @"(\d+) - (.*)$", RegexOptions.Multiline))
                {
                    var common = Words(row.Groups[2].Value).Count(asked.Contains);
                    if (common > shared) (number, shared) = (row.Groups[1].Value, common);
                }
            return number;
        }

        private static HashSet<string> Words(string text) =>
            Regex.Matches(text.ToLowerInvariant(), @"\w+").Select(m => m.Value).ToHashSet();

        // A mono 16-bit WAV of silence, as long as the words take to say at the asked speed.
        public static byte[] Speech(string text, double speed)
        {
            var words = (text ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length;
            return Wav(new short[(int)(Rate * words / (WordsPerSecond * (speed > 0 ? speed : 1)))], Rate);
        }

        // A mono 16-bit PCM WAV of the samples at the rate.
        private static byte[] Wav(short[] samples, int rate)
        {
            using var stream = new MemoryStream();
            using var w = new BinaryWriter(stream);
            w.Write(Encoding.ASCII.GetBytes("RIFF"));
            w.Write(36 + samples.Length * 2);
            w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16);
            w.Write((short)1);
            w.Write((short)1);
            w.Write(rate);
            w.Write(rate * 2);
            w.Write((short)2);
            w.Write((short)16);
            w.Write(Encoding.ASCII.GetBytes("data"));
            w.Write(samples.Length * 2);
            foreach (var sample in samples) w.Write(sample);
            w.Flush();
            return stream.ToArray();
        }

        // Reads a PCM WAV (16-bit) and states its length and its loudness (RMS, in dB of full scale).
        public static string Transcribe(byte[] wav)
        {
            if (wav.Length < 12 || Encoding.ASCII.GetString(wav, 0, 4) != "RIFF" || Encoding.ASCII.GetString(wav, 8, 4) != "WAVE")
                throw new InvalidDataException("Not a WAV file");
            int channels = 0, rate = 0, bits = 0, o = 12;
            while (o + 8 <= wav.Length)
            {
                var id = Encoding.ASCII.GetString(wav, o, 4);
                var length = BitConverter.ToInt32(wav, o + 4);
                if (id == "fmt ")
                {
                    channels = BitConverter.ToInt16(wav, o + 10);
                    rate = BitConverter.ToInt32(wav, o + 12);
                    bits = BitConverter.ToInt16(wav, o + 22);
                }
                else if (id == "data" && bits == 16 && channels > 0 && rate > 0)
                {
                    var count = Math.Min(length, wav.Length - o - 8) / 2;
                    double sum = 0;
                    for (var i = 0; i < count; i++)
                    {
                        var sample = BitConverter.ToInt16(wav, o + 8 + i * 2) / 32768.0;
                        sum += sample * sample;
                    }
                    var seconds = (double)count / channels / rate;
                    var rms = count == 0 ? 0 : Math.Sqrt(sum / count);
                    var loudness = rms > 0 ? (20 * Math.Log10(rms)).ToString("F1", CultureInfo.InvariantCulture) + " dBFS" : "silent";
                    return $"Audio of {seconds.ToString("F2", CultureInfo.InvariantCulture)} s, loudness {loudness}";
                }
                o += 8 + length + (length & 1);
            }
            throw new InvalidDataException("Not a 16-bit PCM WAV file");
        }
    }
}
