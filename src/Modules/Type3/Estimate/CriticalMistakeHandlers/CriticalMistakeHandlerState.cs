using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Modules.Type3.Estimate.CriticalMistakeHandlers
{
    public class CriticalMistakeHandlerState : CriticalMistakeHandler
    {
        private readonly IReadOnlyDictionary<string, string> _criticalConditionStates;
        
        public CriticalMistakeHandlerState(
            IReadOnlyDictionary<string, string> criticalConditionStates,
            string actionName) : base(actionName)
        {
            _criticalConditionStates = criticalConditionStates;
        }

        /// <summary>
        /// A mistake is reported when every critical key that is present in the states has its
        /// critical value. Keys that are absent are skipped; if none are present, it is no mistake.
        /// </summary>
        public override bool CheckMistake(IReadOnlyDictionary<string, string> globalStates)
        {
            MistakeMadeLastTime = false;
            if (globalStates == null || _criticalConditionStates == null)
                return false;
            if (!_criticalConditionStates.Keys.Any(globalStates.ContainsKey) || !_criticalConditionStates
                .Where(state => globalStates.ContainsKey(state.Key))
                .All(state => globalStates[state.Key] == state.Value))
                return false;
            MistakeMadeLastTime = true;
            MistakeWasMade = true;
            return true;
        }

        public override IReadOnlyDictionary<string, string> GetCorrectStates()
        {
            return _criticalConditionStates;
        }

        public override void SetMistake(bool value)
        {
            MistakeMadeLastTime = value;
            
            if (!value)
                return;
            
            Debug.Log("[STATE] Critical mistake made on action: " + ActionName);
            MistakeWasMade = true;
        }
    }
}
