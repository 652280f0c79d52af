/*
 * Maps the JSON stored under the "Expo" title-data key into read-only settings groups for devices,
 * text-to-speech, the language model, Telegram, a start word and an assistant address.
 * FromTitleData is the only entry point and turns every failure into an empty Opt instead of
 * throwing.
 */
using System;
using Core.Common;
using Newtonsoft.Json;
using UnityEngine;

namespace Core.PF.TitleData
{
    public class ExpoSettings
    {
        public class TtsSettings
        {
            [JsonProperty(PropertyName = "EndPoint")]
            public readonly string EndPoint;
            [JsonProperty(PropertyName = "Key")]
            public readonly string Key;
            [JsonProperty(PropertyName = "Model")]
            public readonly string Model;
            [JsonProperty(PropertyName = "Voice")]
            public readonly string Voice;
            [JsonProperty(PropertyName = "Instructions")]
            public readonly string Instructions;
        }
        
        public class LlmSettings
        {
            /// <summary>
            /// The JSON key "Model" fills ModelId, so the C# name and the key differ here.
            /// </summary>
            [JsonProperty(PropertyName = "Model")]
            public readonly string ModelId;
            [JsonProperty(PropertyName = "SystemPrompt")]
            public readonly string SystemPrompt;
            [JsonProperty(PropertyName = "Key")]
            public readonly string Key;
            [JsonProperty(PropertyName = "Timeout")]
            public readonly int Timeout;
        }

        public class Device
        {
            [JsonProperty(PropertyName = "Id")]
            public readonly string Id;
            [JsonProperty(PropertyName = "Name")]
            public readonly string Name;
        }
        
        public class TelegramSettings
        {
            [JsonProperty(PropertyName = "Key")]
            public readonly string Key;
            [JsonProperty(PropertyName = "GroupChatId")]
            public readonly string GroupChatId;
        }
        
        /// <summary>
        /// Fields are filled by the deserializer through their JsonProperty attributes and stay
        /// null when a key is absent from the JSON.
        /// </summary>
        [JsonProperty(PropertyName = "Devices")]
        public readonly System.Collections.Generic.List<Device> Devices;
        [JsonProperty(PropertyName = "Tts")]
        public readonly TtsSettings Tts;
        [JsonProperty(PropertyName = "Llm")]
        public readonly LlmSettings Llm;
        [JsonProperty(PropertyName = "Tg")]
        public readonly TelegramSettings Tg;
        [JsonProperty(PropertyName = "StartWord")]
        public readonly string StartWord;
        // The web socket address of the remote assistant; absent, its service's own.
        [JsonProperty(PropertyName = "AssistantUrl")]
        public readonly string AssistantUrl;

        /// <summary>
        /// Returns None when the key is missing (the dictionary indexer throws and the exception is
        /// caught), when the JSON is malformed, or when it deserializes to null, as the literal
        /// null does; only the thrown cases are logged.
        /// </summary>
        public static Opt<ExpoSettings> FromTitleData(System.Collections.Generic.Dictionary<string, string> titleData)
        {
            try
            {
                var data = titleData["Expo"];
                var expoSettings = JsonConvert.DeserializeObject<ExpoSettings>(data);

                // A non-null object becomes a present Opt through implicit conversion.
                return expoSettings != null ? expoSettings : Opt<ExpoSettings>.None();
            }
            catch (Exception e)
            {
                Debug.LogError($"[{nameof(ExpoSettings)}] Failed to get expo settings from title data: {e}");
                
                return Opt<ExpoSettings>.None();
            }
        }
    }
}
