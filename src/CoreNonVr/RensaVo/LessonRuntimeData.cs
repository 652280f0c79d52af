/*
 * Holds one lesson step as deserialized by Newtonsoft.Json from snake_case JSON keys, with fields
 * for text, control settings and answers.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CoreNonVr.RensaVo
{
    public class LessonRuntimeData
    {
        /// <summary>
        /// This field is private but still filled during deserialization because it carries
        /// JsonProperty.
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        private string _type;
        /// <summary>
        /// This value is computed and never serialized; any type other than exactly "narrative",
        /// including null, gives false.
        /// </summary>
        [JsonIgnore]
        public bool IsNarrative => _type == "narrative";
        [JsonProperty(PropertyName = "heading")]
        public string Heading { get; set; }
        [JsonProperty(PropertyName = "description")]
        public string Description;
        [JsonProperty(PropertyName = "animation_end_time")]
        public float AnimationEndTime { get; set; }
        [JsonProperty(PropertyName = "control")]
        public string Control { get; set; }
        [JsonProperty(PropertyName = "control_texts")] 
        public string[] ControlText { get; set; }
        [JsonProperty(PropertyName = "voice_type")]
        public int VoiceType;
        [JsonProperty(PropertyName = "is_continue_button_shown")]
        public bool IsContinueButtonShown;
        [JsonProperty(PropertyName = "is_multiselect")]
        public bool IsMultiselect;
        [JsonProperty(PropertyName = "answers")]
        public List<ButtonListAnswer> Answers;
    }
}
