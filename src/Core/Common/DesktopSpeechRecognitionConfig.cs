using System;
using Newtonsoft.Json;

namespace Core.Common
{
    /// <summary>
    /// How the desktop speech recognizers name a language.
    /// </summary>
    [Serializable]
    public class DesktopSpeechRecognitionConfig
    {
        [JsonProperty("WhisperCode")] public int WhisperCode;
    }
}
