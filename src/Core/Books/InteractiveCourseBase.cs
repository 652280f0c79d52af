/*
 * Defines the data model that Newtonsoft.Json fills from an interactive-course document. The model
 * holds free actions, tools, check-table rows, texts, initial states, execution-tool pairs and
 * prompts. Several members parse packed strings as they are read: numeric action ids,
 * semicolon-separated parameters and results, and per-mode lists of associated actions. After
 * deserialization, CreateDictionaries must be called to fill ExecutionToolTypeMap from
 * ExecutionTools; until then the map is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Common;
using Newtonsoft.Json;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Core.Books
{
    public class InteractiveCourseBase
    {
        [JsonProperty("FreeActions")] public FreeAction[] FreeActions;
        /// <summary>
        /// The JSON key "ToolsDataType3" differs from the field name, so renaming the key in the
        /// data or the attribute breaks loading.
        /// </summary>
        [JsonProperty("ToolsDataType3")] public ToolData[] ToolsData;
        [JsonProperty("CheckTable")] public CheckTableItem[] CheckTable;
        [JsonProperty("Texts")] public Text[] Texts;
        [JsonProperty("Initial")] public Initial[] InitialData;
        /// <summary>
        /// These pairs are the only source of ExecutionToolTypeMap, and they are read only when
        /// CreateDictionaries runs.
        /// </summary>
        [JsonProperty("Type-ExecTool Transcription")] public ExecutionTool[] ExecutionTools;
        [JsonProperty("Prompts")] public Prompt[] Prompts;

        /// <summary>
        /// Maps execution-tool Type to Tool; filled only by CreateDictionaries, where the first
        /// entry for a Type wins.
        /// </summary>
        public Dictionary<string, string> ExecutionToolTypeMap { get; } = new();
        
        public class FreeAction
        {
            [JsonProperty("id_scenario")] public string IdScenario;
            [JsonIgnore] public string IdAction;
            /// <summary>
            /// Private, but still deserialized because it carries JsonProperty; the only reader is
            /// BleCyclesCount.
            /// </summary>
            [JsonProperty("Mannequin_parameters")] private string _mannequinParameters;
            [JsonProperty("name_action")] public string NameAction;
            [JsonProperty("condition_states")] public string[] ConditionStates;
            [JsonProperty("states_immediate_effect")] public string[] StatesImmediateEffect;
            [JsonProperty("states_post_effect")] public string[] StatesPostEffect;
            [JsonProperty("Action")] public string[] Action;
            [JsonProperty("post_functions")] public string[] PostFunctions;
            [JsonProperty("Executor")] public string Executor;
            [JsonProperty("ExpectedResult")] public string ExpectedResult;
            [JsonProperty("ExpectedParameter")] public string ExpectedParameter;
            [JsonProperty("trigger_names")] public string[] TriggerNames;
            [JsonProperty("ObjToOutline")] public string[] ObjectsToOutline;

            /// <summary>
            /// Stays -1 when the JSON has no "id_action" key, because the setter below then never
            /// runs.
            /// </summary>
            [JsonIgnore] public int IdActionInt = -1;

            /// <summary>
            /// Write-only hook that Newtonsoft calls for "id_action" and that fills both id fields.
            /// int.Parse throws on a non-numeric id, so one bad id fails the whole deserialization.
            /// </summary>
            [JsonProperty("id_action")]
            private string IdActionSetter
            {
                set
                {
                    IdActionInt = int.Parse(value);
                    IdAction = value;
                }
            }

            /// <summary>
            /// Takes the first ';'-separated token of the mannequin parameters as a count. For
            /// example, "3;x" gives 3, "abc;3" gives 0, and an empty string gives 0.
            /// </summary>
            [JsonIgnore]
            public int BleCyclesCount
            {
                get
                {
                    if (_mannequinParameters.IsNullOrEmpty())
                    {
                        return 0;
                    }
                    else
                    {
                        string cyclesCountAsStr = _mannequinParameters.Split(';').First();
                        if (int.TryParse(cyclesCountAsStr, out var cyclesCountAsInt))
                        {
                            return cyclesCountAsInt;
                        }
                        return 0;
                    }
                }
            }

            /// <summary>
            /// Computed on every read; returns null (not an empty array) when ExpectedResult is
            /// empty.
            /// </summary>
            public string[] ExpectedResultArray
            {
                get
                {
                    if (string.IsNullOrEmpty(ExpectedResult))
                    {
                        return null;
                    }

                    // Only multi-value results are sorted, so "b;a" yields ["a","b"]; a single
                    // value like "a" is returned as one element.
                    var results = ExpectedResult.Split(';');
                    if (results.Length > 1)
                    {
                        results = results.OrderBy(x => x).ToArray();
                    }
                    return results;
                }
            }
        }

        /// <summary>
        /// AssetId is readonly and ignored by JSON, so it is set only through the constructor.
        /// </summary>
        public class ToolData
        {
            [JsonProperty("ScenarioId")] public string ScenarioId;
            [JsonProperty("ToolId")] public string ToolId;
            [JsonProperty("Type")] public string Type;
            [JsonProperty("IsRoot")] public int IsRoot;
            [JsonProperty("Parameters")] public string[] Parameters;
            [JsonProperty("ToolOwners")] public string[] ToolOwners;
            [JsonProperty("BonesToInteract")] public string[] BonesToInteract;
            [JsonProperty("Distractors")] public string[] Distractors;
            [JsonProperty("MainSockets")] public string[] MainSockets;
            [JsonProperty("ToolStatus")] public string ToolStatus;
            [JsonProperty("SocketPosRot")] public string[] SocketPositionRotation;
            [JsonProperty("SterileFailer")] public string[] SterileFailers;
            [JsonProperty("TutorialName")] public string TutorialName;
            [JsonProperty("TextOnTrigger")] public string[] TextsOnTrigger;
            [JsonProperty("AudioOnTrigger")] public string AudioOnTrigger;
            [JsonIgnore] public readonly string AssetId;

            public ToolData(string scenarioId, string toolId, string assetId)
            {
                ScenarioId = scenarioId;
                ToolId = toolId;
                AssetId = assetId;
            }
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
            [JsonProperty("ErrorDebriefing")] public string ErrorDebriefing;
            [JsonProperty("CorrectDebriefing")] public string CorrectDebriefing;
            [JsonProperty("NotInTimeDebriefing")] public string NotInTimeDebriefing;
            [JsonProperty("CriticalError")] public string CriticalError;
            [JsonProperty("ActionType")] public string ActionType;
            
            /// <summary>
            /// Returns an empty list when there are no ids, and keeps duplicates and the order
            /// found.
            /// </summary>
            public IReadOnlyCollection<string> GetAssociatedFreeActionsIdsForMode(CaseMode mode)
            {
                var result = new List<string>();
                if (AssociatedFreeActionsIds == null || AssociatedFreeActionsIds.Length == 0)
                {
                    return result;
                }

                // Whitespace is removed first, so "learn, 1, 2" becomes "learn,1,2" before
                // splitting.
                var noSpacesActions = AssociatedFreeActionsIds
                    .Select(af => System.Text.RegularExpressions.Regex.Replace(af, @"\s+", "")).ToList();
                // With exactly one entry, every comma token is returned whatever the mode, with no
                // mode prefix stripped. For example, ["4,5"] gives ["4","5"] for any mode, and an
                // undefined mode does not throw on this path.
                if (noSpacesActions.Count == 1)
                {
                    result.AddRange(noSpacesActions[0].Split(','));
                    return result;
                }

                // With several entries, each is read as "mode,id,id...", and only entries whose
                // first token matches the mode contribute. For example, ["learn,1,2","exam,3"]
                // with Exam gives ["3"], and an entry of just "exam" adds nothing.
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
                            // Reached only on the multi-entry path, for a CaseMode value not
                            // handled above.
                            throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
                    }
                }

                return result;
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
            [JsonProperty("speakers")] public string[] Speakers;
            [JsonProperty("functions")] public string[] Functions;
        }

        public class ExecutionTool
        {
            [JsonProperty("Type")] public string Type;
            [JsonProperty("ExecutionTool")] public string Tool;
        }

        public class Prompt
        {
            [JsonProperty("Id")] public string Id;
            [JsonProperty("Behaviour")] public string Behaviour;
            [JsonProperty("Analysis")] public string Analysis;
        }
        
        /// <summary>
        /// Throws NullReferenceException if ExecutionTools was not in the JSON. Calling it twice
        /// logs every Type as a duplicate, because the map is never cleared.
        /// </summary>
        public void CreateDictionaries()
        {
            foreach (var ex in ExecutionTools)
            {
                // A later duplicate Type is logged and skipped, so the first mapping is kept.
                if (ExecutionToolTypeMap.ContainsKey(ex.Type))
                {
                    Debug.LogError(
                        $"Duplicated execution tools type found: {ex.Type} in InteractiveCourses goggle sheet -> Type-ExecTool Transcription(list) -> Type");
                    continue;
                }

                ExecutionToolTypeMap.Add(ex.Type, ex.Tool);
            }
        }
    }   
    
    
}
