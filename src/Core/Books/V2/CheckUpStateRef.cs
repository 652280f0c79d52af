/*
 * Holds the id and name of a check-up state, taken from a CuState row when CheckUpRef resolves a
 * finding's state.
 */
using Newtonsoft.Json;
using PF.Api.EditorCustomAttributes;

namespace Core.Books.V2
{
    public class CheckUpStateRef
    {
        [JsonProperty(PropertyName = "Id")]
        [PreserveSerialization]
        public readonly int Id;

        [JsonProperty(PropertyName = "Name")]
        [PreserveSerialization]
        public readonly string Name;

        public CheckUpStateRef(int id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}
