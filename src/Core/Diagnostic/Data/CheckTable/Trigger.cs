/*
 * Holds a JSON-serializable check-table trigger: an ID, an action name, correct answers, an
 * optional check-up reference, and the done and correct flags, which change only through SetDone
 * and SetCorrect. The constructors fill different subsets of these, and unset fields stay null or
 * empty. GetReportActionName builds the text shown in reports. For check-ups whose root is a
 * physical exam, it adds the child names or the details and then passes the result through
 * VitalSignVariablesRemover.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.Books.V2.Source;
using Newtonsoft.Json;

namespace Core.Diagnostic.Data.CheckTable
{
    public class Trigger
    {
        [JsonProperty(PropertyName = "ID")]
        public readonly string ID;

        [JsonProperty(PropertyName = "ActionName")]
        public readonly string ActionName;

        [JsonProperty(PropertyName = "IsDone")]
        public bool IsDone { get; private set; }

        [JsonProperty(PropertyName = "IsCorrect")]
        public bool IsCorrect { get; private set; } = false;
        
        [JsonProperty(PropertyName = "CorrectAnswers")]
        public readonly List<string> CorrectAnswers = new();

        [JsonProperty(PropertyName = "CheckUpTrigger")]
        public readonly CheckUpRef CheckUpTrigger;

        [JsonConstructor]
        private Trigger()
        {
        }

        public Trigger(string id)
        {
            ID = id;
        }
        
        public Trigger(string id, string actionName)
        {
            ID = id;
            ActionName = actionName;
        }

        public Trigger(string id, string actionName, IEnumerable<string> correctAnswers)
        {
            ID = id;
            ActionName = actionName;
            // The answers are copied with ToList, so later changes to the source sequence do not
            // reach this list.
            CorrectAnswers = correctAnswers.ToList();
        }
        
        public Trigger(string id, string actionName, IEnumerable<string> correctAnswers, CheckUpRef checkUpTrigger)
        {
            ID = id;
            ActionName = actionName;
            CorrectAnswers = correctAnswers.ToList();
            CheckUpTrigger = checkUpTrigger;
        }

        public Trigger(CheckUpRef checkUp)
        {
            ID = checkUp.Id;
            ActionName = checkUp.Name;
            CheckUpTrigger = checkUp;
        }

        public void SetCorrect(bool correct)
        {
            IsCorrect = correct;
        }

        public void SetDone()
        {
            // There is no method that clears this flag again.
            IsDone = true;
        }
        
        /// <summary>
        /// A check-up "Pulse" with children "Regular" and "Strong" becomes "Pulse: Regular, Strong"
        /// before the vital-sign removal; with no children, its details are added if present. A
        /// null ActionName comes back as an empty string unless this branch appends to it.
        /// </summary>
        public string GetReportActionName(List<AgePeriodRaw> agePeriods)
        {
            var actionName = ActionName;
            if (CheckUpTrigger != null && Config.PhysicalExamIDs.Contains(CheckUpTrigger.RootId))
            {
                if (CheckUpTrigger.Children.Any())
                {
                    actionName += ": " + string.Join(", ", CheckUpTrigger.Children.Select(c => c.Name));
                }
                else
                {
                    if (CheckUpTrigger.Details.IsSome(out var details))
                    {
                        actionName += ": " + details;
                    }
                }
                actionName = VitalSignVariablesRemover.Remove(actionName, agePeriods);
            }

            return actionName ?? string.Empty;
        }
    }
}
