using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Core.Common;

namespace Core.Api.Tts
{
    /// <summary>
    /// One phrase to be voiced. Its key names the cached audio file, both on the server and under
    /// DirectoryPath.LocalAudioDir, so the same text and voice always map to the same file.
    /// </summary>
    public class SpeechLoadRequest
    {
        public readonly string Text;
        public readonly VoiceConfig VoiceConfig;

        public SpeechLoadRequest(string text, VoiceConfig voiceConfig)
        {
            Text = text ?? string.Empty;
            VoiceConfig = voiceConfig ?? new VoiceConfig();
        }

        public string Key => GetKey(Text, VoiceConfig);

        public static string GetKey(string text, VoiceConfig voiceConfig)
        {
            var voice = voiceConfig ?? new VoiceConfig();
            var source = $"{voice.LanguageCode}|{voice.Voice}|{voice.Speed.ToString(CultureInfo.InvariantCulture)}|{text}";
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(source));
            var builder = new StringBuilder(hash.Length * 2 + 4);
            foreach (var b in hash)
            {
                builder.Append(b.ToString("x2"));
            }

            return builder.Append(".mp3").ToString();
        }
    }
}
