/*
 * Runs an assistant conversation over one WebSocket. Node updates from the server show the
 * assistant's text and either request streamed speech or, when muted, restart voice detection;
 * they also show choice buttons, play the node's video and auto-advance. Binary frames are speech
 * audio chunks for the streaming player. Callers construct, call Init with the scene objects, then
 * Connect; Finish closes the socket and Dispose detaches handlers and frees it. Voice detection is
 * stopped when a speech stream starts and restarted when its playback ends.
 */
using System;
using System.Security.Authentication;
using System.Threading;
using Core.Api.Websocket.Responses;
using Core.Common;
using Core.PF.TitleData;
using Core.SpeechKit;
using Core.UI.ChatAi;
using Core.UI.MessageHint;
using Cysharp.Threading.Tasks;
using UnityEngine;
using WebSocketSharp;
using WebSocket = WebSocketSharp.WebSocket;

namespace Core.Expo.Service
{
  public sealed class RemoteAssistantServiceBase : IDisposable
  {
    private const string BaseUrl = "assistant-server.example";
    private const string WsUrl = "wss://assistant-server.example/ws";

    private readonly ChoiceButton _choiceButtonPrefab;
    private readonly WebSocket _ws;
    private AudioSource _audioSource;
    private ExpoVideoPlayer _videoPlayer;
    private StreamingAudioPlayer _streamingAudioPlayer;
    private readonly VadService _vadService;
    private Transform _choicesContainer;
    private MessageHintController _hintController;
    /// <summary>
    /// Read again for each node that has text, so muting takes effect from the next node.
    /// </summary>
    private Func<bool> _muteAssistant;

    public RemoteAssistantServiceBase(ChoiceButton choiceButtonPrefab, Func<bool> muteAssistant, string wsUrl = null)
    {
      _muteAssistant = muteAssistant;
      _choiceButtonPrefab = choiceButtonPrefab;
      // Each instance puts a new random session id in the query string.
      _ws = CreateWebSocket($"{wsUrl ?? WsUrl}?session_id={Guid.NewGuid()}");
      _vadService = new VadService(_ws);
      Debug.Log($">>>>>> CREATE WS");
      _ws.OnMessage += HandleMessage;
      _ws.OnError += HandleError;
      _ws.OnOpen += HandleOpen;
      _ws.OnClose += HandleClose;
    }

    private void StopSpeaking()
    {
      if (_streamingAudioPlayer?.IsPlaying() ?? false)
      {
        _streamingAudioPlayer.Stop();
        _ws.Send(WsRequest.TtsStop());
      }
    }

    private static WebSocket CreateWebSocket(string url)
    {
      var ws = new WebSocket(url);
      // Only a wss:// address has TLS settings; a plain ws:// one refuses them.
      if (ws.IsSecure)
        ws.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;
      return ws;
    }

    private void HandleClose(object sender, CloseEventArgs e)
    {
      Debug.Log($">>>>>> OnClose: {e.Code} {e.Reason} {e.WasClean}");
    }

    private void HandleOpen(object sender, EventArgs e)
    {
      Debug.Log($">>>>>> OnOpen");
    }

    private void HandleError(object sender, WebSocketSharp.ErrorEventArgs e)
    {
      Debug.Log($">>>>>> OnError: {e.Message} {e.Exception}");
    }

    private void HandleMessage(object sender, MessageEventArgs e)
    {
      // The socket raises this off Unity's main thread; handling continues asynchronously and is
      // not awaited.
      HandleMessageAsync(e).Forget();
    }

    private async UniTask HandleMessageAsync(MessageEventArgs e)
    {
      // Must come first: everything below touches AudioSource, UI and scene objects, which need
      // the main thread.
      await UniTask.SwitchToMainThread();

      if (e.IsBinary)
      {
        _streamingAudioPlayer?.AddChunk(e.RawData);
        return;
      }

      if (!e.IsText)
      {
        Debug.LogError("Invalid WS format");
        return;
      }

      // The acknowledgement format is tried first, so text that parses as an ack is logged and
      // never reaches the general response parse.
      if (AudioChunkAck.FromJson(e.Data).IsOk(out var ack))
      {
        Debug.Log($">>>>>> AudioChunkAck: {e.Data}");
        return;
      }

      if (WsResponse.FromJson(e.Data).IsErr(out var error, out var response))
      {
        Debug.LogError($"Failed to parse response: {error}");
        return;
      }

      Debug.Log($">>>>>> WsResponse: {e.Data}");

      switch (response.Type)
      {
        case WsResponse.NodeUpdate:
          ProcessNode(response.Node).Forget();
          break;
        case WsResponse.TtsStreamStart:
          // Voice detection stays stopped until the new player's completion callback restarts it.
          InitStreamingAudioPlayer();
          _vadService.Stop();
          break;
        case WsResponse.TtsStreamEnd:
          // A normal stream end only finalizes the player; an error or a server stop halts
          // playback at once.
          _streamingAudioPlayer?.Finalize();
          break;
        case WsResponse.TtsStreamError:
        case WsResponse.TtsStopped:
          _streamingAudioPlayer?.Stop();
          break;
        case WsResponse.EventAcknowledged:
          break;
        case WsResponse.ContactSaved:
          break;
        case WsResponse.Pong:
          break;
        default:
          Debug.LogError($"Unknown WS response type: {e.Data}");
          break;
      }
    }

    private void InitStreamingAudioPlayer()
    {
      _streamingAudioPlayer?.Stop();
      // On completion the player tells the server the audio ended and restarts voice detection.
      _streamingAudioPlayer = new StreamingAudioPlayer(_audioSource, () =>
      {
        Debug.Log($"Audio player finished playing assistant speech, sending signal...");
        Send(WsRequest.AudioEndedEvent());
        _vadService.Start();
      });
    }

    private async UniTask ProcessNode(WsNode node)
    {
      var text = node.Text;
      // Taken before speech and video, so the auto-advance delay counts from node arrival: with
      // AutoAdvanceSeconds 5 and a 3-second video, the wait is 2 seconds; after a 7-second video
      // the message is sent at once.
      var startTime = DateTime.Now;
      if (!string.IsNullOrEmpty(text))
      {
        ShowAssistantText(text);

        var muteAssistant = _muteAssistant.Invoke();
        if (!muteAssistant)
          _ws.Send(WsRequest.TtsRequest(text));
        else
        {
          // Muted nodes produce no speech stream, so detection is restarted here instead of by the
          // player callback.
          _vadService.Stop();
          _vadService.Start();
        }
      }

      DisplayChoices(node.Choices);

      if (node.Video != null)
        await PlayVideo(node);

      if (node.AutoAdvanceSeconds is > 0 && !string.IsNullOrEmpty(node.NextNode))
      {
        var diff = startTime + TimeSpan.FromSeconds(node.AutoAdvanceSeconds.Value) - DateTime.Now;
        if (diff > TimeSpan.Zero)
          await UniTask.Delay(diff);

        Send(WsRequest.AutoAdvance());
      }
    }

    private void DisplayChoices(System.Collections.Generic.List<Choice> choices)
    {
      // A node with no choices leaves any buttons already shown in place.
      if (choices.IsNullOrEmpty())
        return;

      ClearChoiceButtons();

      foreach (var choice in choices)
      {
        var btn = UnityEngine.Object.Instantiate(_choiceButtonPrefab, _choicesContainer, worldPositionStays: false);
        btn.SetTextAsync(choice.Label, padding: 200).Forget();
        // Each click handler captures its own choice; it sends the selection and then destroys
        // every button, including this one.
        btn.AddAction(() =>
        {
          _ws.Send(WsRequest.ChoiceSelected(choice));
          ClearChoiceButtons();
        });
      }
    }

    private async UniTask PlayVideo(WsNode node)
    {
      var video = node.Video;

      // Cached by file name, so a video used again plays without a new download.
      var result = await DownloadHelper.Download(video.Url, CancellationToken.None);
      if (result.IsErr(out var error, out var localPath))
      {
        Debug.LogError($"[{nameof(RemoteAssistantServiceBase)}] Failed to download video: {error}");
        return;
      }

      var showResult = await _videoPlayer.Show(localPath,
                                            CancellationToken.None,
                                            () => Send(WsRequest.VideoEvent(video.Id, started: true)));
      // A failed show sends no end events and skips the post-video auto-advance.
      if (showResult.IsErr(out var err))
      {
        Debug.LogError($"[{nameof(RemoteAssistantServiceBase)}] Failed to show video: {err}");
        return;
      }

      Debug.Log($">>>>>> Sending video event completed");
      Send(WsRequest.VideoEndedEvent());
      Send(WsRequest.VideoEvent(video.Id, started: false));

      // Only auto-advance after video when the node offers no choices and no timed auto-advance,
      // which ProcessNode sends; with choices the visitor must pick.
      if (!string.IsNullOrEmpty(node.NextNode) && node.Choices is null or { Count: 0 } && node.AutoAdvanceSeconds is not > 0)
      {
        await UniTask.Delay(TimeSpan.FromMilliseconds(500));
        Send(WsRequest.AutoAdvance());
      }
    }

    private void ShowAssistantText(string text)
    {
      _hintController.SetActivePanel(true);
      _hintController.SetText(text, CharacterType.Left);
    }

    private void Submit(string validInput)
    {
      Send(WsRequest.UserMessage(validInput));
    }

    /// <summary>
    /// Must run before the first node update, since text, choices, audio and video use these
    /// fields.
    /// </summary>
    public void Init(ExpoSettings settings,
                     AudioSource audioSource,
                     ExpoVideoPlayer videoPlayer,
                     Transform choicesContainer,
                     MessageHintController hintController,
                     VolumeDataVisualizer volumeDataVisualizer)
    {
      _vadService.VolumeDataVisualizer = volumeDataVisualizer;
      _choicesContainer = choicesContainer;
      _hintController = hintController;
      _audioSource = audioSource;
      _videoPlayer = videoPlayer;
    }

    public void Connect()
    {
      Debug.Log($">>>>>> CONNECT WS");
      _ws.Connect();
    }

    public bool IsWsAlive() => _ws.IsAlive;

    /// <summary>
    /// Clearing the player makes later binary chunks fall through the null check and be dropped.
    /// </summary>
    public void Finish()
    {
      _vadService.Stop();
      ClearChoiceButtons();
      _streamingAudioPlayer?.Stop();
      _streamingAudioPlayer?.Finalize();
      _streamingAudioPlayer = null;
      Debug.Log($">>>>>> CLOSE WS");
      _ws.Close();
    }

    private void ClearChoiceButtons()
    {
      if (_choicesContainer == null)
        return;

      // Destroy takes effect at the end of the frame, so the child count stays the same while this
      // loop runs.
      for (var i = _choicesContainer.childCount - 1; i >= 0; i--)
        UnityEngine.Object.Destroy(_choicesContainer.GetChild(i).gameObject);
    }

    /// <summary>
    /// Handlers are removed before the socket is disposed so its closing events no longer reach
    /// this object.
    /// </summary>
    public void Dispose()
    {
      _vadService.Dispose();
      _streamingAudioPlayer?.Stop();
      _streamingAudioPlayer?.Finalize();
      _streamingAudioPlayer = null;
      _ws.OnMessage -= HandleMessage;
      _ws.OnError -= HandleError;
      _ws.OnOpen -= HandleOpen;
      _ws.OnClose -= HandleClose;
      Debug.Log($">>>>>> DISPOSE WS");
      ((IDisposable)_ws).Dispose();
    }

    private void Send(string data)
    {
      Debug.Log("<<< WS request: " + data);
      _ws.Send(data);
    }
  }
}
