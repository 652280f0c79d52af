using System;
using Core.Common;
using Newtonsoft.Json;

namespace Core.Api.Websocket.Responses
{
    /// <summary>
    /// The server's receipt for one audio chunk. Only a message carrying a chunk number reads as an ack.
    /// </summary>
    public class AudioChunkAck
    {
        [JsonProperty("type")] public string Type;
        [JsonProperty("chunk_number", Required = Required.Always)] public int ChunkNumber;
        [JsonProperty("status")] public string Status;

        /// <summary>
        /// Never throws: anything that is not an ack comes back as an error result.
        /// </summary>
        public static Res<AudioChunkAck> FromJson(string json)
        {
            try
            {
                var ack = JsonConvert.DeserializeObject<AudioChunkAck>(json);
                return ack != null ? Res<AudioChunkAck>.Ok(ack) : Res<AudioChunkAck>.Err("Empty message");
            }
            catch (Exception e)
            {
                return Res<AudioChunkAck>.Err(e);
            }
        }
    }
}
