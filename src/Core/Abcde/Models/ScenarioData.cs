/*
 * Holds a scenario loaded from JSON: grades, action groups, diagnosis and question lists, research
 * data requests, timed events and commission critical actions. After deserialization, Init must be
 * called once with the catalog of base actions. It resolves the id lists in ActionGroups into
 * those base ActionModel instances and finds the supplemental oxygen action. It then marks the
 * first answer of every question correct. Failures come back as Res errors built from message
 * strings, and a second call is refused.
 */
using System.Collections.Generic;
using System.Linq;

using Core.Abcde.Models.ActionModels;
using Core.Abcde.Models.Grades;
using Core.Abcde.Models.Questions;
using Core.Common;
using Core.Physiology.Internal.Models.DataRequest;

using Newtonsoft.Json;

using static Core.Common.Extensions;

namespace Core.Abcde.Models
{
    public class ScenarioData
    {
        [JsonProperty(PropertyName = "Grade")]
        public List<ActionGrade> Grade;

        [JsonProperty(PropertyName = "Actions")]
        public ActionGroups Actions;

        [JsonProperty(PropertyName = "Diagnose")]
        public List<QuestionModel> Diagnose;

        [JsonProperty(PropertyName = "Questions")]
        public List<QuestionModel> Questions;

        [JsonProperty(PropertyName = "ResearchDataRequests")]
        public List<DataRequestModel> ResearchDataRequests;

        [JsonProperty(PropertyName = "Events")]
        public List<ScenarioEvent> Events;

        [JsonProperty(PropertyName = "CommissionCriticalActions")]
        private List<CommissionCriticalError> _commissionCriticalActions;

        /// <summary>
        /// When the JSON omits this list, an empty one is created on first access and stored, so
        /// callers always get the same non-null list.
        /// </summary>
        [JsonIgnore]
        public List<CommissionCriticalError> CommissionCriticalActions =>
            _commissionCriticalActions ?? (_commissionCriticalActions = new List<CommissionCriticalError>());

        [JsonIgnore]
        private bool _initialized;

        public class ActionGroups
        {
            [JsonProperty(PropertyName = "InfusionsBase")]
            private List<string> _infusionsBase;

            [JsonProperty(PropertyName = "Infusions")]
            public List<ActionModel> Infusions;

            [JsonProperty(PropertyName = "SubstancesBase")]
            private List<string> _substancesBase;

            [JsonProperty(PropertyName = "Substances")]
            public List<ActionModel> Substances;

            [JsonProperty(PropertyName = "ManipulationsBase")]
            private List<string> _manipulationsBase;

            [JsonProperty(PropertyName = "Manipulations")]
            public List<ActionModel> Manipulations;

            [JsonIgnore]
            private ActionModel _oxygen;

            [JsonIgnore]
            private bool _initialized;

            /// <summary>
            /// Builds a new list in a fixed order: infusions, substances, manipulations, then
            /// oxygen. Before Init succeeds, the oxygen entry is null.
            /// </summary>
            public List<ActionModel> ToSingleList()
            {
                var all = new List<ActionModel>();

                all.AddRange(Infusions);
                all.AddRange(Substances);
                all.AddRange(Manipulations);
                all.Add(_oxygen);

                return all;
            }

            /// <summary>
            /// The groups are filled in order, and the first id not found stops the process.
            /// Entries already appended stay in their lists, and _initialized stays false.
            /// </summary>
            public Res Init(List<ActionModel> baseActions)
            {
                if (_initialized)
                {
                    return "Already initialized";
                }

                if (baseActions.IsNullOrEmpty())
                {
                    return "BaseActions are null or empty";
                }

                if (AddFromBase(baseActions, Infusions, _infusionsBase).IsErr(out var e0))
                {
                    return $"Failed to add BaseAction to Infusions, id: {e0}";
                }

                if (AddFromBase(baseActions, Substances, _substancesBase).IsErr(out var e1))
                {
                    return $"Failed to add BaseAction to Substances, id: {e1}";
                }

                if (AddFromBase(baseActions, Manipulations, _manipulationsBase).IsErr(out var e2))
                {
                    return $"Failed to add BaseAction to Manipulations, id: {e2}";
                }

                // Oxygen is looked up by this fixed id in the base actions themselves, not through
                // the id lists. It is kept apart from the three groups and only joins them in
                // ToSingleList.
                _oxygen = baseActions.FirstOrDefault(a => a.Id == "SupplementalOxygen");
                if (_oxygen == null)
                {
                    return "Oxygen is not set in BaseActions";
                }

                _initialized = true;
                return Res.Ok();
            }

            /// <summary>
            /// For each id, this appends the first base action with that id, so a repeated id adds
            /// the same instance twice.
            /// </summary>
            private static Res AddFromBase(List<ActionModel> baseActions, List<ActionModel> target, List<string> ids)
            {
                foreach (var id in ids)
                {
                    var actionModel = baseActions.FirstOrDefault(ba => ba.Id == id);
                    if (actionModel == null)
                    {
                        // The missing id becomes the error value, and Init places it into its
                        // failure message.
                        return id;
                    }

                    target.Add(actionModel);
                }

                return Res.Ok();
            }
        }

        public class ScenarioEvent
        {
            [JsonProperty(PropertyName = "Id")]
            public string Id;

            [JsonProperty(PropertyName = "Time")]
            public double Time;

            [JsonProperty(PropertyName = "Actions")]
            public List<ActionModel> Actions;
        }

        public Res Init(List<ActionModel> baseActions)
        {
            if (_initialized)
            {
                return "Already initialized";
            }

            // The action groups are resolved first. If that fails, the questions are left
            // untouched and the scenario stays uninitialized.
            if (Actions.Init(baseActions).IsErr(out var e))
            {
                return $"Failed to initialize ActionGroups: {e}";
            }

            // The first answer of every question and diagnosis is forced to correct, while the
            // other answers keep their deserialized flags. An empty Answers list makes the index
            // access throw.
            Questions.ForEach(q => { q.Answers[0].Correct = true; });
            Diagnose.ForEach(q => { q.Answers[0].Correct = true; });

            _initialized = true;
            return Res.Ok();
        }
    }
}
