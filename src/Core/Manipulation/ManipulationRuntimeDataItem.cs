/*
 * Holds one manipulation step as Newtonsoft.Json deserializes it, keeping some raw strings private
 * and exposing them through parsing properties. Mannequin parameters are a semicolon-separated
 * string whose first field is read as the BLE cycle count. Snap and answer-type strings become Opt
 * values, with empty meaning none. Helper methods turn the answer list into report text and the
 * numeric voice type into a character role and gender.
 */
using Core.Books;
using Core.Common;
using Core.SpeechKit;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Core.Manipulation
{
    public class ManipulationRuntimeDataItem : IManipulationReportInfoItem
    {
        [JsonProperty(PropertyName = "type")]
        private string _type;

        [JsonProperty(PropertyName = "description")]
        public string Description;

        [JsonProperty(PropertyName = "voice_type")]
        public int VoiceType;

        [JsonIgnore]
        public bool IsNarrative => _type == "narrative";

        [JsonProperty(PropertyName = "heading")]
        public string Heading { get; set; }

        [JsonProperty(PropertyName = "animation_end_time")]
        public float AnimationEndTime { get; set; }

        [JsonProperty(PropertyName = "mannequin_parameters")]
        private string _mannequinParameters;

        [JsonIgnore]
        public int BleCyclesCount
        {
            get
            {
                // Example: "5;30" gives 5, while "x;30", null or an empty string all give 0.
                if (_mannequinParameters.IsNullOrEmpty()) return 0;
                return int.TryParse(_mannequinParameters.Split(';').First(), out int count)
                    ? count
                    : 0;
            }
        }

        [JsonIgnore]
        public bool IsCanUseMannequin => _mannequinParameters.IsCorrect();

        [JsonProperty(PropertyName = "action_label")]
        public string ActionLabel { get; set; }

        [JsonProperty(PropertyName = "control")]
        public string Control { get; set; }

        [JsonProperty(PropertyName = "control_text")]
        public string[] ControlText { get; set; }

        [JsonProperty(PropertyName = "snap_vr")]
        private string _snapVR;

        /// <summary>
        /// Null or empty text yields None; any other string converts implicitly to a present Opt.
        /// </summary>
        [JsonIgnore]
        public Opt<string> SnapVR => _snapVR.IsNullOrEmpty() ? Opt<string>.None() : _snapVR;

        [JsonProperty(PropertyName = "answer_type")]
        private string _answerType;

        [JsonIgnore]
        public Opt<AnswerType> AnswerType => _answerType.IsNullOrEmpty() ? Opt<AnswerType>.None() : FromString(_answerType);

        /// <summary>
        /// Matching is exact and case-sensitive, so "buttonlist" throws here and makes the
        /// AnswerType getter throw as well.
        /// </summary>
        private static AnswerType FromString(string input) => input switch
        {
            "ButtonList" => Manipulation.AnswerType.ButtonList,
            "ButtonGroup" => Manipulation.AnswerType.ButtonGroup,
            "Button3DPointer" => Manipulation.AnswerType.Button3DPointer,
            _ => throw new ArgumentOutOfRangeException(nameof(input), input, null),
        };

        [JsonProperty(PropertyName = "is_multiselect")]
        public bool IsMultiselect;
        
        [JsonProperty(PropertyName = "is_critical")]
        public bool IsCritical;
        
        [JsonProperty(PropertyName = "comment")]
        public string CriticalComment;

        [JsonProperty(PropertyName = "answers")]
        public List<ButtonListAnswer> Answers;

        /// <summary>
        /// With no correct answers this returns an empty string, with one it returns that answer,
        /// and with several it joins them with newlines, so A and C give "A\nC". Any exception,
        /// including one from a null Answers list, is logged and turned into an empty string.
        /// </summary>
        public string GetCorrectAnswer()
        {
            try
            {
                var correctAnswers = Answers
                    .Where(i => i.IsCorrect)
                    .Select(i => i.Answer)
                    .ToList();

                return correctAnswers.Count switch
                {
                    0 => string.Empty,
                    1 => correctAnswers.First(),
                    _ => string.Join("\n", correctAnswers),
                };
            }
            catch (Exception ex)
            {
                Debug.LogError("[ManipulationReport] Unexpected exception when getting correct answer.: " + ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Voice types 2 and 3 both map to Supporting; any other value, including the default 0,
        /// maps to Other.
        /// </summary>
        public CharacterType GetCharacterType() => VoiceType switch
        {
            1 => CharacterType.MainPlayer, 
            2 => CharacterType.Supporting,
            3 => CharacterType.Supporting,
            _ => CharacterType.Other,
        };

        /// <summary>
        /// Only voice type 1 calls back for the current gender; 2 is fixed as female, and 3 or any
        /// other value is male.
        /// </summary>
        public CharacterGender GetCharacterGender(Func<CharacterType, CharacterGender> getCurrentGenderForCharacter) =>
            VoiceType switch
            {
                1 => getCurrentGenderForCharacter(CharacterType.MainPlayer),
                2 => CharacterGender.Female,
                3 => CharacterGender.Male,
                _ => CharacterGender.Male,
            };
    }
}
