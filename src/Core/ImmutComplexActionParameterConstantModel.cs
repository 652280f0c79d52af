/*
 * Holds an action parameter whose value is fixed, pairing a binding with one of three value kinds:
 * a plain number, a number with a unit, or a selection string. Each value kind carries its own
 * "ConstantType" discriminator, and the outer record writes "Constant" as its ParameterType so the
 * interface's subtype mapping finds it. ToMut pattern-matches the value kind, copies its fields
 * into the matching mutable type, and rebuilds the binding from its Action and Parameter. If the
 * value is none of the three kinds, ToMut returns an error instead.
 */
namespace Core
{
    using Core.Physiology.Internal.Models.Action;
    using Common;
    using Newtonsoft.Json;
    using System;

    namespace Physiology.Internal.Models.Action
    {
        public partial record ImmutComplexActionParameterConstantModel(
            ImmutComplexActionParameterBinding Binding,
            ImmutComplexActionParameterConstantModel.IImmutComplexActionParameterConstantValue ConstantValue
        ) : IImmutComplexActionParameterModel
        {
            /// <summary>
            /// Must stay equal to the "Constant" name in the subtype mapping on
            /// IImmutComplexActionParameterModel, or JSON written here will not read back as this
            /// type.
            /// </summary>
            [JsonProperty(PropertyName = "ParameterType")]
            public const string ParameterType = "Constant";

            /// <summary>
            /// A field with the positional parameter's name replaces the property the record would
            /// otherwise generate. Required.Always makes Newtonsoft reject input where Binding is
            /// missing or null.
            /// </summary>
            [JsonProperty(PropertyName = "Binding", Required = Required.Always)]
            public readonly ImmutComplexActionParameterBinding Binding = Binding;

            [JsonProperty(PropertyName = "ConstantValue", Required = Required.Always)]
            public readonly IImmutComplexActionParameterConstantValue ConstantValue = ConstantValue;

            /// <summary>
            /// Second-level discriminator: inside a constant parameter, "ConstantType" picks one of
            /// these three value types.
            /// </summary>
            [JsonConverter(typeof(JsonSubTypes.JsonSubtypes), "ConstantType")]
            [JsonSubTypes.JsonSubtypes.KnownSubType(typeof(ImmutComplexActionParameterConstantValueNumber), "Number")]
            [JsonSubTypes.JsonSubtypes.KnownSubType(typeof(ImmutComplexActionParameterConstantValueUnitNumber), "UnitNumber")]
            [JsonSubTypes.JsonSubtypes.KnownSubType(typeof(ImmutComplexActionParameterConstantValueSelection), "Selection")]
            public interface IImmutComplexActionParameterConstantValue
            {
            }
            public string GetId()
            {
                // The id depends only on the binding, so two constants on the same binding with
                // different values report the same id.
                return this.Binding.ConvertToId();
            }

            public string DescriptionPretty()
            {
                // Constants contribute no description text, so the UI shows an empty string for
                // them.
                return string.Empty;
            }

            public record ImmutComplexActionParameterConstantValueNumber(
                Double Value
            ) : ImmutComplexActionParameterConstantModel.IImmutComplexActionParameterConstantValue
            {
                [JsonProperty(PropertyName = "ConstantType")]
                public const string ConstantType = "Number";

                [JsonProperty(PropertyName = "Value", Required = Required.Always)]
                public readonly Double Value = Value;
            }
            public record ImmutComplexActionParameterConstantValueUnitNumber(
               Double Value,
               String Unit
            ) : ImmutComplexActionParameterConstantModel.IImmutComplexActionParameterConstantValue
            {
                [JsonProperty(PropertyName = "ConstantType")]
                public const string ConstantType = "UnitNumber";

                [JsonProperty(PropertyName = "Value", Required = Required.Always)]
                public readonly Double Value = Value;

                [JsonProperty(PropertyName = "Unit", Required = Required.Always)]
                public readonly String Unit = Unit;
            }
            /// <summary>
            /// Holds the chosen option as a raw string.
            /// </summary>
            public class ImmutComplexActionParameterConstantValueSelection(
                String Value
            ) : ImmutComplexActionParameterConstantModel.IImmutComplexActionParameterConstantValue
            {
                [JsonProperty(PropertyName = "ConstantType")]
                public const string ConstantType = "Selection";

                [JsonProperty(PropertyName = "Value", Required = Required.Always)]
                public readonly String Value = Value;
            }

            /// <summary>
            /// Returns the concrete mutable type rather than the interface.
            /// </summary>
            public Res<ComplexActionParameterConstantModel> ToMut()
            {
                // Each arm converts implicitly to Res. A mutable value becomes the success case
                // and the interpolated string becomes the error. A null ConstantValue matches no
                // type pattern and falls to the error arm.
                Res<ComplexActionParameterConstantModel.IComplexActionParameterConstantValue> invalidNewValueRes = ConstantValue switch
                {
                    ImmutComplexActionParameterConstantValueNumber casted => new ComplexActionParameterConstantModel.ComplexActionParameterConstantValueNumber()
                    {
                        Value = casted.Value,
                    },

                    ImmutComplexActionParameterConstantValueSelection casted => new ComplexActionParameterConstantModel.ComplexActionParameterConstantValueSelection()
                    {
                        Value = casted.Value,
                    },

                    ImmutComplexActionParameterConstantValueUnitNumber casted => new ComplexActionParameterConstantModel.ComplexActionParameterConstantValueUnitNumber()
                    {
                        Value = casted.Value,
                        Unit = casted.Unit,
                    },
                    _ => $"Failed to convert constant parameter's value from {this.ConstantValue}",
                };

                // IsErr splits the result, so newValue is only meaningful when this is false.
                if (invalidNewValueRes.IsErr(out var err, out var newValue))
                {
                    // The error string is passed on unchanged, retyped to the outer result.
                    return err;
                }

                return new ComplexActionParameterConstantModel()
                {
                    Binding = new ComplexActionParameterBinding(Binding.Action, Binding.Parameter),
                    ConstantValue = newValue,
                };
            }
        }

    }
}
