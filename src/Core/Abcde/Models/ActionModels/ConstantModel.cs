/*
 * Describes one named constant value read from JSON and derives its kind from which of Number and
 * Text are present.
 */
using Core.Abcde.Models.Actions;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Core.Abcde.Models.ActionModels
{
    public class ConstantModel
    {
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
        /// Both set gives UnitNumber, only Text gives Selection, and anything else, including
        /// neither set, gives Number.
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
