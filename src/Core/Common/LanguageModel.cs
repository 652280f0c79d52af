/*
 * One entry of the title data's language list, read by Newtonsoft. Speech and
 * DesktopSpeechRecognitionConfig start as empty objects, so an entry without those keys still
 * gives non-null values.
 */
using System;
using Newtonsoft.Json;

namespace Core.Common
{
    /// <summary>
    /// One language the app offers, as described in the title data.
    /// </summary>
    [Serializable]
    public class LanguageModel
    {
        [JsonProperty("LanguageCode")] public string LanguageCode;
        [JsonProperty("Title")] public string Title;
        [JsonProperty("Rtl")] public bool Rtl;
        [JsonProperty("InitializationMessageText")] public string InitializationMessageText;
        [JsonProperty("Speech")] public LanguageSpeech Speech = new LanguageSpeech();
        [JsonProperty("DesktopSpeechRecognitionConfig")] public DesktopSpeechRecognitionConfig DesktopSpeechRecognitionConfig = new DesktopSpeechRecognitionConfig();

        /// <summary>
        /// Formats as the language code alone.
        /// </summary>
        public override string ToString() => LanguageCode;
    }
}
