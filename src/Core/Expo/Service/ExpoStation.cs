/*
 * Models the JSON messages received from a WebSocket service. A typed envelope may carry a node
 * with text, choices, audio and video, backed by small records for choices and videos. FromJson
 * turns a message into a result instead of throwing.
 */
using System;
using System.Collections.Generic;
using Core.Common;
using Newtonsoft.Json;

namespace Core.Expo.Service
{
    public class WsResponse
    {
        /// <summary>
        /// Known values for Type. The field itself is a plain string, so values outside this list
        /// still parse.
        /// </summary>
        public const string NodeUpdate = "node_update", TtsStreamStart = "tts_stream_start", TtsStreamEnd = "tts_stream_end",
            TtsStreamError = "tts_stream_error", TtsStopped = "tts_stopped", EventAcknowledged = "event_acknowledged",
            ContactSaved = "contact_saved", Pong = "pong";

        /// <summary>
        /// A message with no type, or with a null type, fails deserialization, and FromJson returns
        /// it as a failure.
        /// </summary>
        [JsonProperty("type", Required = Required.Always)]
        public string Type;

        [JsonProperty("session_id")] public string SessionId;

        [JsonProperty("node")] public WsNode Node;

        [JsonProperty("event")] public string Event;

        public static Res<WsResponse> FromJson(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<WsResponse>(json);
            }
            catch (Exception e)
            {
                return (Res<WsResponse>)e;
            }
        }
    }

    public class WsNode
    {
        [JsonProperty("type")] public string Type;

        [JsonProperty("node_id")] public string NodeId;
        [JsonProperty("node_type")] public string NodeType;

        [JsonProperty("text")] public string Text;
        [JsonProperty("next_node")] public string NextNode;
        /// <summary>
        /// Nullable, so an absent value stays null instead of reading as zero.
        /// </summary>
        [JsonProperty("auto_advance_seconds")] public float? AutoAdvanceSeconds;

        [JsonProperty("agent_name")] public string AgentName;

        [JsonProperty("audio_url")] public string AudioUrl;

        [JsonProperty("choices")] public List<Choice> Choices;

        [JsonProperty("video")] public VideoInfo Video;
    }

    public class Choice
    {
        [JsonProperty("id")] public int Id;
        [JsonProperty("label")] public string Label;
        /// <summary>
        /// Left as object, so it takes whatever JSON value arrives, whether a string, a number or a
        /// nested structure.
        /// </summary>
        [JsonProperty("value")] public object Value;
    }

    public class VideoInfo
    {
        [JsonProperty("id")] public string Id;
        [JsonProperty("url")] public string Url;
        [JsonProperty("duration")] public float? Duration;
    }
}
