/*
 * Resolves a treatments instruction into three optional groups: recommendations, therapies and
 * surgeries. Each group has correct and distractor lists, looked up by id in the matching loaded
 * list. From passes each part of the instruction through ItemsFrom, which gives None for a missing
 * part.
 */
using System.Collections.Generic;
using Core.Books.V2.Source;
using Core.Common;
using Newtonsoft.Json;

namespace Core.Books.V2
{
    public class Treatments
    {
        [JsonProperty(PropertyName = "Recommendations")]
        public readonly Opt<Item> Recommendations;
        [JsonProperty(PropertyName = "Therapies")]
        public readonly Opt<Item> Therapies;
        [JsonProperty(PropertyName = "Surgeries")]
        public readonly Opt<Item> Surgeries;
        
        /// <summary>
        /// Marked so that Json.NET uses it when reading, leaving the fields to be filled from their
        /// JSON names.
        /// </summary>
        [JsonConstructor]
        private Treatments()
        {
        }
        
        private Treatments(Opt<Item> recommendations, Opt<Item> therapies, Opt<Item> surgeries)
        {
            Recommendations = recommendations;
            Therapies = therapies;
            Surgeries = surgeries;
        }

        public static Opt<Treatments> From(Opt<TreatmentsInstruction> instructionOpt, DbSourceLoaderData data)
        {
            if (!instructionOpt.IsSome(out var instruction))
                return Opt<Treatments>.None();

            return new Treatments(
                ItemsFrom(instruction.RecommendationIds, data.RecommendationList),
                ItemsFrom(instruction.TherapyIds, data.TherapyList),
                ItemsFrom(instruction.SurgeryIds, data.SurgeryList)
            );
        }

        /// <summary>
        /// A null instruction part gives None. A null Correct or Distractor id list gives an empty
        /// list, and the ids keep their order.
        /// </summary>
        public static Opt<Item> ItemsFrom(TreatmentsInstruction.Item instruction, List<TreatmentRaw> source)
        {
            if (instruction is null)
                return Opt<Item>.None();

            var correct = new List<TreatmentRaw>();
            foreach (var id in instruction.Correct  ?? new List<int>())
            {
                // List.Find returns null for an unknown id instead of throwing as Syndromes.From
                // does, and that null is added to the list as is.
                var raw = source.Find(s => s.Id == id);
                correct.Add(raw);
            }
            
            var distractor = new List<TreatmentRaw>();
            foreach (var id in instruction.Distractor ?? new List<int>())
            {
                var raw = source.Find(s => s.Id == id);
                distractor.Add(raw);
            }
            
            return new Item(correct, distractor);
        }
        
        public class Item
        {
            [JsonProperty(PropertyName = "Correct")]
            public readonly List<TreatmentRaw> Correct;
            [JsonProperty(PropertyName = "Distractor")]
            public readonly List<TreatmentRaw> Distractor;
            
            /// <summary>
            /// Lets Json.NET create an Item when reading; ItemsFrom uses the public constructor
            /// instead.
            /// </summary>
            [JsonConstructor]
            private Item()
            {
            }
            
            public Item(List<TreatmentRaw> correct, List<TreatmentRaw> distractor)
            {
                Correct = correct;
                Distractor = distractor;
            }
        }
    }
}
