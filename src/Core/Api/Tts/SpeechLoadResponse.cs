using System.Collections.Generic;

namespace Core.Api.Tts
{
    /// <summary>The server's answer to a synthesis batch: file key to download address.</summary>
    public class SpeechLoadResponse
    {
        public readonly Dictionary<string, string> Batch;

        public SpeechLoadResponse(Dictionary<string, string> batch)
        {
            Batch = batch ?? new Dictionary<string, string>();
        }
    }
}
