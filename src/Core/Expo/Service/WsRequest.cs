/*
 * Builds the JSON text frames sent on the assistant socket. Each factory fills a WsRequest and
 * serializes it with Newtonsoft.Json under the snake_case names given in the attributes. Fields a
 * factory leaves unset are still written, strings as null and ChoiceId as 0. TtsStop, for example,
 * also carries "text":null and "choice_id":0.
 */
using Core.Common;
using Newtonsoft.Json;

namespace Core.Expo.Service
{
  public class WsRequest
  {
    [JsonProperty(PropertyName = "type")]
    public string Type;

    [JsonProperty(PropertyName = "text")]
    public string Text;

    /// <summary>
    /// Being an int, this is present in every message, 0 when no choice is involved.
    /// </summary>
    [JsonProperty(PropertyName = "choice_id")]
    public int ChoiceId;

    [JsonProperty(PropertyName = "event")]
    public string Event;

    [JsonProperty(PropertyName = "video_id")]
    public string VideoId;

    [JsonProperty(PropertyName = "data")]
    public string Data;

    public static string AutoAdvance()
    {
      // Auto-advance is sent as an ordinary user message carrying a fixed marker text, not as its
      // own type.
      return UserMessage("__AUTO_ADVANCE__");
    }

    public static string UserMessage(string message)
    {
      return Serialize(new WsRequest
      {
        Type = "user_message",
        Text = message
      });
    }

    /// <summary>
    /// A selection shares the user_message type and sends the visible label as text along with the
    /// choice's id.
    /// </summary>
    public static string ChoiceSelected(Choice choice)
    {
      return Serialize(new WsRequest
      {
        Type = "user_message",
        Text = choice.Label,
        ChoiceId = choice.Id
      });
    }

    public static string TtsRequest(string text)
    {
      return Serialize(new WsRequest
      {
        Type = "request_tts_stream",
        Text = text
      });
    }

    public static string TtsStop()
    {
      return Serialize(new WsRequest
      {
        Type = "stop_tts"
      });
    }

    /// <summary>
    /// One type covers both ends of a video, told apart by the event value.
    /// </summary>
    public static string VideoEvent(string videoId, bool started)
    {
      return Serialize(new WsRequest
      {
        Type = "video_event",
        Event = started ? "started" : "completed",
        VideoId = videoId
      });
    }

    public static string VideoEndedEvent()
    {
      return Serialize(new WsRequest
      {
        Type = "video_ended"
      });
    }

    public static string AudioEndedEvent()
    {
      return Serialize(new WsRequest
      {
        Type = "audio_ended"
      });
    }

    private static string Serialize(WsRequest request) =>
      JsonConvert.SerializeObject(request);
  }
}
