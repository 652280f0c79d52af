using Newtonsoft.Json;

namespace Core.Api.Websocket.Responses
{
    /// <summary>
    /// One chunk of microphone audio sent to the voice server: 16-bit PCM in base64, numbered in order.
    /// </summary>
    public class AudioChunkMessage
    {
        [JsonProperty("type")] public string Type;
        [JsonProperty("audio")] public string Audio;
        [JsonProperty("chunk_number")] public int ChunkNumber;
    }
}
