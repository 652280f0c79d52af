/*
 * Scores a parameter's chosen options against a weighted tree of expected choices. The root's
 * GetTotalWeight must be passed to its SetWeightPercent before scores or percentages mean
 * anything. CalculateScore adds a node's share on a match and subtracts it otherwise. Matches runs
 * the same checks as a plain yes/no test.
 */
using Core.Abcde.Models.ActionModels;
using Core.Abcde.Models.Actions;
using Core.Common;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Core.Abcde.Models.Grades
{
    public class ParameterMatcher
    {
        [JsonProperty(PropertyName = "Id", Required = Required.Always)]
        public string Id;

        [JsonProperty(PropertyName = "Weight", Required = Required.Always)]
        public double Weight;

        [JsonProperty(PropertyName = "SelectedOptionId", Required = Required.Always)]
        public string SelectedOptionId;

        [JsonProperty(PropertyName = "SelectedOptionMatchers", Required = Required.Default)]
        public List<ParameterMatcher> SelectedOptionMatchers;

        [JsonIgnore]
        private double _weightPercent;

        /// <summary>
        /// Every node divides by the same grand total, so all shares together add to 1, e.g. weight
        /// 3 with children 1 and 1 gives total 5 and shares 0.6, 0.2, 0.2; a total of zero gives
        /// infinite or NaN shares.
        /// </summary>
        public void SetWeightPercent(double total)
        {
            _weightPercent = Weight / total;
            SelectedOptionMatchers?.ForEach(o => o.SetWeightPercent(total));
        }

        public double GetTotalWeight()
        {
            return Weight + (SelectedOptionMatchers?.Sum(o => o.GetTotalWeight()) ?? 0);
        }
        
        /// <summary>
        /// The format rounds to a whole percent with an explicit sign, e.g. share 0.2 gives "+20%"
        /// when right and "-20%" when wrong; a zero share prints "0%".
        /// </summary>
        public string GetFormatedPercentage(bool right) => (SignedWeightPercent(right) * 100).ToString("+#0;-#0;0") + "%";

        private double SignedWeightPercent(bool right) => right ? RightWeightPercent() : WrongWeightPercent();

        public double RightWeightPercent() => _weightPercent;
        public double WrongWeightPercent() => -_weightPercent;

        public double CalculateScore(Opt<SelectionModel> parameterOpt)
        {
            if (!(parameterOpt.IsSome(out var parameter)))
                return WrongWeightPercent();

            var selectedOption = parameter.SelectedOrFirstOption;
            if (selectedOption == null)
                return WrongWeightPercent();

            if (selectedOption.Id != SelectedOptionId)
                return WrongWeightPercent();

            // Children are scored only after this option matches, e.g. shares 0.6, 0.2, 0.2 with
            // one child right and one wrong give 0.6 + 0.2 - 0.2 = 0.6; a wrong root gives -0.6.
            var score = RightWeightPercent();
            if (SelectedOptionMatchers != null)
                foreach (var o in SelectedOptionMatchers)
                    score += o.CalculateScore(selectedOption.FindParameterStructured(o.Id));

            return score;
        }

        public bool Matches(Opt<SelectionModel> parameterOpt)
        {
            if (!(parameterOpt.IsSome(out var parameter)))
                return false;
            
            var selectedOption = parameter.SelectedOrFirstOption;
            if (selectedOption == null)
                return false;
            
            if (selectedOption.Id != SelectedOptionId)
                return false;
            
            if (SelectedOptionMatchers != null)
                foreach (var matcher in SelectedOptionMatchers)
                    if (!matcher.Matches(selectedOption.FindParameterStructured(matcher.Id)))
                        return false;

            return true;
        }
    }
}
