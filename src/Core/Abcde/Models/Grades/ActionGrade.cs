/*
 * Describes one graded expectation for a scenario action: which action id must occur, the time
 * window it should fall in, and parameter matchers, all read from JSON. Matches decides whether a
 * performed ActionModel is this action, and CalculateScore turns it into a signed weighted score.
 * SetReferenceActionModelAndCalculateWeightSum must run first: it normalizes the time weight and
 * every matcher weight against their common total. Until then TimeWeightPercent keeps its default
 * of zero, so the time part adds nothing to scores and formats as "0%".
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Core.Abcde.Models.ActionModels;
using Core.Common;

using Newtonsoft.Json;

using static Core.Common.Extensions;

namespace Core.Abcde.Models.Grades
{
    public class ActionGrade
    {
        [JsonProperty(PropertyName = "ActionId", Required = Required.Always)]
        public string ActionId;

        [JsonProperty(PropertyName = "Time", Required = Required.Always)]
        public double Time;

        [JsonProperty(PropertyName = "Duration", Required = Required.Always)]
        public double Duration;

        [JsonProperty(PropertyName = "TimeWeight", Required = Required.Always)]
        public double TimeWeight;

        [JsonProperty(PropertyName = "Hint", Required = Required.Always)]
        public string Hint;

        [JsonProperty(PropertyName = "CancelEvents")]
        public readonly IReadOnlyCollection<string> CancelEvents = new List<string>();

        [JsonProperty(PropertyName = "CriticalError")]
        private string _criticalError;

        [JsonProperty(PropertyName = "Matchers")]
        public List<ParameterMatcher> Matchers { get; set; } = new List<ParameterMatcher>();

        [JsonIgnore]
        public ActionModel Reference;

        /// <summary>
        /// Wraps the raw deserialized critical error as an optional value; it is None whenever
        /// IsCorrect rejects the stored string.
        /// </summary>
        [JsonIgnore]
        public Opt<string> CriticalError =>
            _criticalError.IsCorrect() ?
                _criticalError :
                Opt<string>.None();

        [JsonIgnore]
        protected double TimeWeightPercent;

        public string GetFormatedTimePercentage(bool inTime)
        {
            // Being outside the window flips the sign. With TimeWeightPercent 0.25 the result is
            // "+25%" in time and "-25%" late; the format's third section prints a zero share as
            // "0%".
            double timeWeightPercent = inTime ? TimeWeightPercent : - TimeWeightPercent;
            return (timeWeightPercent * 100).ToString("+#0;-#0;0") + "%";
        }

        public double EndTime => Time + Duration;

        public void SetReferenceActionModelAndCalculateWeightSum(ActionModel reference)
        {
            Reference = reference;

            // The total is the time weight plus every matcher's total weight. For example,
            // TimeWeight 1 with matchers summing to 3 gives 4, so TimeWeightPercent is 0.25; a
            // total of zero makes this division give NaN.
            double total = TimeWeight + Matchers.Sum(matcher => matcher.GetTotalWeight());

            // Set weight percent
            Matchers.ForEach(m => m.SetWeightPercent(total));
            TimeWeightPercent = TimeWeight / total;
        }

        public double CalculateScore(ActionModel actionModel, double time)
        {
            // The time share is added when the time falls in the window and subtracted otherwise.
            // Each matcher then adds its own score for the parameter looked up by the matcher's
            // Id.
            double score = TimeWeightPercent * (CheckTime(time) ? 1 : -1);
            foreach (var matcher in Matchers)
            {
                score += matcher.CalculateScore(actionModel.FindParameterStructured(matcher.Id));
            }

            return score;
        }

        public bool Matches(ActionModel actionModel)
        {
            // The id must match first; after that every matcher must accept its parameter. An
            // empty Matchers list means an id match alone is enough.
            if (actionModel.Id != ActionId)
            {
                return false;
            }

            foreach (var comparer in Matchers)
            {
                if (!comparer.Matches(actionModel.FindParameterStructured(comparer.Id)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Both bounds are inclusive: with Time 10 and Duration 5, times 10 through 15 pass.
        /// </summary>
        public bool CheckTime(double time) =>
            Time <= time && time <= EndTime;

        private string TimePretty()
        {
            var span = TimeSpan.FromSeconds(Time);
            // The TimeSpan "hh" specifier shows only the hours component and drops whole days, so
            // 90000 seconds prints as "01:00:00".
            return $"{span:hh\\:mm\\:ss}";
        }

        private string TimeEndPretty()
        {
            var span = TimeSpan.FromSeconds(EndTime);
            return $"{span:hh\\:mm\\:ss}";
        }

        public string TimeRangePretty() => TimePretty() + " - " + TimeEndPretty();
    }
}
