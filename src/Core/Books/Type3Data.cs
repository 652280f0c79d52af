/*
 * Defines the model that Newtonsoft.Json fills from a type-3 course document: free actions,
 * initial states, status transitions, texts and check-table rows. As the JSON is read, free
 * actions turn a numeric id into an int and an attribute list into three flags. Status transitions
 * come with an equality comparer that matches them by their id values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Common;
using Core.PF.TitleData;
using Newtonsoft.Json;

namespace Core.Books
{
    public class Type3Data
    {
        [JsonProperty("freeActions")] public FreeAction[] FreeActions;
        [JsonProperty("initial")] public Initial[] Initial;
        [JsonProperty("statusTransitions")] public StatusTransition[] StatusTransitions;
        [JsonProperty("texts")] public Text[] Texts;
        [JsonProperty("checkTable")] public CheckTableItem[] CheckTable;
    }

    public class FreeAction
    {
        [JsonProperty("id_scenario")] public string IdScenario;
        /// <summary>
        /// Filled together with IdActionInt by IdActionSetter.
        /// </summary>
        [JsonIgnore] public string IdAction;
        // There is not such parameter in json
        [JsonIgnore] public bool HasSingleTapAttribute;
        // There is not such parameter in json
        [JsonIgnore] public bool HasInvokableAttribute;
        // There is not such parameter in json
        [JsonIgnore] public bool HasOnceAttribute;
        [JsonProperty("name_action")] public string NameAction;
        [JsonProperty("condition_states")] public string[] ConditionStates;
        [JsonProperty("states_immediate_effect")] public string[] StatesImmediateEffect;
        [JsonProperty("states_post_effect")] public string[] StatesPostEffect;
        [JsonProperty("functions")] public string[] Functions;
        [JsonProperty("post_functions")] public string[] PostFunctions;
        [JsonProperty("point_menu")] public string PointMenu;
        [JsonProperty("trigger_names")] public string[] TriggerNames;

        /// <summary>
        /// Stays -1 when "id_action" is absent.
        /// </summary>
        [JsonIgnore] public int IdActionInt = -1;
        
        [JsonProperty("id_action")]
        private string IdActionSetter
        {
            set
            {
                // int.Parse throws on a non-numeric id, which fails deserialization.
                IdActionInt = int.Parse(value);
                IdAction = value;
            }
        }

        /// <summary>
        /// Flags are set only when "attributes" is present, and match whole elements exactly. For
        /// example, ["once","invokable"] sets HasOnceAttribute and HasInvokableAttribute but not
        /// HasSingleTapAttribute, and "single tap" would not match.
        /// </summary>
        [JsonProperty("attributes")]
        private string[] AttributesSetter
        {
            set
            {
                HasSingleTapAttribute = value.Contains("single_tap");
                HasInvokableAttribute = value.Contains("invokable");
                HasOnceAttribute = value.Contains("once");
            }
        }
    }

    public class StatusTransition
    {
        [JsonProperty("id_scenario")] public string IdScenario;
        [JsonProperty("id_values")] public string[] IdValues;
        [JsonProperty("conditions")] public string[] Conditions;
        [JsonProperty("from")] public string FromStatus;
        [JsonProperty("to")] public string ToStatus;
        [JsonProperty("type")] public string Type;
        [JsonProperty("parameter")] public string Parameter;

        /// <summary>
        /// Known values of Type.
        /// </summary>
        public const string TypeInterpolate = "interpolate";
        public const string TypeStop = "stop";
        
        /// <summary>
        /// Treats two transitions as equal when their IdValues arrays match element by element in
        /// order.
        /// </summary>
        public class ComparerByIdValues : IEqualityComparer<StatusTransition>
        {
            public bool Equals(StatusTransition x, StatusTransition y)
            {
                string[] xValues = x.IdValues;
                string[] yValues = y.IdValues;
                // Two null arrays are equal; a null and a non-null array are not.
                if (xValues == null || yValues == null) return xValues == yValues;
                if (xValues.Length != yValues.Length) return false;

                // Keeps only mismatched positions; All(false) is true only when there are none.
                // For example, ["1","2"] vs ["1","3"] leaves "2", giving false.
                return xValues.Where((t, i) => t != yValues[i]).All(t => false);
            }
            
            public int GetHashCode(StatusTransition st)
            {
                // Sums the numeric ids, counting non-numeric ones as 0, so equal arrays always
                // hash alike. ["1","2"] and ["2","1"] share hash 3 but are not equal.
                return st.IdValues == null ? 0 : SumOfIdValues(st.IdValues);
            }

            private static int SumOfIdValues(IEnumerable<string> idValues)
            {
                return idValues.Sum(idValue => int.TryParse(idValue, out var intId) ? intId : 0);
            }
        }
    }

    public class Text
    {
        [JsonProperty("id_scenario")] public string IdScenario;
        [JsonProperty("id")] public string Id;
        [JsonProperty("value")] public string Value;
    }

    public class Initial
    {
        [JsonProperty("id_scenario")] public string IdScenario;
        [JsonProperty("states")] public string[] States;
        [JsonProperty("statuses")] public string[] Statuses;
        [JsonProperty("messages")] public string[] Messages;
        [JsonProperty("speakers")] public string[] Speakers;
        [JsonProperty("functions")] public string[] Functions;
    }
    
    public class CheckTableItem {
        [JsonProperty("id_scenario")] public string IdScenario;
        [JsonProperty("name")] public string Name;
        [JsonProperty("triggers")] public string[] Triggers;
        [JsonProperty("hint")] public string Hint;
        [JsonProperty("associated_free_actions_ids")] public string[] AssociatedFreeActionsIds;
        [JsonProperty("order_rules")] public string[] OrderRules;
        [JsonProperty("critical_conditions")] public string CriticalConditions;//only single string
        [JsonProperty("grade")] public string Grade;
        [JsonProperty("debrifing")] public string Debrifing;
        
        /// <summary>
        /// Same rules as InteractiveCourseBase.CheckTableItem: one entry returns all comma tokens
        /// whatever the mode. With several entries, only those prefixed "learn", "self" or "exam"
        /// matching the mode are returned, without the prefix.
        /// </summary>
        public IReadOnlyCollection<string> GetAssociatedFreeActionsIdsForMode(CaseMode mode)
        {
            var result = new List<string>();
            if (AssociatedFreeActionsIds == null || AssociatedFreeActionsIds.Length == 0)
            {
                return result;
            }

            var noSpacesActions = AssociatedFreeActionsIds
                .Select(af => System.Text.RegularExpressions.Regex.Replace(af, @"\s+", "")).ToList();
            if (noSpacesActions.Count == 1)
            {
                result.AddRange(noSpacesActions[0].Split(','));
                return result;
            }

            foreach (var splittedFa in noSpacesActions.Select(fa => fa.Split(',')))
            {
                switch (mode)
                {
                    case CaseMode.Learn:
                        if (splittedFa[0] == "learn")
                        {
                            result.AddRange(splittedFa[1..]);
                        }

                        break;
                    case CaseMode.Self:
                        if (splittedFa[0] == "self")
                        {
                            result.AddRange(splittedFa[1..]);
                        }

                        break;
                    case CaseMode.Exam:
                        if (splittedFa[0] == "exam")
                        {
                            result.AddRange(splittedFa[1..]);
                        }

                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
                }
            }

            return result;
        }
    }
}
