/*
 * Grading rules are read from JSON, and their weights are turned into fractions of their combined
 * total. Each matcher then scores one action parameter by adding its fraction on a match or
 * subtracting it on a miss. GradingModel holds the time window, the three matcher lists and the
 * time weight. SetReferenceActionModelAndCalculateWeightSum must run before any CalculateWeight or
 * GetWeightPercent call, because until then every WeightPercent stays zero and each score is zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Physiology.Internal.Models.Action;
using Newtonsoft.Json;

namespace Core.Physiology.Internal.Models.Grading
{
    public class GradingModel
    {
        [JsonProperty("Time")] public double Time;
        [JsonProperty("TimeWeight")] public double TimeWeight;
        [JsonProperty("Duration")] public double Duration;
        [JsonProperty("Action")] public string ActionType;
        [JsonProperty("Numbers")] public List<NumberMatcher> Numbers;
        [JsonProperty("Selections")] public List<SelectionMatcher> Selections;
        [JsonProperty("UnitNumbers")] public List<UnitNumberMatcher> UnitNumbers;
        [JsonProperty("Hint")] public string Hint;

        [JsonIgnore] public ImmutActionModel ReferenceActionModel;
        /// <summary>
        /// Time's share of the total weight, filled in only by
        /// SetReferenceActionModelAndCalculateWeightSum.
        /// </summary>
        [JsonIgnore] public double TimeWeightPercent;

        public double EndTime
        {
            get => Time + Duration;
        }

        /// <summary>
        /// Divides every weight by the sum of all weights, so the percents add up to 1; a null list
        /// counts as 0. Example: TimeWeight 1 and two Numbers weighted 2 and 1 give a sum of 4, so
        /// the percents are 0.25, 0.5 and 0.25.
        /// </summary>
        public void SetReferenceActionModelAndCalculateWeightSum(ImmutActionModel actionModel)
        {
            ReferenceActionModel = actionModel;
            var sum = TimeWeight + (Numbers?.Sum(n => n.Weight) ?? 0) +
                      (Selections?.Sum(s => s.Weight) ?? 0) +
                      (UnitNumbers?.Sum(un => un.Weight) ?? 0);

            Numbers?.ForEach(n => n.WeightPercent = n.Weight / sum);
            Selections?.ForEach(s => s.WeightPercent = s.Weight / sum);
            UnitNumbers?.ForEach(un => un.WeightPercent = un.Weight / sum);
            TimeWeightPercent = TimeWeight / sum;
        }

        private string TimePretty()
        {
            // The hh specifier shows only the hours part of the TimeSpan, so whole days are not
            // printed.
            return $"{TimeSpan.FromSeconds(Time):hh\\:mm\\:ss}";
        }

        private string TimeEndPretty()
        {
            return $"{TimeSpan.FromSeconds(EndTime):hh\\:mm\\:ss}";
        }

        public string TimeRangePretty()
        {
            return $"{TimePretty()} - {TimeEndPretty()}";
        }
    }

    public class NumberMatcher
    {
        [JsonProperty("Name")] public string Type;
        [JsonProperty("Min")] public double Min;
        [JsonProperty("Max")] public double Max;
        [JsonProperty("Weight")] public double Weight;
        [JsonIgnore] public double WeightPercent;

        /// <summary>
        /// The name must match exactly (ordinal string equality), and both bounds are inclusive.
        /// </summary>
        public bool Matches(ImmutActionModelParameterNumber number)
        {
            if (number.Type != Type)
            {
                return false;
            }

            return Min <= number.Current && number.Current <= Max;
        }

        /// <summary>
        /// Returns plus or minus WeightPercent, so a miss costs as much as a match earns.
        /// </summary>
        public double CalculateWeight(ImmutActionModelParameterNumber modelNumber)
        {
            // Score points for matching, remove points for not matching
            if (!Matches(modelNumber))
            {
                return -1 * WeightPercent;
            }

            return 1 * WeightPercent;
        }

        public string GetRangeDescription()
        {
            var min = $"{Min:0.00}";
            var max = $"{Max:0.00}";
            // Compares the formatted strings, not the raw doubles, so Min 1.001 and Max 1.004 both
            // become "1.00" and show as a single value.
            if (min == max)
            {
                return min;
            }

            return $"{min} - {max}";
        }
    }

    public class SelectionMatcher
    {
        [JsonProperty("Name")] public string Type;
        [JsonProperty("Value")] public string Value;
        [JsonProperty("Weight")] public double Weight;
        [JsonIgnore] public double WeightPercent;

        public bool Matches(ImmutActionModelParameterSelection selection)
        {
            if (selection.Type != Type)
            {
                return false;
            }

            // Ordinal, case-sensitive comparison with the configured Value.
            return selection.Current == Value;
        }

        public double CalculateWeight(ImmutActionModelParameterSelection modelSelection)
        {
            // Score points for matching, remove points for not matching
            if (!Matches(modelSelection))
            {
                return -1 * WeightPercent;
            }

            return 1 * WeightPercent;
        }
    }

    public class UnitNumberMatcher
    {
        [JsonProperty("Name")] public string Type;
        [JsonProperty("Units")] public List<NumberMatcher> Units;
        [JsonProperty("Weight")] public double Weight;
        [JsonIgnore] public double WeightPercent;


        public bool Matches(ImmutActionModelParameterUnitNumber unitNumber)
        {
            if (unitNumber.Type != Type)
            {
                return false;
            }

            // Only the first unit entry whose name equals the parameter's current unit is used; a
            // unit with no entry never matches.
            var unitMatcher = Units.FirstOrDefault(u => u.Type == unitNumber.CurrentUnit);
            if (unitMatcher == null)
            {
                return false;
            }

            return unitMatcher.Min <= unitNumber.CurrentValue && unitNumber.CurrentValue <= unitMatcher.Max;
        }

        /// <summary>
        /// Same plus-or-minus scoring as CalculateWeight in the other matchers.
        /// </summary>
        public double GetWeightPercent(ImmutActionModelParameterUnitNumber modelUnitNumber)
        {
            if (!Matches(modelUnitNumber))
            {
                return -1 * WeightPercent;
            }

            return 1 * WeightPercent;
        }

        public string GetRangeDescription(string unitType, ImmutActionModelParameterUnitNumber unitNumber)
        {
            // A null unitType falls back to the first configured unit. First throws
            // InvalidOperationException if Units is empty or has no entry for unitType.
            var numberMatcher = unitType == null ? Units.First() : Units.First(unit => unit.Type == unitType);
            // The unit's display name comes from the parameter, not from this matcher.
            var currentUnitName = unitNumber.GetUnitName(numberMatcher.Type);

            var min = $"{numberMatcher.Min:0.00}";
            var max = $"{numberMatcher.Max:0.00}";
            if (min == max)
            {
                return $"{min} {currentUnitName}";
            }

            return $"{min} {currentUnitName} - {max} {currentUnitName}";
        }
    }
}
