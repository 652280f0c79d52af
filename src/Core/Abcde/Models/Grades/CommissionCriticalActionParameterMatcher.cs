/*
 * Tests whether a parameter's choice fits a nested pattern: the parameter must exist, its
 * selected-or-first option must have SelectedOptionId, and each child matcher must match the
 * parameter it names inside that option. Children recurse the same way, so one matcher describes a
 * tree of required choices.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Common;
using Newtonsoft.Json;
using Core.Abcde.Models.ActionModels;

namespace Core.Abcde.Models.Grades
{
    public class CommissionCriticalActionParameterMatcher
    {
        [JsonProperty(PropertyName = "Id", Required = Required.Always)]
        public string Id;

        [JsonProperty(PropertyName = "SelectedOptionId", Required = Required.Always)]
        public string SelectedOptionId;

        [JsonProperty(PropertyName = "SelectedOptionMatchers", Required = Required.Default)]
        public List<CommissionCriticalActionParameterMatcher> SelectedOptionMatchers;

        public bool Matches(Opt<SelectionModel> parameterOpt)
        {
            if (!(parameterOpt.IsSome(out var parameter)))
                return false;
            
            var selectedOption = parameter.SelectedOrFirstOption;
            if (selectedOption == null)
                return false;
            
            if (selectedOption.Id != SelectedOptionId)
                return false;
            
            // With no child matchers the option id alone decides; an empty list also gives true,
            // since All holds over no elements.
            if (SelectedOptionMatchers == null)
                return true;
            return SelectedOptionMatchers.All(matcher => matcher.Matches(selectedOption.FindParameterStructured(matcher.Id)));
        }
    }
}
