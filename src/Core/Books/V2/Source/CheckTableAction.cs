/*
 * Holds one check table action from JSON and exposes its optional raw fields as Opt values. Null
 * or empty strings, null numbers and null or empty arrays all count as absent. It also gives each
 * action a runtime id that trackers use to find it, and it classifies trigger ids.
 */
using System;
using System.Linq;
using Core.Common;
using Newtonsoft.Json;
using UnityEngine;

namespace Core.Books.V2.Source
{
    public class CheckTableAction
    {
        [JsonProperty(PropertyName = "name")]
        public readonly string Name;
        [JsonProperty(PropertyName = "speech")]
        private readonly string _speech;
        [JsonProperty(PropertyName = "answer")]
        private readonly string _answer;
        [JsonProperty(PropertyName = "button_name")]
        private readonly string _buttonName;
        /// <summary>
        /// In CheckTableTracker, level 0 opens a new section, and any other level places the action
        /// inside the latest section.
        /// </summary>
        [JsonProperty(PropertyName = "level")]
        public readonly int Level;
        [JsonProperty(PropertyName = "unordered")]
        public readonly bool Unordered;
        [JsonProperty(PropertyName = "menu")]
        private readonly int? _menu;
        [JsonProperty(PropertyName = "grade")]
        private readonly int? _grade;
        
        [JsonProperty(PropertyName = "checkup_trigger_ids")]
        private readonly int[] _checkupIdTriggers;
        [JsonProperty(PropertyName = "action_triggers")]
        private readonly string[] _actionTriggers;

        public Opt<string> Speech => _speech.IsNullOrEmpty() ? Opt<string>.None() : Opt<string>.Some(_speech);
        public Opt<string> Answer => _answer.IsNullOrEmpty() ? Opt<string>.None() : Opt<string>.Some(_answer);
        public Opt<string> ButtonName => _buttonName.IsNullOrEmpty() ? Opt<string>.None() : Opt<string>.Some(_buttonName);
        [JsonIgnore]
        public bool Ordered => !Unordered;
        public Opt<int> Menu => _menu == null ? Opt<int>.None() : Opt<int>.Some(_menu.Value);
        public Opt<int> Grade => _grade == null ? Opt<int>.None() : Opt<int>.Some(_grade.Value);
        /// <summary>
        /// A missing grade counts as 0, so an action is gradable only when its grade is present and
        /// non-zero.
        /// </summary>
        public bool IsGradable => Grade.OrElse(0) != 0;
        public bool IsNotGradable => Grade.OrElse(0) == 0;

        public Opt<int[]> CheckupIdTriggers => _checkupIdTriggers is { Length: > 0 } ? Opt<int[]>.Some(_checkupIdTriggers) : Opt<int[]>.None();
        public Opt<string[]> ActionTriggers => _actionTriggers is { Length: > 0 } ? Opt<string[]>.Some(_actionTriggers) : Opt<string[]>.None();
        public bool HasAnyTriggers => CheckupIdTriggers.IsSome() || ActionTriggers.IsSome();
        
        [JsonProperty(PropertyName = "__tests_only_runtime_id")]
        private string _runtimeId;
        /// <summary>
        /// Unless the JSON presets it, the id is a hash of name, level and a fresh Guid, made on
        /// first read and then cached. Two actions with the same name and level still get different
        /// ids, and the id changes from one load to the next.
        /// </summary>
        public string RuntimeId => _runtimeId ??= Hash128.Compute($"{Name}{Level}{Guid.NewGuid()}").ToString();
        /// <summary>
        /// True when the id has no "select" in any letter case and has at least one non-digit
        /// character: "12" gives false, "select_5" gives false, "dialog_x" gives true.
        /// </summary>
        public static bool IsServiceTrigger(string triggerId) => !triggerId.ToLower().Contains("select") && triggerId.Any(letter => !char.IsDigit(letter));
    }
}
