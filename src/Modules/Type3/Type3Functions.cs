/*
 * Turns comma-separated scenario commands into actions on the scene and on the controller. The
 * constructor collects the command name of every initial function, free-action function and
 * post-function, then binds each name to a handler. It tries the fixed-layout table first, then
 * the variable-layout table, and logs any name neither table knows. Execute later strips
 * whitespace from each definition, splits it on commas and dispatches it, checking the extended
 * table before the default one. Each handler receives the raw argument array with the command name
 * at index 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Core.Books;
using Core.Common;
using Core.PlayerManager;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Modules.Type3.Interactables;
using Supyrb;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Modules.Type3
{
    public class Type3Functions
    {
        public const string VrHandsFunctionName = "vr_hands";
        public const string SpeechFunctionName = "speech";
        public const string SetHintSpeakerFunctionName = "set_hint_speaker";

        /// <summary>
        /// Kept as a mutable Dictionary because OverwriteDefaultFunction writes into it after
        /// construction, while the extended table stays read-only.
        /// </summary>
        private readonly Dictionary<string, DefaultFunctionDelegate> _defaultFunctions;
        private readonly IReadOnlyDictionary<string, ExtendedFunctionDelegate> _extendedFunctions;

        public Type3Functions(IReadOnlyCollection<FreeAction> freeActions, Initial initial, IPlayerManager playerManager)
        {
            List<string> scenarioFunctionsNamesList = new List<string>();

            // The name is the text before the first comma, or the whole string when there is no
            // comma; unlike Execute, whitespace is not removed here, so names are matched exactly
            // as written.
            scenarioFunctionsNamesList.AddRange(initial.Functions.Select(function => function.Split(',')[0]));
            // Free actions whose Functions or PostFunctions are null are skipped rather than
            // flattened.
            scenarioFunctionsNamesList.AddRange(freeActions
                                                    .Where(fa => fa.Functions != null)
                                                    .SelectMany(fa => fa.Functions)
                                                    .Select(function => function.Split(',')[0]));
            scenarioFunctionsNamesList.AddRange(freeActions
                                                    .Where(fa => fa.PostFunctions != null)
                                                    .SelectMany(fa => fa.PostFunctions)
                                                    .Select(function => function.Split(',')[0]));
            // The set removes duplicate names, so each name is bound once and the Dictionary.Add
            // calls below never meet a repeated key.
            HashSet<string> scenarioFunctions = new HashSet<string>(scenarioFunctionsNamesList);

            // Records the names bound in a pass; they are removed from the set only after the
            // loop, because a HashSet cannot be modified while it is being enumerated.
            List<string> alreadyRegisteredFunctions = new List<string>();

            //Default operation - arguments count = specific commands
            Dictionary<string, DefaultFunctionDelegate> defaultFunctionsTemp = new Dictionary<string, DefaultFunctionDelegate>();

            foreach (string functionName in scenarioFunctions)
            {
                // The argument layout is fixed per command, with args[0] being the command name
                // itself; a name not listed here yields null and is left for the extended pass.
                DefaultFunctionDelegate function = functionName switch
                {
                    VrHandsFunctionName => (args, _) => Signals.Get<ChangeHandsTypeSignal>().Dispatch(args[1]),
                    "enable_object" => (args, _) => UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                                                   .FirstOrDefault(x => x.name == args[1])?.gameObject.SetActive(true),
                    "disable_object" => (args, _) => UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                                                    .FirstOrDefault(x => x.name == args[1])?.gameObject.SetActive(false),
                    "exam" => (args, controller) => controller.ShowCheckUp(args[1]).Forget(),
                    "show_wall" => (args, controller) =>
                    {
                        // For show_wall, args[1] is the key passed to StartObserving and args[2]
                        // names the text object; this search finds active objects only, unlike
                        // enable_object and set_text, which include inactive ones.
                        TextMeshProUGUI foundText =
                            UnityEngine.Object.FindObjectsByType<TextMeshProUGUI>(FindObjectsSortMode.None).FirstOrDefault(t => t.name == args[2]);

                        controller.StatusManager.StartObserving(args[1], foundText);
                    },
                    "hint_checkup" => (args, controller) =>
                        controller.view.ShowCheckUpHint(args[1..].Select(controller.StatusManager.GetCheckupNameAndValue)),
                    "hide_wall" => (args, controller) =>
                    {
                        TextMeshProUGUI foundText =
                            UnityEngine.Object.FindObjectsByType<TextMeshProUGUI>(FindObjectsSortMode.None).FirstOrDefault(t => t.name == args[2]);

                        // The text is reset to "-" before observation stops, so the wall no longer
                        // shows the last observed value.
                        if (foundText != null) foundText.text = "-";
                        controller.StatusManager.StopObserving(args[1]);
                    },
                    "lock_head" => (args, controller) =>
                        controller.SpeakersManager.ToggleHeadLocking(args[1], true),
                    "unlock_head" => (args, controller) =>
                        controller.SpeakersManager.ToggleHeadLocking(args[1], false),
                    SpeechFunctionName => (args, controller) =>
                    {
                        //speak,id state,id text,id state,id text
                        List<(string, string)> phrases = new List<(string, string)>();
                        (string, string) phrase = (null, null);

                        // Odd indices hold a speaker id and even indices a text id resolved
                        // through controller.Texts; e.g. "speech,a,5,b,7" yields (a, Texts["5"])
                        // and (b, Texts["7"]), and a trailing unpaired id is dropped because a
                        // phrase is only added on an even index.
                        for (int i = 1; i < args.Length; i++)
                        {
                            if (i % 2 == 1) phrase.Item1 = args[i];
                            else
                            {
                                phrase.Item2 = controller.Texts[args[i]];
                                // The tuple is a value type, so Add stores a copy and reusing
                                // phrase on the next pair does not alter entries already added.
                                phrases.Add(phrase);
                            }
                        }

                        controller.SpeakersManager.SpeakPhrases(phrases);
                    },
                    SetHintSpeakerFunctionName => (args, controller) =>
                        controller.SpeakersManager.SetHintSpeaker(args[1]),
                    "set_wall_hint" => (args, controller) =>
                        controller.wallHint =
                            UnityEngine.Object.FindObjectsByType<TextMeshProUGUI>(FindObjectsSortMode.None).FirstOrDefault(t => t.name == args[1]),
                    "set_name" => (args, controller) =>
                    {
                        // Takes the first action with this id across all interactables; if no
                        // action matches or the title cannot be formatted, the description is left
                        // unchanged.
                        string idAction = args[1];
                        InteractableAction action = controller
                                                    .Interactables.SelectMany(i => i.AllActions)
                                                    .FirstOrDefault(ia => ia.FreeAction.IdAction == idAction);
                        if (action == null) return;
                        
                        string title = GetFormatedText(args[2], controller.States, controller.Texts);
                        if (title == null) return;
                        
                        action.Description = title;
                    },
                    //set_text,имя объекта,id text
                    "set_text" => (args, controller) =>
                    {
                        string objectName = args[1];

                        TextMeshProUGUI t = UnityEngine.Object.FindObjectsByType<TextMeshProUGUI>(FindObjectsInactive.Include, FindObjectsSortMode.None).FirstOrDefault(o => o.name == objectName);

                        if (t == null) return;

                        // The formatted text is assigned as returned, so a failed lookup in
                        // GetFormatedText produces a null text here.
                        var text = GetFormatedText(args[2], controller.States, controller.Texts);
                        t.text = text;
                    },
                    "move" => (args, controller) =>
                    {
                        // Первый аргумент - имя GameObject для передвижения
                        string sourceName = args[1];
                        string destinationName = args[2];
                        // args[1] is the object to move, args[2] names the new parent (see
                        // FindNewParent), and an optional args[3] names an object whose local
                        // position and rotation are copied.
                        Transform movingObject = GameObject.Find(sourceName).transform;
                        Transform destination = args.Length == 4 ? GameObject.Find(args[3]).transform : null;
                        Vector3 newPosition = Vector3.zero;
                        // For an "owner+child" name this can return null when the child is
                        // missing, in which case SetParent moves the object to the scene root.
                        Transform newParent = FindNewParent(destinationName, playerManager);

                        if (destination != null)
                        {
                            newPosition += destination.localPosition;
                        }

                        // The hand anchor uses a fixed offset that replaces any position taken
                        // from args[3], while the rotation from args[3] still applies.
                        if (destinationName == "hand_point")
                        {
                            newPosition = new Vector3(0.12f, -0.09f, 0.21f);
                        }

                        Quaternion newRotation = destination == null ? Quaternion.identity : destination.localRotation;

                        // Делаем движение
                        movingObject.SetParent(newParent, false);
                        movingObject.localPosition = newPosition;
                        movingObject.localRotation = newRotation;

                        // убираем анимацию из рук
                        if (destinationName == "hand_point" && newParent != null)
                        {
                            // Called only when the hand anchor was found, so the controller is
                            // told about the held object only after it is actually attached.
                            controller.ChangeObjectInHand(movingObject.gameObject);
                        }
                    },
                    _ => null
                };

                // A null here means the name belongs to no default command; it stays in the set
                // for the extended pass.
                if (function == null) continue;
                alreadyRegisteredFunctions.Add(functionName);
                defaultFunctionsTemp.Add(functionName, function);
            }

            _defaultFunctions = defaultFunctionsTemp;
            // After this removal the set holds only names that are not default commands, and the
            // extended pass checks those.
            alreadyRegisteredFunctions.ForEach(functionName => scenarioFunctions.Remove(functionName));
            alreadyRegisteredFunctions.Clear();

            //Extended operation - arguments count != specific commands
            Dictionary<string, ExtendedFunctionDelegate> extendedFunctionTemp = new Dictionary<string, ExtendedFunctionDelegate>();
            foreach (string functionName in scenarioFunctions)
            {
                ExtendedFunctionDelegate function = functionName switch
                {
                    "select" => (args, controller, action) =>
                    {
                        // Layout: select,stagesCount,finishId,abortId, then per stage
                        // optionsCount,title,stateKey followed by the options; e.g.
                        // "select,1,A,B,2,T,k,x,y" gives one stage titled T with key k and options
                        // x and y.
                        SelectInstructions instructions = new SelectInstructions();
                        int argIndex = 1;
                        if (!int.TryParse(args[argIndex++], out int stagesCount))
                        {
                            Debug.LogError($"Select function error[stages count, arg #{argIndex + 1}]: {action.FreeAction.NameAction}");
                            return;
                        }

                        instructions.ActionIdToInvokeOnFinish = args[argIndex++];
                        instructions.ActionIdToInvokeOnAbort = args[argIndex++];
                        bool isExamMode = controller.modeProcessor.GetMode() == CaseMode.Exam;
                        for (int i = 0; i < stagesCount; i++)
                        {
                            SelectInstructions.SelectInstructionStage stage = new SelectInstructions.SelectInstructionStage();
                            if (!int.TryParse(args[argIndex++], out int optionsCount))
                            {
                                Debug
                                    .LogError(
                                        $"Select function error[options count for {i + 1} stage, arg #{argIndex + 1}]: {action.FreeAction.NameAction}");
                                return;
                            }

                            stage.Title = args[argIndex++];
                            stage.StateKey = args[argIndex++];
                            for (int j = 0; j < optionsCount; j++)
                            {
                                stage.StateValueOptions.Add(args[argIndex++]);
                                // In exam mode only the first option is kept, and argIndex jumps
                                // past the remaining ones; e.g. with three options, after reading
                                // index n the index becomes n+1, plus 2 gives n+3, so the next
                                // stage begins at the right place.
                                if (isExamMode)
                                {
                                    argIndex += (optionsCount - 1);
                                    break;
                                }
                            }

                            instructions.Stages.Add(stage);
                        }

                        // The selection dialog is started without awaiting, so Execute continues
                        // with the next definition immediately.
                        controller.ShowSelect(instructions, action).Forget();
                    },
                    _ => null
                };

                if (function == null) continue;
                alreadyRegisteredFunctions.Add(functionName);
                extendedFunctionTemp.Add(functionName, function);
            }

            _extendedFunctions = extendedFunctionTemp;
            alreadyRegisteredFunctions.ForEach(functionName => scenarioFunctions.Remove(functionName));

            foreach (string functionName in scenarioFunctions)
            {
                Debug.LogError("[-] Unknown function: " + functionName);
            }
        }

        /// <summary>
        /// Adds or replaces a default handler; a name that is also in the extended table still
        /// dispatches to the extended handler, because Execute checks that table first.
        /// </summary>
        public void OverwriteDefaultFunction(string functionName, DefaultFunctionDelegate functionBody)
        {
            _defaultFunctions[functionName] = functionBody;
        }

        public void Execute(string[] functionDefinitions, Type3Controller controller, InteractableAction action = null)
        {
            if (functionDefinitions == null) return;

            foreach (string functionDefinition in functionDefinitions)
            {
                // Every whitespace character is removed, including inside arguments, so object
                // names and ids cannot contain spaces; displayed spaces come from underscores in
                // GetFormatedText.
                string fixedFunctionDefinition = Regex.Replace(functionDefinition, @"\s+", "");
                if (string.IsNullOrEmpty(fixedFunctionDefinition)) continue;

                string[] args = fixedFunctionDefinition.Split(',');
                string command = args[0];

                // action is optional and is passed only to extended handlers, which use it for
                // error messages and for ShowSelect.
                if (_extendedFunctions.TryGetValue(command, out ExtendedFunctionDelegate extendedFunction))
                {
                    extendedFunction.Invoke(args, controller, action);
                }
                else if (_defaultFunctions.TryGetValue(command, out DefaultFunctionDelegate defaultFunction))
                {
                    defaultFunction.Invoke(args, controller);
                }
                else
                {
                    Debug.LogError("[-] No function defined with name: " + command);
                }
            }
        }


        #region Utils
        /// <summary>
        /// Replaces each [key]: a key that parses as an int is looked up directly in texts, and any
        /// other key is first resolved through states to a text id. For example, with texts
        /// {5:"Step", 9:"Pulse"} and states {hp:"9"}, "[5]_of_[hp]" becomes "Step of Pulse". A
        /// missing key throws inside the lambda, and the exception is logged and turned into a null
        /// result.
        /// </summary>
        private static string GetFormatedText(string format, IReadOnlyDictionary<string, string> states, IReadOnlyDictionary<string, string> texts)
        {
            string title;
            try
            {
                title = Regex.Replace(format,
                                      @"[\[][^\]]+[\]]",
                                      match =>
                                      {
                                          string key = match.Value.Trim('[', ']');

                                          if (int.TryParse(key, out _))
                                          {
                                              if (!texts.ContainsKey(key)) throw new Exception("[set_name function] Text with id " + key + " not found!");
                                              return texts[key];
                                          }
                                          else
                                          {
                                              if (!states.ContainsKey(key)) throw new Exception("[set_name function] State with id " + key + " not found!");
                                              string id = states[key];

                                              if (!texts.ContainsKey(id)) throw new Exception("[set_name function] Text with id " + id + " not found!");
                                              return texts[id];
                                          }
                                      });
                // Runs after substitution, so underscores and '#' inside looked-up texts are
                // converted too: '#' becomes a line break.
                title = title.Replace('_', ' ');
                title = title.Replace('#', '\n');
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return null;
            }

            return title;
        }

        /// <summary>
        /// "hand_point" maps to the player's item anchor. "owner+child" searches the owner and all
        /// of its descendants, including inactive ones, and ignores any segments after the second.
        /// Any other name goes through GameObject.Find, which only finds active objects.
        /// </summary>
        public static Transform FindNewParent(string parentName, IPlayerManager playerManager)
        {
            if (parentName == "hand_point")
            {
                // Ищем точку объекта в руке
                return playerManager.GetItemAnchorPoint();
            }
            else if (parentName.Contains("+"))
            {
                // Да, это может оказаться здесь.
                // Если указана точка крепления к объекту,
                // то помещаем вещь как дочерний объект текущего родителя-владельца.
                string[] parentHierarchyNames = parentName.Split('+');
                string ownerName = parentHierarchyNames[0];
                string newParentName = parentHierarchyNames[1];
                Transform[] possibleAttachers = GameObject.Find(ownerName).transform.GetComponentsInChildren<Transform>(true);

                return possibleAttachers.FirstOrDefault(x => x.name == newParentName);
            }
            else
            {
                return GameObject.Find(parentName).transform;
            }
        }

        #endregion


        /// <summary>
        /// Public so outside code can pass a handler to OverwriteDefaultFunction; the extended
        /// delegate stays private because that table cannot be changed.
        /// </summary>
        public delegate void DefaultFunctionDelegate(string[] args, Type3Controller controller);

        private delegate void ExtendedFunctionDelegate(string[] args, Type3Controller controller, InteractableAction action);


        public class SelectInstructions
        {
            public string ActionIdToInvokeOnFinish;
            public string ActionIdToInvokeOnAbort;

            public readonly List<SelectInstructionStage> Stages = new List<SelectInstructionStage>();

            /// <summary>
            /// Builds a map from each stage's StateKey to its StateValue; ToDictionary throws if
            /// two stages share a StateKey.
            /// </summary>
            public Dictionary<string, string> StagesStatesToDictionary()
            {
                return Stages.ToDictionary(stage => stage.StateKey, stage => stage.StateValue);
            }

            public class SelectInstructionStage
            {
                public string Title;

                public string StateKey;
                public string StateValue;

                /// <summary>
                /// Holds the options parsed for the stage, in argument order; in exam mode it holds
                /// only the first option.
                /// </summary>
                public readonly List<string> StateValueOptions = new List<string>();
            }
        }
    }
}
