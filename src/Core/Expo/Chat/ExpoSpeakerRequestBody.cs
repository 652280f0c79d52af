/*
 * Holds the JSON body of a text-to-speech request. FromSettings copies model, voice and
 * instructions from the TTS settings and puts the text in input. It fixes the response format to
 * mp3 and the stream format to audio, which matches ExpoSpeaker saving the bytes as an .mp3 file
 * and loading them as MPEG.
 */
using Core.PF.TitleData;
using Newtonsoft.Json;

namespace Core.Expo.Chat
{
    public class ExpoSpeakerRequestBody
    {
        [JsonProperty("model")] 
        public string Model { get; set; }
        
        [JsonProperty("input")]
        public string Input { set; get; }
        
        [JsonProperty("voice")]
        public string Voice { set; get; }
        
        [JsonProperty("instructions")]
        public string Instructions { set; get; }
        
        [JsonProperty("response_format")]
        public string ResponseFormat { set; get; }
        
        [JsonProperty("stream_format")]
        public string StreamFormat { set; get; }

        public static ExpoSpeakerRequestBody FromSettings(string input, ExpoSettings.TtsSettings settings)
            => new()
            {
                Input = input,
                Model = settings.Model,
                Voice = settings.Voice,
                Instructions = settings.Instructions,
                ResponseFormat = "mp3",
                StreamFormat = "audio",
            };
    }
}
