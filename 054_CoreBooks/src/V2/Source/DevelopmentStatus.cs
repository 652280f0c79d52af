using Newtonsoft.Json;

namespace Core.Books.V2.Source {
    /// <summary>
    /// Maps a status id to its integer status code.
    /// </summary>
    public class DevelopmentStatus {
        [JsonProperty(PropertyName = "id")]
        public readonly int Id;
        [JsonProperty(PropertyName = "status")]
        public readonly int Status;
    }
}
