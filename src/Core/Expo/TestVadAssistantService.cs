/*
 * Streams microphone audio to a WebSocket server. The constructor builds the socket with a fresh
 * session id and picks the microphone. Init connects the socket, then starts a looping one-second
 * recording. ProcessAudioChunks polls that buffer and passes each 0.2 s chunk to SendAudioChunk,
 * which sends it as base64 16-bit PCM inside JSON. The socket handlers only log; Finish ends
 * recording, cancels the loop and closes the socket, and Dispose cancels, unsubscribes and
 * disposes it.
 */
using Core.Api.Websocket.Responses;
using Core.Common;
using Core.PF.TitleData;
using Core.UI.ChatAi;
using Core.UI.MessageHint;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Supyrb;
using System;
using System.Threading;
using UnityEngine;
using WebSocketSharp;
using ErrorEventArgs = WebSocketSharp.ErrorEventArgs;

namespace Core.Expo
{
    using Microphone = UnityEngine.Microphone;

    public class TestVadAssistantService : AssistantServiceBase
    {
        /// <summary>
        /// Created once in the constructor and reused; Finish closes it and Dispose releases it.
        /// </summary>
        private readonly WebSocket _ws;

        private const string BaseUrl = "voice-gateway.example";
        private const string WsUrl = "wss://voice-gateway.example/ws";

        /// <summary>
        /// Stays null when no microphone exists, which makes Init refuse to start.
        /// </summary>
        private readonly string _micName;
        private const int SampleRate = 24000;
        private const int ChunkSize = 4800; // 0.2с при 24кГц
        /// <summary>
        /// Increments with every chunk sent and is not reset by Finish, so numbering continues if
        /// Init runs again.
        /// </summary>
        private int _chunkNumber;

        private AudioClip _micClip;
        private CancellationTokenSource _cts;

        public TestVadAssistantService(Core.UI.ChatAi.AiChatUiView view,
                           Core.UI.MessageHint.MessageHintController hintController)
    : base(view, hintController)
        {
            // расширяем существующий конструктор
            _ws = CreateWebSocket(WsUrl + "?session_id=" + Guid.NewGuid());
            // Each handler below only logs; no incoming message is acted on.
            _ws.OnMessage += HandleMessage;
            _ws.OnError += HandleError;
            _ws.OnOpen += HandleOpen;
            _ws.OnClose += HandleClose;

            // With no devices the constructor exits early and _micName stays null.
            if (Microphone.devices == null || Microphone.devices.Length == 0)
                return;

            // запомним первый микрофон – его будем писать всегда
            var saved = PlayerPrefs.GetString("MIC", "");
            // The device name saved under the MIC key is used only if that device is still
            // connected; otherwise the first device is chosen.
            if (string.IsNullOrEmpty(saved) || Array.IndexOf(Microphone.devices, saved) == -1)
                _micName = Microphone.devices[0];
            else
                _micName = saved;
        }

        private void HandleClose(object sender, CloseEventArgs e)
        {
            Debug.Log($">>>>>> OnClose: {e.Code} {e.Reason} {e.WasClean}");
        }

        private void HandleOpen(object sender, EventArgs e)
        {
            Debug.Log(">>>>>> OnOpen");
        }

        private void HandleMessage(object sender, MessageEventArgs e)
        {
            Debug.Log($">>>>>> OnMessage: {e.Data}");
        }

        private void HandleError(object sender, ErrorEventArgs e)
        {
            Debug.Log($">>>>>> OnError: {e.Message} {e.Exception}");
        }

        private static WebSocket CreateWebSocket(string url)
        {
            return new WebSocket(url)
            {
                SslConfiguration =
                    {
                        EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls12
                                 | System.Security.Authentication.SslProtocols.Tls11
                                 | System.Security.Authentication.SslProtocols.Tls
                    }
            };
        }

        public override void Init(ExpoSettings settings, AudioSource audioSource, Func<CancellationToken, UniTask<Res>> callHumanAction, Expo.ExpoVideoPlayer videoPlayer)
        {
            // Without a microphone neither the socket connection nor recording is started.
            if (string.IsNullOrEmpty(_micName))
            {
                Debug.LogError(">>>>>> No mic found, refuse to init");
                return;
            }
            
            Debug.Log(">>>>>> CONNECT WS");
            _ws.Connect();        // <- сначала равняем ws
            StartMicrophone();    // <- затем микрофон
        }

        #region Microphone

        private void StartMicrophone()
        {
            // Looping one-second clip at 24 kHz: 24000 samples, exactly five 4800-sample chunks.
            _micClip = Microphone.Start(_micName, true, 1, SampleRate);
            // Cancelling the earlier token ends a previous send loop before the new one starts.
            _cts?.Cancel();
            _cts = new CancellationTokenSource();

            // отдельный “цикл” для отправки
            ProcessAudioChunks(_cts.Token).Forget();
        }

        /// <summary>
        /// Reads full 0.2 s chunks as the write position advances. When the looping buffer wraps,
        /// the remaining samples up to the end of the buffer are read before reading continues
        /// from 0.
        /// </summary>
        private async UniTask ProcessAudioChunks(CancellationToken cancellationToken)
        {
            // Read position in the clip; it is always a multiple of 4800, so a chunk never crosses
            // the clip's end.
            var lastSample = 0;

            while (!cancellationToken.IsCancellationRequested && Microphone.IsRecording(_micName))
            {
                var position = Microphone.GetPosition(_micName);
                // Unwraps the write position: if lastSample is 19200 and the mic has wrapped to
                // 2400, position becomes 26400, and the 7200 available samples allow one chunk.
                if (position < lastSample)
                {
                    position += _micClip.samples;
                }

                if (position - lastSample >= ChunkSize)
                {
                    var samples = new float[ChunkSize];
                    _micClip.GetData(samples, lastSample);
                    // (19200 + 4800) % 24000 = 0, so reading continues from the start of the clip.
                    lastSample = (lastSample + ChunkSize) % _micClip.samples;
                    SendAudioChunk(samples);
                }

                // Polling every 100 ms while a chunk covers 200 ms, one chunk per poll lets the
                // loop catch up after a stall.
                await UniTask.Delay(TimeSpan.FromMilliseconds(100), cancellationToken: cancellationToken);
            }
        }

        #endregion

        private void SendAudioChunk(float[] samples)
        {
            // Int16 → bytes
            var bytes = new byte[samples.Length * 2];
            // Each float in [-1, 1] is scaled to a signed 16-bit value and written low byte first;
            // 4800 samples make 9600 bytes, or 12800 base64 characters.
            for (var i = 0; i < samples.Length; i++)
            {
                var s = (short)(samples[i] * 32767f);
                bytes[i * 2] = (byte)(s & 0xFF);
                bytes[i * 2 + 1] = (byte)((s >> 8) & 0xFF);
            }
            
            var b64 = Convert.ToBase64String(bytes);
            // Chunk numbers start at 0 and count every chunk sent by this instance.
            var chunk = new AudioChunkMessage { Type = "audio_chunk", Audio = b64, ChunkNumber = _chunkNumber++ };
            var json = JsonConvert.SerializeObject(chunk);
            _ws.Send(json);
            Debug.Log($"Sent chunk #{chunk.ChunkNumber}");
        }

        public override void Finish()
        {
            // Recording is ended only if active; then the loop is cancelled and the socket closed,
            // but the socket object is kept for Dispose.
            if (Microphone.IsRecording(_micName))
            {
                Microphone.End(_micName);
            }
            _cts?.Cancel();
            _ws.Close();
        }

        public override void Dispose()
        {
            _cts?.Cancel();

            // Handlers are removed before the socket is disposed.
            _ws.OnMessage -= HandleMessage;
            _ws.OnError -= HandleError;
            _ws.OnOpen -= HandleOpen;
            _ws.OnClose -= HandleClose;
            Debug.Log(">>>>>> DISPOSE WS");
            ((IDisposable)_ws).Dispose();
        }
    }
}
