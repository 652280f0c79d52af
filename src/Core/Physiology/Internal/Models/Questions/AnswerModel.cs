/*
 * Represents one answer option: Title and Description come from JSON, while Correct, Selected and
 * the button reference exist only at runtime. Toggle stores Selected before raising OnToggled, so
 * listeners read the new state.
 */
using Newtonsoft.Json;
using System;
using UnityEngine.UI;

namespace Core.Physiology.Internal.Models.Questions
{
    public class AnswerModel
    {
        [JsonProperty(nameof(Title))]
        public string Title;
        [JsonProperty(nameof(Description))]
        public string Description;
        /// <summary>
        /// Never read from JSON; QuestionModel.FromJson sets it on the first answer.
        /// </summary>
        [JsonIgnore]
        public bool Correct;
        [JsonIgnore]
        public bool Selected;
        [JsonIgnore]
        public Button ButtonReferenceForMultiplayer { get; private set; }
        public event Action<bool> OnToggled;
        public void Toggle(bool enabled)
        {
            Selected = enabled;
            OnToggled?.Invoke(enabled);
        }
        public void AssignButtonForMultiplayer(Button button)
        {
            ButtonReferenceForMultiplayer = button;
        }


    }
}
