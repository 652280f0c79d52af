using Newtonsoft.Json;

namespace Core.Books.V2.Source {
    /// <summary>
    /// Maps a status id to its integer status code.
    /// </summary>
    public class DevelopmentStatus {
        // Outside dev mode the selectors keep only the released codes 1 and 2; 0 is still in development.
        public const int Beta = 0;
        [JsonProperty(PropertyName = "id")]
        public readonly int Id;
        [JsonProperty(PropertyName = "status")]
        public readonly int Status;
    }
}
