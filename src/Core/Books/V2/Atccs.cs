/*
 * Turns an optional Atccs instruction into a JSON-serializable record of correct and distractor
 * items. Each id in the instruction is resolved against the row lists of DbSourceLoaderData. From
 * is the only public way to build one: it returns None for a missing instruction, treats a null
 * Correct or Distractor list as empty, and sends both through ItemsFrom, which looks up every
 * referenced row. The private constructor then derives IsExtendedTreatments from the correct
 * items. The parameterless constructor is left for JSON, which fills the readonly fields from
 * stored values instead.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books.V2.Source;
using Core.Common;
using Newtonsoft.Json;
using PF.Api.EditorCustomAttributes;

namespace Core.Books.V2
{
    public class Atccs
    {
        [JsonProperty(PropertyName = "CorrectItems")]
        [PreserveSerialization]
        public readonly IReadOnlyCollection<Item> CorrectItems;
        [JsonProperty(PropertyName = "DistractorItems")]
        [PreserveSerialization]
        public readonly IReadOnlyCollection<Item> DistractorItems;
        /// <summary>
        /// True when at least one correct item has a dosage, release form or taking method, and
        /// false for an empty correct list. Only the private constructor computes it, so after
        /// deserialization it holds whatever value was stored.
        /// </summary>
        [JsonProperty(PropertyName = "IsExtendedTreatments")]
        [PreserveSerialization]
        public readonly bool IsExtendedTreatments;

        [JsonConstructor, PreserveSerialization]
        private Atccs()
        {
        }

        private Atccs(IReadOnlyCollection<Item> correctItems, IReadOnlyCollection<Item> distractorItems)
        {
            CorrectItems = correctItems;
            DistractorItems = distractorItems;
            
            IsExtendedTreatments = correctItems.Any((Item c) => c.Dosage.IsSome() || c.ReleaseForm.IsSome() || c.TakingMethod.IsSome());
        }

        /// <summary>
        /// One resolved entry: the Atccs row, the optional dosage, release form and taking method
        /// rows chosen for it, and the dosage rows listed as its distractors.
        /// </summary>
        public class Item
        {
            [JsonProperty(PropertyName = "Atccs")]
            [PreserveSerialization]
            public readonly AtccsRaw Atccs;
            [JsonProperty(PropertyName = "Dosage")]
            [PreserveSerialization]
            public readonly Opt<DosageRaw> Dosage;
            [JsonProperty(PropertyName = "ReleaseForm")]
            [PreserveSerialization]
            public readonly Opt<ReleaseFormRaw> ReleaseForm;
            [JsonProperty(PropertyName = "TakingMethod")]
            [PreserveSerialization]
            public readonly Opt<TakingMethodRaw> TakingMethod;
            [JsonProperty(PropertyName = "DistractorDosages")]
            [PreserveSerialization]
            public readonly IReadOnlyCollection<DosageRaw> DistractorDosages;

            public Item(AtccsRaw atccs, Opt<DosageRaw> dosage, Opt<ReleaseFormRaw> releaseForm, Opt<TakingMethodRaw> takingMethod, IReadOnlyCollection<DosageRaw> distractorDosages)
            {
                Atccs = atccs;
                Dosage = dosage;
                ReleaseForm = releaseForm;
                TakingMethod = takingMethod;
                DistractorDosages = distractorDosages;
            }
        }

        public static Opt<Atccs> From(Opt<AtccsInstruction> instructionOpt, DbSourceLoaderData data)
        {
            if (!instructionOpt.IsSome(out var instruction))
            {
                return Opt<Atccs>.None();
            }
            
            var correctItems = ItemsFrom(instruction.Correct ?? new List<AtccsInstruction.Item>(), data);
            var distractorItems = ItemsFrom(instruction.Distractor ?? new List<AtccsInstruction.Item>(), data);
            return new Atccs(correctItems, distractorItems);
        }

        private static List<Item> ItemsFrom(List<AtccsInstruction.Item> instruction, DbSourceLoaderData data)
        {
            var itemsRaw = new List<Item>();
            foreach (var instructionItem in instruction)
            {
                // First throws when no row has the id, so every id in the instruction must exist
                // in the loaded data. The same holds for each optional id below once it is set.
                var atccs = data.AtccsList.First(a => a.Id == instructionItem.AtccsId);
                // A null id gives None, while a set id must match a row.
                var dosage = instructionItem.DosageId.HasValue
                    ? data.DosageList.First(d => d.Id == instructionItem.DosageId.Value)
                    : Opt<DosageRaw>.None();
                var releaseForm = instructionItem.ReleaseFormId.HasValue
                    ? data.ReleaseFormList.First(r => r.Id == instructionItem.ReleaseFormId.Value)
                    : Opt<ReleaseFormRaw>.None();
                var takingMethod = instructionItem.TakingMethodId.HasValue
                    ? data.TakingMethodList.First(t => t.Id == instructionItem.TakingMethodId.Value)
                    : Opt<TakingMethodRaw>.None();
                // DistractorDosageIds must not be null. Ids are resolved in their own order, and a
                // repeated id yields the same row twice.
                var distractorDosages = instructionItem.DistractorDosageIds
                    .Select(ddi => data.DosageList.First(d => d.Id == ddi)).ToList();

                itemsRaw.Add(new Item(atccs, dosage, releaseForm, takingMethod, distractorDosages));
            }

            return itemsRaw;
        }
    }
}
