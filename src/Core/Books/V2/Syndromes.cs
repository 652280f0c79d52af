/*
 * Builds the correct and distractor syndrome lists for an instruction by looking up each listed id
 * in the loaded syndrome list, keeping the order the instruction gives.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books.V2.Source;
using Core.Common;
using Newtonsoft.Json;

namespace Core.Books.V2
{
    public class Syndromes
    {
        [JsonProperty(PropertyName = "Correct")]
        public readonly IReadOnlyCollection<SyndromeRaw> Correct;
        [JsonProperty(PropertyName = "Distractor")]
        public readonly IReadOnlyCollection<SyndromeRaw> Distractor;

        public Syndromes(IReadOnlyCollection<SyndromeRaw> correct, IReadOnlyCollection<SyndromeRaw> distractor)
        {
            Correct = correct;
            Distractor = distractor;
        }

        /// <summary>
        /// A None instruction gives None, and a null id list gives an empty list.
        /// </summary>
        public static Opt<Syndromes> From(Opt<SyndromesInstruction> instructionOpt, DbSourceLoaderData data)
        {
            if (!instructionOpt.IsSome(out var instruction))
                return Opt<Syndromes>.None();
            
            var correct = new List<SyndromeRaw>();
            foreach (var id in instruction.Correct ?? new List<int>())
            {
                // First throws InvalidOperationException when no loaded syndrome has this id, so
                // every listed id must exist in data.SyndromeList.
                var raw = data.SyndromeList.First(s => s.Id == id);
                correct.Add(raw);
            }
            
            var distractor = new List<SyndromeRaw>();
            foreach (var id in instruction.Distractor ?? new List<int>())
            {
                var raw = data.SyndromeList.First(s => s.Id == id);
                distractor.Add(raw);
            }
            
            return new Syndromes(correct, distractor);
        }
    }
}
