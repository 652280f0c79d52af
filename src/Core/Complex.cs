/*
 * Defines the contracts for the parameters of a complex action in two forms, a mutable one and an
 * immutable one, plus three display modes for a selection control. Both interfaces are
 * deserialized polymorphically: JsonSubtypes reads the "ParameterType" property and picks one of
 * five concrete types. A mutable model becomes immutable through ToImmut, which returns a Res that
 * can carry an error instead of a value.
 */
namespace Core
{
    using Common;
    using JsonSubTypes;
    using Newtonsoft.Json;
    using System;

    namespace Physiology.Internal.Models.Action
    {
        public enum SelectionUiDisplayMode
        {
            Dropdown,
            HorizontalToggleGroup,
            ToggleGroup,
        }

        /// <summary>
        /// The discriminator strings here must match the ParameterType constant each subtype
        /// writes. Deserializing through this interface only resolves the five listed names, so a
        /// new parameter kind needs an entry here and a matching one on the immutable interface
        /// below.
        /// </summary>
        [JsonConverter(typeof(JsonSubtypes), "ParameterType")]
        [JsonSubtypes.KnownSubType(typeof(ComplexActionParameterNumberModel), "Number")]
        [JsonSubtypes.KnownSubType(typeof(ComplexActionParameterSelectionModel), "Selection")]
        [JsonSubtypes.KnownSubType(typeof(ComplexActionParameterUnitNumberModel), "UnitNumber")]
        [JsonSubtypes.KnownSubType(typeof(ComplexActionParameterSubSelectionModel), "SubSelection")]
        [JsonSubtypes.KnownSubType(typeof(ComplexActionParameterConstantModel), "Constant")]
        public interface IComplexActionParameterModel
        {
            /// <summary>
            /// Implementations shown derive the id from their binding.
            /// </summary>
            public string GetId();

            /// <summary>
            /// Convert this mutable class into an immutable object
            /// </summary>
            public Res<IImmutComplexActionParameterModel> ToImmut();
            public void ResetSelectables();
        }

        /// <summary>
        /// Mirrors the mutable mapping with the same five discriminator names, so one JSON shape
        /// can map to either form.
        /// </summary>
        [JsonConverter(typeof(JsonSubtypes), "ParameterType")]
        [JsonSubtypes.KnownSubType(typeof(ImmutComplexActionParameterNumberModel), "Number")]
        [JsonSubtypes.KnownSubType(typeof(ImmutComplexActionParameterSelectionModel), "Selection")]
        [JsonSubtypes.KnownSubType(typeof(ImmutComplexActionParameterUnitNumberModel), "UnitNumber")]
        [JsonSubtypes.KnownSubType(typeof(ImmutComplexActionParameterSubSelectionModel), "SubSelection")]
        [JsonSubtypes.KnownSubType(typeof(ImmutComplexActionParameterConstantModel), "Constant")]
        public interface IImmutComplexActionParameterModel
        {
            public string GetId();

            /// <summary>
            /// Write a human-readable and somewhat pretty description of this object for display in the UI
            /// </summary>
            public string DescriptionPretty();
        }
    }
}
