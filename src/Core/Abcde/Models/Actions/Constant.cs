/*
 * Holds one constant value read from JSON, its kind derived from which of Number and Text are
 * present.
 */
using System;
using Core.Abcde.Models.ActionModels;
using Core.Common;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Core.Abcde.Models.Actions
{
    public class Constant
    {
        /// <summary>
        /// Json.NET rejects input in which Action or Parameter is missing.
        /// </summary>
        [JsonProperty("Action", Required = Required.Always)]
        public readonly string Action;
        [JsonProperty("Parameter", Required = Required.Always)]
        public readonly string Parameter;
        [JsonProperty("Number")]
        [CanBeNull]
        public readonly double? Number;
        [JsonProperty("Text")]
        [CanBeNull]
        public readonly string Text;

        /// <summary>
        /// Both set gives UnitNumber, only Text gives Selection, and all else, neither set
        /// included, gives Number.
        /// </summary>
        [JsonIgnore]
        public Types Type {
            get {
                if (Text != null && Number != null) {
                    return Types.UnitNumber;
                }

                return Text != null ? Types.Selection : Types.Number;
            }
        }

        public enum Types {
            Number,
            Selection,
            UnitNumber,
        }
    }
}
