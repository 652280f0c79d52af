using System;
using System.Collections.Generic;
using System.Linq;
using JsonSubTypes;
using Newtonsoft.Json;
using Core.Physiology.Internal.Models.Action;

namespace Core.Physiology.Internal.Models.Grading
{
    /// <summary>
    /// Resembles the part the of the checker module that defines what is expected of the user.
    /// This class is the "root" of the grading model for a single action.
    /// </summary>
    public class ComplexGradingModel
    {
        [JsonProperty(PropertyName = "ActionId", Required = Required.DisallowNull)]
        public string ActionId;

        /// <summary>
        /// The time from SimulationTime when this matcher is applicable.
        /// </summary>
        [JsonProperty(PropertyName = "Time", Required = Required.DisallowNull)]
        public double Time;

        /// <summary>
        /// The duration since Time when this matcher is applicable.
        /// </summary>
        [JsonProperty(PropertyName = "Duration", Required = Required.DisallowNull)]
        public double Duration;

        /// <summary>
        /// The weight for time.
        /// </summary>
        [JsonProperty(PropertyName = "TimeWeight", Required = Required.DisallowNull)]
        public double TimeWeight;

        /// <summary>
        /// The hint that will be displayed when this matcher fails.
        /// </summary>
        [JsonProperty(PropertyName = "Hint", Required = Required.DisallowNull)]
        public string Hint;

        [JsonProperty(PropertyName = "Matchers", Required = Required.DisallowNull)]
        public List<ComplexParameterMatcherModel> Matchers;

        [JsonIgnore]
        public ImmutComplexActionModel Reference;

        [JsonIgnore]
        protected double TimeWeightPercent;

        public string GetFormatedTimePercentage(bool inTime)
        {
            // Out of time the percent is shown negated, matching the sign CalculateScore applies.
            // Example: 0.25 prints as "+25%" in time and "-25%" otherwise; zero prints "0%".
            return ((inTime ? this.TimeWeightPercent : -TimeWeightPercent) * 100.0).ToString("+#0;-#0;0") + "%";
        }

        public double EndTime => Time + Duration;

        /// <summary>
        /// Sets the reference action model, so that the user selected choices can be retrieved 
        /// from the action model. <see cref="ComplexParameterMatcherModel.CalculateScore(Common.Opt{IImmutComplexActionParameterModel})"/>.
        /// </summary>
        public void SetReferenceActionModelAndCalculateWeightSum(ImmutComplexActionModel reference)
        {
            Reference = reference;
            
            // The total must include every nested sub-selection matcher weight, so all percents
            // across time and matchers add up to 1. Example: TimeWeight 1 and two matchers of
            // weight 2 and 1 give total 4, so time is 25%, the matchers are 50% and 25%. A total
            // of zero yields infinite or NaN percents.
            var total = TimeWeight + Matchers.Sum(matcher => matcher.GetTotalWeight());
            
            // For clarity in the reporting, we convert the weights to percentage, i.e. Weight / Total.
            Matchers.ForEach(m => m.SetWeightPercent(total));
            // Percents exist only after this call; before it TimeWeightPercent and every
            // WeightPercent stay 0 and every score is 0.
            TimeWeightPercent = TimeWeight / total;
        }

        /// <summary>
        /// Calculates the score of the this checker by comparing the correct values to what is reported by the action model. <br/>
        /// This function depends on the previous invocation of <see cref="SetReferenceActionModelAndCalculateWeightSum"/>.
        /// How the calculation is performed is described under <see cref="ComplexParameterMatcherModel.CalculateScore"/>.
        /// </summary>
        public double CalculateScore(ImmutComplexActionModel actionModel, double time)
        {
            // Time is scored symmetrically: inside the window adds its percent, outside subtracts
            // it, so a perfect action scores 1 and a fully wrong one -1.
            var score = TimeWeightPercent * (CheckTime(time) ? 1 : -1);
            
            foreach (var matcher in this.Matchers)
                score += matcher.CalculateScore(actionModel.FindParameter(matcher.Id));
            
            return score;
        }

        public bool Matches(ImmutComplexActionModel actionModel)
        {
            // Matching is all-or-nothing and ignores time, unlike CalculateScore, which grades
            // partially and includes the time window.
            if (actionModel.Id != ActionId)
                return false;

            foreach (var matcher in this.Matchers)
                if (!matcher.Matches(actionModel.FindParameter(matcher.Id)))
                    return false;

            return true;
        }

        public bool CheckTime(double time)
        {
            // Both ends are inclusive, so an action exactly at Time or at Time + Duration is in
            // time.
            return Time <= time && time <= EndTime
;        }

        private string TimePretty()
        {
            // Time is read as seconds; the hh format wraps past 24 hours, so 90000 seconds prints
            // as 01:00:00.
            return String.Format("{0:hh\\:mm\\:ss}", TimeSpan.FromSeconds(Time));
        }

        private string TimeEndPretty()
        {
            return String.Format("{0:hh\\:mm\\:ss}", TimeSpan.FromSeconds(EndTime));
        }

        public string TimeRangePretty()
        {
            return TimePretty() + " - " + TimeEndPretty();
        }
    }
    
    /// <summary>
    /// Model for which parts of a complex parameter the user is expected to match on. <br/>
    /// E.g. if the parameter is changed, which sub menu of the parameter is chosen,
    /// and/or what value should the parameter hold.
    ///
    /// Parameter matching depends on the type of the parameter.
    /// - Number: the parameter resembles a range -- single values are still represented using a range
    ///   where Min = Max.
    /// - Selection: The id of the selected option should equal the value. We expect the author to use
    ///   the options LocalId for Value, such that even when the native name is altered, the matching
    ///   still works.
    /// - Unit Number: Similar to Number, but for unit-number pairs. Both the range + the units should
    ///   be matched to the selected values.
    /// - Sub-selection: A selection where each option can either be selected OR might have its own matchers.
    ///   The latter implies that it is sound that the user does not select any matchers if another option is selected.
    ///   E.g. place electrodes for ECG > Choose what ECG to attach, it is sound to NOT attach electrodes for any other
    ///   option than Standard ECG.
    /// </summary>
    [JsonConverter(typeof(JsonSubtypes), "MatcherType")] // This allows the ComplexParameterMatcherModel class to extend subclasses
    [JsonSubtypes.KnownSubType(typeof(ComplexParameterNumberMatcherModel), ComplexParameterNumberMatcherModel.MatcherType)]
    [JsonSubtypes.KnownSubType(typeof(ComplexParameterSelectionMatcherModel), ComplexParameterSelectionMatcherModel.MatcherType)]
    [JsonSubtypes.KnownSubType(typeof(ComplexParameterUnitNumberMatcherModel), ComplexParameterUnitNumberMatcherModel.MatcherType)]
    [JsonSubtypes.KnownSubType(typeof(ComplexParameterSubSelectionMatcherModel), ComplexParameterSubSelectionMatcherModel.MatcherType)]
    public abstract class ComplexParameterMatcherModel
    {
        [JsonProperty(PropertyName = "Id", Required = Required.DisallowNull)]
        public string Id;

        [JsonProperty(PropertyName = "Weight", Required = Required.DisallowNull)]
        public double Weight;

        // Used when reporting. (0 to 1)
        [JsonIgnore]
        protected double WeightPercent;

        public abstract bool Matches(Common.Opt<IImmutComplexActionParameterModel> parameterOpt);

        public virtual void SetWeightPercent(double total)
        {
            // Total is the weight sum of the whole grading model, not of this matcher, so the
            // result is this matcher's share of the full score.
            WeightPercent = Weight / total;
        }
        
        public virtual double GetTotalWeight()
        {
            return Weight;
        }

        // This is just used in the reporting.
        public string GetFormatedPercentage(bool right)
        {
            // Rounded to whole percents, so small weights can print as "0%" while still counting
            // in the score.
            return (this.SignedWeightPercent(right) * 100.0).ToString("+#0;-#0;0") + "%";
        }

        protected double SignedWeightPercent(bool right) => right ? RightWeightPercent() : WrongWeightPercent();

        public double RightWeightPercent()
        {
            return WeightPercent;
        }
        
        public virtual double WrongWeightPercent()
        {
            return -WeightPercent;
        }

        /// <summary>
        /// Calculates the score of the parameter by comparing the correct values to what is reported by the
        /// action model. <br/>
        /// The score will be between -1 and 1 (if weights are sound), the more positive the score, the higher
        /// the fulfilment of the matcher.
        /// </summary>
        public virtual double CalculateScore(Common.Opt<IImmutComplexActionParameterModel> parameterOpt)
        {
            // A matcher earns its full percent when it matches and loses the same amount when it
            // does not; there is no partial credit.
            return SignedWeightPercent(Matches(parameterOpt));
        }
    }

    public class ComplexParameterNumberMatcherModel : ComplexParameterMatcherModel
    {
        [JsonProperty(PropertyName = "MatcherType")]
        public const string MatcherType = "Number"; // Used in JSON serialization
        
        [JsonProperty(PropertyName = "Min", Required = Required.DisallowNull)]
        public double Min;

        [JsonProperty(PropertyName = "Max", Required = Required.DisallowNull)]
        public double Max;

        public override bool Matches(Common.Opt<IImmutComplexActionParameterModel> parameterOpt)
        {
            if (!parameterOpt.IsSome(out var parameter)) return false;

            if (!(parameter is ImmutComplexActionParameterNumberModel number))
                return false;

            // Inclusive at both ends; Min equal to Max expresses a single exact value.
            return Min <= number.SelectedValue && number.SelectedValue <= Max;
        }

        public string GetRangeDescription()
        {
            // Checks if it is a range, or a single value
            // 50.00 - 250.00 or 50.00
            string minS = String.Format("{0:0.00}", Min);
            string maxS = String.Format("{0:0.00}", Max);

            // Comparing the formatted strings means values that differ only past two decimals are
            // shown as a single value.
            if (minS == maxS) return minS;
            
            return minS + " - " + maxS;
        }
    }

    public class ComplexParameterSelectionMatcherModel : ComplexParameterMatcherModel
    {
        [JsonProperty(PropertyName = "MatcherType")]
        public const string MatcherType = "Selection"; // Used in JSON serialization
        
        [JsonProperty(PropertyName = "Value", Required = Required.DisallowNull)]
        public string Value;

        public override bool Matches(Common.Opt<IImmutComplexActionParameterModel> parameterOpt)
        {
            if (!parameterOpt.IsSome(out var parameter)) return false;

            if (!(parameter is ImmutComplexActionParameterSelectionModel selection))
                return false;
            
            // As we can not use UI reactive state, we need to do this to extract the selected option from the parameter.
            var selectedOption =
                selection.Options.FirstOrDefault(o => o.Id == selection.SelectedOptionId);
            
            // A selected id that names no option counts as a miss rather than comparing the raw
            // id.
            if (selectedOption == null)
                return false;

            return selectedOption.Id == Value;
        }
    }
    
    public class ComplexParameterUnitNumberMatcherModel : ComplexParameterMatcherModel
    {
        [JsonProperty(PropertyName = "MatcherType")]
        public const string MatcherType = "UnitNumber";

        [JsonProperty(PropertyName = "Units", Required = Required.DisallowNull)]
        public List<Unit> Units;

        public override bool Matches(Common.Opt<IImmutComplexActionParameterModel> parameterOpt)
        {
            if (!parameterOpt.IsSome(out var parameter)) return false;

            
            if (!(parameter is ImmutComplexActionParameterUnitNumberModel unitNumber))
                return false;

            // As we can not use UI reactive state, we need to do this to extract the selected option from the parameter.
            var selectedUnit =
                unitNumber.Units.FirstOrDefault(u => u.Id == unitNumber.SelecetedUnitId);

            if (selectedUnit == null)
                return false;

            // The selected unit must be one of the units this matcher lists; a value in any other
            // unit fails even if it is numerically in range.
            var unit = Units.FirstOrDefault(u => u.Id == selectedUnit.Id);
            if (unit == null)
                return false;
                
            // The range is checked in the selected unit only, with no conversion between units.
            return unit.Min <= unitNumber.SelectedValue && unitNumber.SelectedValue <= unit.Max;
        }

        public string GetRangeDescription(string unitId, ImmutComplexActionParameterUnitNumberModel unitNumber)
        {
            // Finds out what unit we are going to display in the report
            var unit = unitId == null ? Units.FirstOrDefault() : 
                Units.FirstOrDefault(m => m.Id == unitId);
                
            // With no unitId the first listed unit is used; null is returned when the unit is not
            // listed here or not offered by the parameter.
            if (unit == null) return null;
                
            // As we can not use UI reactive state, we need to do this to extract the selected option from the parameter.
            var unitName = unitNumber.Units.FirstOrDefault(u => u.Id == unit.Id)?.Name;

            if (unitName == null) return null;
                
            // Checks if it is a range, or a single value
            // 50.00 mmHg - 250.00 mmHg or 50.00 mmHg
            var minDescription = string.Format("{0:0.00}", unit.Min) + " " + unitName;
            var maxDescription = string.Format("{0:0.00}", unit.Max) + " " + unitName;

                
            // Same two-decimal string comparison as the number matcher, so equal rounded bounds
            // print once.
            if (minDescription == maxDescription) return minDescription;
            else return minDescription + " - " + maxDescription;
        }

        /*
         * Specific model for the unit matcher -- specifies min and max according to a unit
         * where the number is Min/Max Unit.
         */
        public class Unit
        {
            [JsonProperty(PropertyName = "Id", Required = Required.DisallowNull)]
            public string Id;

            [JsonProperty(PropertyName = "Min", Required = Required.DisallowNull)]
            public double Min;

            [JsonProperty(PropertyName = "Max", Required = Required.DisallowNull)]
            public double Max;
        }
    }
    
    public class ComplexParameterSubSelectionMatcherModel : ComplexParameterMatcherModel
    {
        [JsonProperty(PropertyName = "MatcherType")]
        public const string MatcherType = "SubSelection";
        
        [JsonProperty(PropertyName = "SelectedOptionId", Required = Required.DisallowNull)]
        public string SelectedOptionId;
        
        [JsonProperty(PropertyName = "SelectedOptionMatchers", Required = Required.Default)] // Is not mandatory, as e.g. ECG can not select sub options
        public List<ComplexParameterMatcherModel> SelectedOptionMatchers;

        public override double GetTotalWeight()
        {
            var total = Weight;
            // Sub-option weights belong to this matcher's total, so choosing the right option is
            // worth Weight plus all nested weights.
            if (SelectedOptionMatchers != null)
                total += SelectedOptionMatchers.Sum(o => o.GetTotalWeight());
                
            return total;
        }
        
        public override void SetWeightPercent(double total)
        {
            base.SetWeightPercent(total);
            
            // Nested matchers are scaled by the same root total, keeping every percent comparable
            // in the report.
            SelectedOptionMatchers?.ForEach(o => o.SetWeightPercent(total));
        }
        
        public override double CalculateScore(Common.Opt<IImmutComplexActionParameterModel> parameterOpt)
        {
            if (!parameterOpt.IsSome(out var parameter))
                return WrongWeightPercent();

            if (!(parameter is ImmutComplexActionParameterSubSelectionModel subSelection))
                return WrongWeightPercent();
            
            // As we can not use UI reactive state, we need to do this to extract the selected option from the parameter.
            var selectedOption =
                subSelection.Options.FirstOrDefault(o => o.Id == subSelection.SelectedOptionId);
            
            if (selectedOption == null)
                return WrongWeightPercent();

            // To match to exactly fit, we require both the selected option to be matched to be selected,
            // but also we require all the matchers of the option to fit
            if (selectedOption.Id != SelectedOptionId)
                return WrongWeightPercent();

            // Only when the right option is chosen are nested matchers graded one by one, so the
            // score can range from partial to full credit within the subtree.
            double score = RightWeightPercent();
            if (SelectedOptionMatchers != null)
                foreach (var selectedOptionMatcher in SelectedOptionMatchers)
                {
                   // Nested parameters are looked up inside the selected option's parameters, not
                   // on the action.
                   score += selectedOptionMatcher.CalculateScore(ImmutComplexActionModel.FindParameter(selectedOptionMatcher.Id, selectedOption.Parameters));
                }

            return score;
        }
        
        public override double WrongWeightPercent()
        {
            double score = base.WrongWeightPercent();
            if (SelectedOptionMatchers != null)
                score += SelectedOptionMatchers.Sum(optionMatcher => optionMatcher.WrongWeightPercent());
            return score;
        }

        public override bool Matches(Common.Opt<IImmutComplexActionParameterModel> parameterOpt)
        {
            if (!parameterOpt.IsSome(out var parameter)) return false;

            if (!(parameter is ImmutComplexActionParameterSubSelectionModel subSelection))
                return false;
            
            // As we can not use UI reactive state, we need to do this to extract the selected option from the parameter.
            var selectedOption =
                subSelection.Options.FirstOrDefault(o => o.Id == subSelection.SelectedOptionId);
            if (selectedOption == null)
                return false;
            
            // To match to exactly fit, we require both the selected option to be matched to be selected,
            // but also we require all the matchers of the option to fit
            if (selectedOption.Id != this.SelectedOptionId)
                return false;

            // A null SelectedOptionMatchers means picking the right option alone is a full match,
            // as with options that have no sub-choices.
            if (SelectedOptionMatchers != null)
                foreach (var matcher in SelectedOptionMatchers)
                    if (!matcher.Matches(ImmutComplexActionModel.FindParameter(matcher.Id, selectedOption.Parameters)))
                        return false;
            return true;
        }
    }
}
