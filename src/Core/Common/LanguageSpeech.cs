/*
 * Voice settings of one language, one per character and gender, filled from the title data by
 * Newtonsoft.
 */
using System;
using Newtonsoft.Json;

namespace Core.Common
{
    /// <summary>
    /// The voices of a language, by character and gender.
    /// </summary>
    [Serializable]
    public class LanguageSpeech
    {
        /// <summary>
        /// No field has an initial value, so a voice missing from the JSON stays null.
        /// </summary>
        [JsonProperty("DoctorFemale")] public VoiceConfig DoctorFemale;
        [JsonProperty("DoctorMale")] public VoiceConfig DoctorMale;
        [JsonProperty("PatientFemale")] public VoiceConfig PatientFemale;
        [JsonProperty("PatientMale")] public VoiceConfig PatientMale;
        [JsonProperty("AssistantFemale")] public VoiceConfig AssistantFemale;
        [JsonProperty("AssistantMale")] public VoiceConfig AssistantMale;
    }
}
