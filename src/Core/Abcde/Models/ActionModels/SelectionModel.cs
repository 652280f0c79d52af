/*
 * Holds an immutable named choice among options, where each option can carry nested selections,
 * forming a tree. Reads follow the selected option down the tree, or the first option when no
 * selection is recorded. Changes never mutate an instance; they rebuild copies along the path from
 * the matched selection back up. CopyWithChangedOption and the option's CopyWithChangedSelection
 * call each other to reach nested selections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Abcde.Models.ActionModels;
using Core.Books.V2;
using Core.Common;
using Newtonsoft.Json;


namespace Core.Abcde.Models.ActionModels
{
    public class SelectionModel
    {
        private SelectionModel() { }

        [JsonProperty(PropertyName = "Id")] public readonly string Id;
        [JsonProperty(PropertyName = "Name")] public readonly string Name;
        [JsonProperty(PropertyName = "Options")] public readonly IReadOnlyCollection<OptionModel> Options = new List<OptionModel>();
        /// <summary>
        /// Not serialized, so an instance built by JSON deserialization has no recorded selection
        /// and WasActuallySelected is false for it.
        /// </summary>
        [JsonIgnore] readonly OptionModel _selectedOption;
        /// <summary>
        /// Options.First() throws when Options is empty and no option was selected.
        /// </summary>
        [JsonIgnore] public OptionModel SelectedOrFirstOption => _selectedOption ?? Options.First();
        public bool WasActuallySelected => _selectedOption != null;

        SelectionModel(string id, string name, IReadOnlyCollection<OptionModel> options, OptionModel selectedOption)
        {
            Id = id;
            Name = name;
            Options = options;
            _selectedOption = selectedOption;

            // A selected option that is absent from the options is rejected; a null selectedOption
            // is rejected too, unless the collection itself holds null.
            if (!Options.Contains(selectedOption))
            {
                throw new ArgumentException("[ABCDE] selected option is not in the options list");
            }
        }
        public Opt<ConstantModel> FindConstant(string id)
        {
            return SelectedOrFirstOption.FindConstant(id);
        }
        SelectionModel CopyWith(OptionModel selectedOption, IReadOnlyCollection<OptionModel> options = null)
        {
            return new SelectionModel(Id, Name, options ?? Options, selectedOption);
        }
        public Res<Opt<SelectionModel>> CopyWithChangedOption(string selectionId, string optionId)
        {
            if (Options == null)
            {
                return Opt<SelectionModel>.None();
            }

            // This selection is the target: the option is looked up by id, and a miss is returned
            // as an error message rather than as no value.
            if (Id == selectionId)
            {
                var option = Options?.FirstOrDefault(o => o.Id == optionId);
                if (option != null)
                {
                    return Opt.Some(CopyWith(option));
                }
                return $"[ABCDE] Found inner selection with id: {selectionId}, but it does not have option with id: {optionId}";
            }
            // Otherwise the request is passed down to the current option, and any error from that
            // branch is returned unchanged.
            if (SelectedOrFirstOption.CopyWithChangedSelection(selectionId, optionId)
                .IsErr(out var err, out var innerOptionOpt))
            {
                return err;
            }

            if (innerOptionOpt.IsSome(out var innerOption))
            {
                // The changed option replaces the current one at the same index in a copy of
                // Options and becomes the explicit selection; for example, options [A, B] with B
                // selected and B changed to B′ give [A, B′] with B′ selected.
                var modifiedOptions = new List<OptionModel>(Options);
                for (var i = 0; i < Options.Count; i++)
                {
                    if (Options.ElementAt(i) == SelectedOrFirstOption)
                    {
                        modifiedOptions.RemoveAt(i);
                        modifiedOptions.Insert(i, innerOption);
                        break;
                    }
                }
                return Opt.Some(CopyWith(innerOption, modifiedOptions));
            }

            // Nothing in this branch matched the selection id, so no copy is made.
            return Opt<SelectionModel>.None();
        }
        public Opt<SelectionModel> FindParameterStructured(string id)
        {
            // Only the selected-or-first branch is searched; parameters under the other options
            // are not found.
            return Id == id ? this : SelectedOrFirstOption.FindParameterStructured(id);
        }

        public string DescriptionPretty()
        {
            // Builds "Name: OptionName", then appends each nested selection's text on its own
            // line, recursively, for example "Size: Large\nColor: Red".
            var lineText = Name + ": " + SelectedOrFirstOption.Name;
            
            return SelectedOrFirstOption.Selections.Aggregate(lineText, (current, selection) => current + "\n" + selection.DescriptionPretty());
        }
    }
}
