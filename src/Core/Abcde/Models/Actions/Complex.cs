/*
 * Base for selections: holds the id, name, child selections and constants of a tree node, and
 * builds typed constant lookups on top of the abstract FindConstant. Each typed lookup first finds
 * the constant, then checks its Type and reads the matching field.
 */
using System.Collections.Generic;
using Core.Common;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;

namespace Core.Abcde.Models.Actions
{
    public abstract class Complex
    {
        [JsonProperty("Id")]
        public readonly string Id;
        [JsonProperty("Name")]
        public readonly string Name;
        [JsonProperty("Selections")]
        [CanBeNull]
        public readonly IReadOnlyCollection<Selection> Selections;
        [JsonProperty("Constants")]
        [CanBeNull]
        public readonly IReadOnlyCollection<Constant> Constants;

        public abstract Opt<Constant> FindConstant(string id);

        public abstract Opt<Selection> FindParameter(string id);

        protected Complex() { }

        protected Complex(
            string id,
            string name,
            IReadOnlyCollection<Selection> selections,
            IReadOnlyCollection<Constant> constants
        ) {
            Id = id;
            Name = name;
            Selections = selections;
            Constants = constants;
        }

        /// <summary>
        /// Type Number only means Text is null, so this relies on the found constant having Number
        /// set; a mismatch is logged.
        /// </summary>
        public Opt<double> FindConstantNumberValue(string id) {
            if (FindConstant(id).IsSome(out Constant constant) == false) {
                return Opt<double>.None();
            }

            if (constant.Type != Constant.Types.Number) {
                Debug.LogError($"[ABCDE] Found parameter (with id: {id}), but it's not of the type number!");
                return Opt<double>.None();
            }

            return constant.Number.Value;
        }

        /// <summary>
        /// Accepts only constants with Text and without Number; a unit number with that id is
        /// rejected and logged.
        /// </summary>
        public Opt<string> FindConstantSelectionValue(string id) {
            if (FindConstant(id).IsSome(out Constant constant) == false) {
                return Opt<string>.None();
            }

            if (constant.Type != Constant.Types.Selection) {
                Debug.LogError($"[ABCDE] Found parameter (with id: {id}), but it's not of the type number!");
                return Opt<string>.None();
            }

            return constant.Text;
        }

        /// <summary>
        /// A mismatch returns None without logging; UnitNumber means both Number and Text are set,
        /// so Number.Value has a value.
        /// </summary>
        public Opt<(double, string)> FindConstantUnitNumberValue(string id) {
            if (FindConstant(id).IsSome(out Constant constant) == false) {
                return Opt<(double, string)>.None();
            }

            if (constant.Type != Constant.Types.UnitNumber) {
                return Opt<(double, string)>.None();
            }

            return (constant.Number.Value, constant.Text);

        }
    }
}
