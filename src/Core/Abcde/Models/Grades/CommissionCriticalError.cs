/*
 * Flags an action model as this critical error when its Id equals ActionId and every matcher
 * accepts the parameter that the action model returns for that matcher's Id.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Abcde.Models.ActionModels;
using Newtonsoft.Json;


namespace Core.Abcde.Models.Grades
{
    public class CommissionCriticalError
    {
        [JsonProperty(PropertyName = "ActionId", Required = Required.Always)]
        public string ActionId;
        
        [JsonProperty(PropertyName = "CriticalError", Required = Required.Always)]
        public string CriticalError;
        
        [JsonProperty(PropertyName = "Matchers")]
        public List<CommissionCriticalActionParameterMatcher> Matchers { get; set; } = new List<CommissionCriticalActionParameterMatcher>();
        
        public bool Matches(ActionModel actionModel)
        {
            if (actionModel.Id != ActionId)
                return false;
            // Matchers defaults to an empty list, so with none given any action with a matching Id
            // counts.
            return Matchers.All(matcher => matcher.Matches(actionModel.FindParameterStructured(matcher.Id)));
        }
    }
}
