/*
 * Mutable, deserializable model of complex actions, each holding an id, a name, SeActions strings
 * and a tree of parameters in which sub-selection options can nest further parameters. FromJson
 * parses a JSON array of these models. Callers can then prune options in place with
 * FilterSelectionOptions, pick defaults with ResetSelectables, and convert the tree with ToImmut,
 * which walks the same nesting and stops at the first failing node. Selected values live only in
 * JsonIgnore fields, so they keep their defaults until ResetSelectables sets them.
 */
using Core.Common;
using JsonSubTypes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.Physiology.Internal.Models.Action
{
    public class ComplexActionModel
    {
        [JsonProperty("Id", Required = Required.Always)]
        public string Id;
        [JsonProperty("Name", Required = Required.Always)]
        public string Name;
        [JsonProperty("SeActions", Required = Required.Always)]
        public List<string> SeActions;
        [JsonProperty("Parameters", Required = Required.Always)]
        public List<IComplexActionParameterModel> Parameters;

        /// <summary>
        /// Any exception is returned as the error result instead of being thrown. This includes
        /// Newtonsoft's JsonSerializationException for a missing Required.Always property.
        /// </summary>
        public static Res<List<ComplexActionModel>> FromJson(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<List<ComplexActionModel>>(json);
            }
            catch (Exception e)
            {
                return e;
            }
        }

        /// <summary>
        /// Fails with a message naming the model when Parameters is empty. Otherwise parameters are
        /// converted in order, and the first error is returned, discarding those already converted.
        /// SeActions is passed on as the same list reference.
        /// </summary>
        public Res<ImmutComplexActionModel> ToImmut()
        {
            if (Parameters.IsNullOrEmpty())
                return $"[ComplexActionModel] {Name} failed to convert to immut, parameters are empty";

            var immutParameters = new List<IImmutComplexActionParameterModel>();
            foreach (var parameter in Parameters)
            {
                if(parameter.ToImmut().IsErr(out var e, out var res))
                    return e;
                
                immutParameters.Add(res);
            }

            return new ImmutComplexActionModel(Id, Name, SeActions, immutParameters);
        }

        /// <summary>
        /// Prunes the options of this model's Parameters in place, keeping only allowed ids for the
        /// parameter identified by binding. Nothing is returned, so callers see the effect through
        /// Parameters.
        /// </summary>
        public void FilterSelectionOptions(ComplexActionParameterBinding binding, IReadOnlyCollection<string> allowedValueIds)
        {
            FilterSelectionOptions(binding, allowedValueIds, Parameters);
        }

        private static void FilterSelectionOptions(ComplexActionParameterBinding binding, IReadOnlyCollection<string> allowedValueIds, List<IComplexActionParameterModel> parameters)
        {
            // Number, unit-number and constant parameters at this level fall through the switch
            // untouched.
            foreach (var parameter in parameters)
            {
                switch (parameter)
                {
                    // Only a selection bound to the same Action and Parameter is filtered. If
                    // every option is removed, ToImmut later fails and ResetSelectables throws on
                    // First.
                    case ComplexActionParameterSelectionModel selection:
                        if (!selection.Binding.MatchesWith(binding))
                            continue;
                        selection.Options.RemoveAll(o => !allowedValueIds.Contains(o.Id));
                        continue;
                    // A sub-selection option is dropped when any of its own parameters is a
                    // constant with the given binding whose Selection value is not among the
                    // allowed ids. The constant's Value is checked against the same ids as option
                    // ids, and Number or UnitNumber constants never cause removal.
                    case ComplexActionParameterSubSelectionModel subSelection:
                        var indicesToRemove = new List<int>();
                        for (var i = 0; i < subSelection.Options.Count; i++)
                        {
                            foreach(var optionParam in subSelection.Options[i].Parameters)
                            {
                                if (optionParam is ComplexActionParameterConstantModel constantModel)
                                {
                                    if (!constantModel.Binding.MatchesWith(binding))
                                        continue;
                                    if (constantModel.ConstantValue is ComplexActionParameterConstantModel.ComplexActionParameterConstantValueSelection selectionValue)
                                    {
                                        // If an option has several matching constants that are not
                                        // allowed, its index is still recorded only once.
                                        if (!allowedValueIds.Contains(selectionValue.Value) && !indicesToRemove.Contains(i))
                                            indicesToRemove.Add(i);
                                    }
                                }
                            }
                        }

                        // Indices were gathered in ascending order, so removing from the highest
                        // down keeps the rest valid. With indices [1, 3] in five options, removing
                        // 3 then 1 drops the intended options; removing 1 first would shift the
                        // old option 3 to position 2.
                        for (var i = indicesToRemove.Count - 1; i >= 0; i--)
                        {
                            subSelection.Options.RemoveAt(indicesToRemove[i]);
                        }

                        // Only surviving options are recursed into, so nested selections and
                        // sub-selections are filtered with the same binding and ids.
                        foreach (var subSelectionOption in subSelection.Options)
                        {
                            FilterSelectionOptions(binding, allowedValueIds, subSelectionOption.Parameters);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Sub-selections pass the reset on to their nested parameters, so the whole tree is reset.
        /// </summary>
        public void ResetSelectables()
        {
            Parameters.ForEach(p => p.ResetSelectables());
        }
    }

    public class ComplexActionParameterBaseOptionModel
    {
        [JsonProperty("Id", Required = Required.Always)]
        public string Id;
        [JsonProperty("Name", Required = Required.Always)]
        public string Name;

        public ImmutComplexActionParameterBaseOptionModel ToImmut()
        {
            return new ImmutComplexActionParameterBaseOptionModel(Id, Name);
        }
    }

    public class ComplexActionParameterBinding
    {
        [JsonProperty("Action", Required = Required.Always)]
        public string Action;
        [JsonProperty("Parameter", Required = Required.Always)]
        public string Parameter;

        public ComplexActionParameterBinding(string action, string parameter)
        {
            Action = action;
            Parameter = parameter;
        }

        /// <summary>
        /// Joins the two parts with a dot: Action "Drug" and Parameter "Dose" give "Drug.Dose".
        /// This is what GetId returns for bound parameters.
        /// </summary>
        public string ConvertToId()
        {
            return $"{Action}.{Parameter}";
        }

        public ImmutComplexActionParameterBinding ToImmut()
        {
            return new ImmutComplexActionParameterBinding(Action, Parameter);
        }

        /// <summary>
        /// Compares the two fields separately with ordinal equality, not the ConvertToId strings.
        /// </summary>
        public bool MatchesWith(ComplexActionParameterBinding other)
        {
            return Action == other.Action && Parameter == other.Parameter;
        }
    }

    public class ComplexActionParameterNumberModel : IComplexActionParameterModel
    {
        [JsonProperty("ParameterType")]
        private const string ParameterType = "Number";
        [JsonProperty("Binding", Required = Required.Always)]
        public ComplexActionParameterBinding Binding;
        [JsonProperty("Name", Required = Required.Always)]
        public string Name;
        [JsonProperty("Min", Required = Required.Always)]
        public double Min;
        [JsonProperty("Max", Required = Required.Always)]
        public double Max;
        /// <summary>
        /// Not read from JSON. It stays 0 until ResetSelectables sets it to Min, and ToImmut passes
        /// whatever it holds, with no range check.
        /// </summary>
        [JsonIgnore]
        public double SelectedValue;

        public string GetId()
        {
            return Binding.ConvertToId();
        }

        public Res<IImmutComplexActionParameterModel> ToImmut()
        {
            return new ImmutComplexActionParameterNumberModel(Binding.ToImmut(), Name, Min, Max, SelectedValue);
        }

        public void ResetSelectables()
        {
            SelectedValue = Min;
        }
    }

    public class ComplexActionParameterSelectionModel : IComplexActionParameterModel
    {
        [JsonProperty("ParameterType")]
        private const string ParameterType = "Selection";
        [JsonProperty("Binding", Required = Required.Always)]
        public ComplexActionParameterBinding Binding;
        [JsonProperty("Name", Required = Required.Always)]
        public string Name;
        [JsonProperty("Options", Required = Required.Always)]
        public List<ComplexActionParameterBaseOptionModel> Options;
        /// <summary>
        /// With Required.Default the property may be absent, which leaves DisplayMode at its enum
        /// default.
        /// </summary>
        [JsonProperty("DisplayMode", Required = Required.Default)]
        public SelectionUiDisplayMode DisplayMode;
        [JsonIgnore]
        public string SelectedOptionId;

        public string GetId()
        {
            return Binding.ConvertToId();
        }

        public Res<IImmutComplexActionParameterModel> ToImmut()
        {
            if (Options.IsNullOrEmpty())
                return $"[ComplexActionParameterSelectionModel] {Binding.ConvertToId()} failed to convert to immut, options are empty";
            return new ImmutComplexActionParameterSelectionModel(Binding.ToImmut(), Name, Options.Select(o => o.ToImmut()).ToList(), SelectedOptionId);
        }

        /// <summary>
        /// Replaces Options with a new list sorted by Name with the default string comparer and
        /// selects the first entry. Names "Oral" and "IV" sort to "IV", "Oral", so the "IV"
        /// option's id is selected. First throws InvalidOperationException when Options is empty.
        /// </summary>
        public void ResetSelectables()
        {
            Options = Options.OrderBy(o => o.Name).ToList();
            SelectedOptionId = Options.First().Id;
        }
    }

    public class ComplexActionParameterUnitNumberModel : IComplexActionParameterModel
    {
        [JsonProperty("ParameterType")]
        private const string ParameterType = "UnitNumber";
        [JsonProperty("Binding", Required = Required.Always)]
        public ComplexActionParameterBinding Binding;
        [JsonProperty("Name", Required = Required.Always)]
        public string Name;
        [JsonProperty("Min", Required = Required.Always)]
        public double Min;
        [JsonProperty("Max", Required = Required.Always)]
        public double Max;
        /// <summary>
        /// Units is not Required, so it may be absent. ToImmut then reports an error, and OrderBy
        /// in ResetSelectables throws ArgumentNullException.
        /// </summary>
        [JsonProperty("Units")]
        public List<ComplexActionParameterBaseOptionModel> Units;
        [JsonIgnore]
        public double SelectedValue;
        [JsonIgnore]
        public string SelectedUnitId;

        public string GetId()
        {
            return Binding.ConvertToId();
        }

        public Res<IImmutComplexActionParameterModel> ToImmut()
        {
            if (Units.IsNullOrEmpty())
                return $"[ComplexActionParameterUnitNumberModel] {Binding.ConvertToId()} failed to convert to immut, units are empty";
            return new ImmutComplexActionParameterUnitNumberModel(Binding.ToImmut(), Name, Min, Max, Units.Select(u => u.ToImmut()).ToList(),
                SelectedValue, SelectedUnitId);
        }

        /// <summary>
        /// Resets the value to Min and then, as in the selection model, sorts Units by Name and
        /// picks the first unit's id.
        /// </summary>
        public void ResetSelectables()
        {
            SelectedValue = Min;
            Units = Units.OrderBy(u => u.Name).ToList();
            SelectedUnitId = Units.First().Id;
        }
    }

    public class ComplexActionParameterSubSelectionModel : IComplexActionParameterModel
    {
        [JsonProperty("ParameterType")]
        private const string ParameterType = "SubSelection";
        [JsonProperty("Id", Required = Required.Always)]
        public string Id;
        [JsonProperty("Name", Required = Required.Always)]
        public string Name;
        [JsonProperty("Options", Required = Required.Always)]
        public List<SubSelectionOptionModel> Options;
        [JsonProperty("DisplayMode", Required = Required.Default)]
        public SelectionUiDisplayMode DisplayMode;
        [JsonIgnore]
        public string SelectedOptionId;

        public class SubSelectionOptionModel : ComplexActionParameterBaseOptionModel
        {
            [JsonProperty("Parameters")]
            public List<IComplexActionParameterModel> Parameters;

            /// <summary>
            /// An option with no parameters is an error, as is the first nested parameter whose
            /// conversion fails.
            /// </summary>
            public Res<ImmutComplexActionParameterSubSelectionModel.ImmutSubSelectionOptionModel> ToImmut()
            {
                if (Parameters.IsNullOrEmpty())
                    return $"[ImmutSubSelectionOptionModel] Failed to convert subselection option {Id}.{Name}, parameters are empty";
                var parameters = new List<IImmutComplexActionParameterModel>();
                foreach (var parameter in Parameters)
                {
                    if(parameter.ToImmut().IsErr(out var e, out var immutParameter))
                        return e;
                    parameters.Add(immutParameter);
                }
                return new ImmutComplexActionParameterSubSelectionModel.ImmutSubSelectionOptionModel(Id, Name, parameters);
            }
        }

        /// <summary>
        /// Unlike the bound parameter types, a sub-selection is identified by its own Id.
        /// </summary>
        public string GetId()
        {
            return Id;
        }

        public Res<IImmutComplexActionParameterModel> ToImmut()
        {
            if (Options.IsNullOrEmpty())
                return $"[ComplexActionParameterSubSelectionModel] {Id} failed to convert to immut, options are empty";
            var options = new List<ImmutComplexActionParameterSubSelectionModel.ImmutSubSelectionOptionModel>();
            foreach (var option in Options)
            {
                if(option.ToImmut().IsErr(out var e, out var immutOption))
                    return e;
                options.Add(immutOption);
            }
            return new ImmutComplexActionParameterSubSelectionModel(Id, Name, options, SelectedOptionId);
        }

        /// <summary>
        /// After choosing the first option by name, resets the parameters of every option, not just
        /// the selected one, which recurses into nested sub-selections.
        /// </summary>
        public void ResetSelectables()
        {
            Options = Options.OrderBy(o => o.Name).ToList();
            SelectedOptionId = Options.First().Id;
            foreach (var option in Options.SelectMany(option => option.Parameters)) option.ResetSelectables();
        }
    }

    public partial class ComplexActionParameterConstantModel : IComplexActionParameterModel
    {
        /// <summary>
        /// JsonSubtypes reads the object's "ConstantType" property to pick the class: "Number",
        /// "UnitNumber" or "Selection". The const field in each class holds the same string.
        /// </summary>
        [JsonConverter(typeof(JsonSubtypes), "ConstantType")]
        [JsonSubtypes.KnownSubType(typeof(ComplexActionParameterConstantValueNumber), "Number")]
        [JsonSubtypes.KnownSubType(typeof(ComplexActionParameterConstantValueUnitNumber), "UnitNumber")]
        [JsonSubtypes.KnownSubType(typeof(ComplexActionParameterConstantValueSelection), "Selection")]
        public interface IComplexActionParameterConstantValue
        {
        }

        public class ComplexActionParameterConstantValueNumber : IComplexActionParameterConstantValue
        {
            [JsonProperty("ConstantType")]
            private const string ConstantType = "Number";
            [JsonProperty("Value")]
            public double Value;
        }

        public class ComplexActionParameterConstantValueUnitNumber : IComplexActionParameterConstantValue
        {
            [JsonProperty("ConstantType")]
            private const string ConstantType = "UnitNumber";
            [JsonProperty("Value")]
            public double Value;
            [JsonProperty("Unit")]
            public string Unit;
        }

        public class ComplexActionParameterConstantValueSelection : IComplexActionParameterConstantValue
        {
            [JsonProperty("ConstantType")]
            private const string ConstantType = "Selection";
            [JsonProperty("Value")]
            public string Value;
        }
        
        [JsonProperty("ParameterType")]
        private const string ParameterType = "Constant";
        [JsonProperty("Binding")]
        public ComplexActionParameterBinding Binding;
        [JsonProperty("ConstantValue")]
        public IComplexActionParameterConstantValue ConstantValue;

        public string GetId()
        {
            return Binding.ConvertToId();
        }

        public Res<IImmutComplexActionParameterModel> ToImmut()
        {
            // The immediately invoked lambda maps each constant value to its immutable twin, so
            // its result can go through the same IsErr check as other conversions. Any other
            // implementation of the interface yields an error naming its runtime type.
            if(new Func<Res<ImmutComplexActionParameterConstantModel.IImmutComplexActionParameterConstantValue>>(() =>
               {
                   switch (ConstantValue)
                   {
                       case ComplexActionParameterConstantValueNumber number:
                           return new ImmutComplexActionParameterConstantModel.ImmutComplexActionParameterConstantValueNumber(number.Value);
                       case ComplexActionParameterConstantValueSelection selection:
                           return new ImmutComplexActionParameterConstantModel.ImmutComplexActionParameterConstantValueSelection(selection.Value);
                       case ComplexActionParameterConstantValueUnitNumber unitNumber:
                           return new ImmutComplexActionParameterConstantModel.ImmutComplexActionParameterConstantValueUnitNumber(unitNumber.Value, unitNumber.Unit);
                       default:
                           return Res<ImmutComplexActionParameterConstantModel.IImmutComplexActionParameterConstantValue>.Err($"[ComplexActionParameterConstantModel] Failed to convert, unknown type, {ConstantValue.GetType()}");
                   }
               })().IsErr(out var e, out var immutConstantValue))
                return e;
            return new ImmutComplexActionParameterConstantModel(Binding.ToImmut(), immutConstantValue);
        }

        /// <summary>
        /// Constants hold no selectable state, so there is nothing to reset.
        /// </summary>
        public void ResetSelectables()
        {
        }
    }
}
