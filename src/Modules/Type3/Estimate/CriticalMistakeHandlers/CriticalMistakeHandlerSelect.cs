/*
 * Flags a mistake when a watched state is set to anything other than one expected value, and keeps
 * the first wrong answer for the debriefing. Answers are shown through the texts table, which maps
 * state values to display text.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Modules.Type3.Estimate.CriticalMistakeHandlers
{
    public class CriticalMistakeHandlerSelect : CriticalMistakeHandler
    {
        private readonly string _key;
        private readonly string _value;
        private readonly string _correctAnswer;
        private string _actualAnswer;
        private readonly IReadOnlyDictionary<string, string> _texts;
        
        public CriticalMistakeHandlerSelect(string key, string value, string actionName, IReadOnlyDictionary<string, string> texts) : base(actionName)
        {
            _key = key;
            _value = value;
            _texts = texts;
            // The expected value must be a key of texts, or the constructor throws.
            _correctAnswer = texts[value];
        }

        public string GetDebriefindComplement()
        {
            // Expected answer first, then the actual answer wrapped in a rich-text red color tag.
            return " | " + _correctAnswer + " | <color=#FF0000>" + _actualAnswer + "</color>";
        }
        
        public string GetCorrectAnswer()
        {
            return " | " + _correctAnswer;
        }

        /// <summary>
        /// Null states or an absent key count as no mistake; only a present key holding a different
        /// value is one.
        /// </summary>
        public override bool CheckMistake(IReadOnlyDictionary<string, string> globalStates)
        {
            MistakeMadeLastTime = false;
            if (globalStates == null)
                return false;
            if (!globalStates.ContainsKey(_key))
                return false;
            if (globalStates[_key] == _value)
                return false;
            // Only the first wrong answer is kept: choosing B and then C still reports B. A value
            // with no entry in texts is shown raw.
            if (!MistakeWasMade)
                _actualAnswer = _texts.TryGetValue(globalStates[_key], out var value) ? value : globalStates[_key];
            MistakeWasMade = true;
            MistakeMadeLastTime = true;
            return true;
        }

        public override IReadOnlyDictionary<string, string> GetCorrectStates()
        {
            return new Dictionary<string, string> {{_key, _value}};
        }

        /// <summary>
        /// SetMistake(false) clears only MistakeMadeLastTime; MistakeWasMade is never reset here.
        /// </summary>
        public override void SetMistake(bool value)
        {
            MistakeMadeLastTime = value;
            
            if (!value)
                return;
            
            Debug.Log("[SELECT] Critical mistake made on action: " + ActionName);
            
            // A forced mistake with no recorded answer reports the literal text "SIMULATED" as the
            // actual answer.
            if (!MistakeWasMade)
                _actualAnswer = "SIMULATED";
                
            MistakeWasMade = true;
        }
    }
}
