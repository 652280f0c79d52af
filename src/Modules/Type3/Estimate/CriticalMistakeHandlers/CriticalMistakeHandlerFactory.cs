/*
 * Turns a comma-separated condition string into a mistake handler, choosing the kind from the
 * first slice. An empty string gives the empty handler, and so does an unknown first slice, which
 * also logs an error.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Modules.Type3.Estimate.CriticalMistakeHandlers
{
    public static class CriticalMistakeHandlerFactory
    {
        public static CriticalMistakeHandler Create(string criticalConditions, string actionName, IReadOnlyDictionary<string, string> texts)
        {
            if (string.IsNullOrEmpty(criticalConditions))
                return new CriticalMistakeHandlerEmpty(actionName);
            var conditionSlices = criticalConditions.Split(',');
            switch (conditionSlices[0])
            {
                case "select":
                    // "select,key,value" builds a select handler that compares state key with the
                    // expected value.
                    return new CriticalMistakeHandlerSelect(conditionSlices[1], conditionSlices[2], actionName, texts);
                case "state":
                {
                    var dictionary = new Dictionary<string, string>();

                    // The remaining slices are read as key/value pairs: "state,door,open,light,on"
                    // gives {door: open, light: on}. A repeated key keeps its last value.
                    for (var i = 1; i < conditionSlices.Length; i += 2)
                        dictionary[conditionSlices[i]] = conditionSlices[i + 1]; 
                    return new CriticalMistakeHandlerState(dictionary, actionName);
                }
                default:
                    Debug.LogError("Error, unknown critical condition type: " + conditionSlices[0]);
                    return new CriticalMistakeHandlerEmpty(actionName);
            }
        }
    }
}
