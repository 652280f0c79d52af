/*
 * Describes a text-to-speech voice that serializes to JSON under fixed property names. It compares
 * by value, so two configs with the same voice, language and speed are equal and hash alike.
 */
using System;
using Newtonsoft.Json;

namespace Core.Common
{
    /// <summary>
    /// A text-to-speech voice: the voice name, its language and speaking rate.
    /// </summary>
    [Serializable]
    public class VoiceConfig : IEquatable<VoiceConfig>
    {
        [JsonProperty("Voice")] public string Voice;
        [JsonProperty("LanguageCode")] public string LanguageCode;
        /// <summary>
        /// A config made by the empty constructor or read from JSON without "Speed" keeps the
        /// normal rate of 1.
        /// </summary>
        [JsonProperty("Speed")] public float Speed = 1f;

        public VoiceConfig()
        {
        }

        public VoiceConfig(string voice, string languageCode, float speed = 1f)
        {
            Voice = voice;
            LanguageCode = languageCode;
            Speed = speed;
        }

        /// <summary>
        /// Speed is compared exactly, so 1.0 and 1.0000001 count as different voices.
        /// </summary>
        public bool Equals(VoiceConfig other) =>
            other != null && Voice == other.Voice && LanguageCode == other.LanguageCode && Speed.Equals(other.Speed);

        public override bool Equals(object obj) => Equals(obj as VoiceConfig);

        public override int GetHashCode() => HashCode.Combine(Voice, LanguageCode, Speed);

        /// <summary>
        /// The invariant culture keeps the decimal point as a dot. Language "en-US", voice "A" and
        /// speed 1.5 give "en-US-A-1.5".
        /// </summary>
        public override string ToString() => $"{LanguageCode}-{Voice}-{Speed.ToString(System.Globalization.CultureInfo.InvariantCulture)}";
    }
}
