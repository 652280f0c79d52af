/*
 * Maps a JSON LLM response onto an id, an optional error, an optional incomplete reason and a list
 * of output items. Each output item is told apart by its type field: a message carries text
 * content, and a function call carries a name, a call id and a raw JSON arguments string that
 * GetFunctionArguments parses on demand.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.Expo.Chat
{
    public class ExpoLlmResponse
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("error")]
        public ResponseError Error;

        [JsonProperty("incomplete_details")]
        public ResponseIncompleteDetails ResponseIncompleteDetailsDetails;

        [JsonProperty("output")]
        public List<ResponseOutputItem> Output;

        public class ResponseIncompleteDetails
        {
            [JsonProperty("reason")]
            public string Reason;
        }

        public class ResponseError
        {
            [JsonProperty("code")]
            public string Code;

            [JsonProperty("message")]
            public string Message;
        }

        public class ResponseOutputItem
        {
            [JsonProperty("type")]
            public string Type;

            [JsonProperty("content")]
            public List<MessageContent> Content;

            /// <summary>
            /// Private, but Newtonsoft still fills it because of the JsonProperty attribute; it is
            /// read only through GetFunctionArguments.
            /// </summary>
            [JsonProperty("arguments")]
            private string _functionArgumentsJson;

            [JsonProperty("name")]
            public string FunctionName;

            [JsonProperty("call_id")]
            public string CallId;

            public bool IsMessage => Type == "message";

            public bool IsFunctionCall => Type == "function_call";

            public Dictionary<string, string> GetFunctionArguments()
            {
                // Parses again on every call with no caching; the arguments must form a flat JSON
                // object, because a nested object or array as a value makes deserialization throw.
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(this._functionArgumentsJson);
            }

            public class MessageContent
            {
                [JsonProperty("text")]
                public string Text;
            }
        }
    }
}
