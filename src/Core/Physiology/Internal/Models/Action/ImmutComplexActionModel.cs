using System.Collections.Generic;
using System.Linq;
using Core.Common;
using Newtonsoft.Json;

namespace Core.Physiology.Internal.Models.Action
{
    /// <summary>
    /// Immutable twin of ComplexActionModel: one user-facing action, the engine actions it feeds
    /// (SeActions) and its parameters with the values chosen for them. Scenario files carry these
    /// directly; the action panel builds them from the mutable model.
    /// </summary>
    public record ImmutComplexActionModel
    {
        [JsonProperty(PropertyName = "Id", Required = Required.Always)]
        public readonly string Id;

        [JsonProperty(PropertyName = "Name", Required = Required.Always)]
        public readonly string Name;

        [JsonProperty(PropertyName = "SeActions", Required = Required.Always)]
        public readonly IReadOnlyCollection<string> SeActions;

        [JsonProperty(PropertyName = "Parameters", Required = Required.Always)]
        public readonly IReadOnlyCollection<IImmutComplexActionParameterModel> Parameters;

        public ImmutComplexActionModel(string id, string name, IReadOnlyCollection<string> seActions,
                                       IReadOnlyCollection<IImmutComplexActionParameterModel> parameters)
        {
            Id = id;
            Name = name;
            SeActions = seActions;
            Parameters = parameters;
        }

        /// <summary>
        /// The top-level parameter with the given id; nested sub-selection parameters are not
        /// searched (matchers look those up in the selected option themselves).
        /// </summary>
        public Opt<IImmutComplexActionParameterModel> FindParameter(string id)
        {
            return FindParameter(id, Parameters);
        }

        public static Opt<IImmutComplexActionParameterModel> FindParameter(string id, IEnumerable<IImmutComplexActionParameterModel> parameters)
        {
            if (parameters == null)
                return Opt<IImmutComplexActionParameterModel>.None();

            var found = parameters.FirstOrDefault(p => p.GetId() == id);
            return found == null ? Opt<IImmutComplexActionParameterModel>.None() : Opt<IImmutComplexActionParameterModel>.Some(found);
        }

        /// <summary>
        /// The chosen option id of the selection bound to the engine parameter "Action.Parameter",
        /// or the value of a selection constant bound to it.
        /// </summary>
        public Opt<string> FindSeSelectionParameterValue(string id)
        {
            return FindActiveParameter(id, Parameters).AndThen(parameter => parameter switch
            {
                ImmutComplexActionParameterSelectionModel selection when selection.SelectedOptionId != null => Opt<string>.Some(selection.SelectedOptionId),
                ImmutComplexActionParameterConstantModel { ConstantValue: ImmutComplexActionParameterConstantModel.ImmutComplexActionParameterConstantValueSelection constant } => Opt<string>.Some(constant.Value),
                _ => Opt<string>.None(),
            });
        }

        /// <summary>
        /// The chosen value and unit id of the unit number bound to "Action.Parameter", or the
        /// value and unit of a unit-number constant bound to it.
        /// </summary>
        public Opt<(double, string)> FindSeUnitNumberParameterValue(string id)
        {
            return FindActiveParameter(id, Parameters).AndThen(parameter => parameter switch
            {
                ImmutComplexActionParameterUnitNumberModel unitNumber when unitNumber.SelecetedUnitId != null => Opt<(double, string)>.Some((unitNumber.SelectedValue, unitNumber.SelecetedUnitId)),
                ImmutComplexActionParameterConstantModel { ConstantValue: ImmutComplexActionParameterConstantModel.ImmutComplexActionParameterConstantValueUnitNumber constant } => Opt<(double, string)>.Some((constant.Value, constant.Unit)),
                _ => Opt<(double, string)>.None(),
            });
        }

        /// <summary>
        /// The chosen value of the number bound to "Action.Parameter", or the value of a number
        /// constant bound to it.
        /// </summary>
        public Opt<double> FindSeNumberParameterValue(string id)
        {
            return FindActiveParameter(id, Parameters).AndThen(parameter => parameter switch
            {
                ImmutComplexActionParameterNumberModel number => Opt<double>.Some(number.SelectedValue),
                ImmutComplexActionParameterConstantModel { ConstantValue: ImmutComplexActionParameterConstantModel.ImmutComplexActionParameterConstantValueNumber constant } => Opt<double>.Some(constant.Value),
                _ => Opt<double>.None(),
            });
        }

        /// <summary>
        /// One line per parameter description; constants describe themselves as empty text.
        /// </summary>
        public string ParametersDescriptionPretty()
        {
            return Parameters.Aggregate("", (current, parameter) => current + parameter.DescriptionPretty() + "\n");
        }

        /// <summary>
        /// Searches the parameters in effect: the top level and, for each sub-selection, only the
        /// parameters of its selected option (recursively). The first parameter with the id wins.
        /// </summary>
        private static Opt<IImmutComplexActionParameterModel> FindActiveParameter(string id, IEnumerable<IImmutComplexActionParameterModel> parameters)
        {
            if (parameters == null)
                return Opt<IImmutComplexActionParameterModel>.None();

            foreach (var parameter in parameters)
            {
                if (parameter is ImmutComplexActionParameterSubSelectionModel subSelection)
                {
                    var selectedOption = subSelection.Options?.FirstOrDefault(o => o.Id == subSelection.SelectedOptionId);
                    if (selectedOption != null && FindActiveParameter(id, selectedOption.Parameters).IsSome(out var nested))
                        return Opt<IImmutComplexActionParameterModel>.Some(nested);
                    continue;
                }

                if (parameter.GetId() == id)
                    return Opt<IImmutComplexActionParameterModel>.Some(parameter);
            }

            return Opt<IImmutComplexActionParameterModel>.None();
        }
    }
}
