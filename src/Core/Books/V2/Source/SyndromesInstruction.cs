/*
 * Syndrome ids split into correct answers and distractors; a missing key leaves that list null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.Books.V2.Source
{
    public class SyndromesInstruction
    {
        [JsonProperty(PropertyName = "correct")]
        public List<int> Correct;

        [JsonProperty(PropertyName = "distractor")]
        public List<int> Distractor;
    }
}
