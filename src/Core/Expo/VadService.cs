/*
 * Streams microphone audio over a WebSocket supplied by the caller and feeds a volume level to a
 * VolumeDataVisualizer. Start opens a looping two-second recording and runs two loops on one
 * token. ProcessAudioChunks sends each 0.2 s chunk as base64 16-bit PCM in JSON, and Visualize
 * turns each 1024-sample window into a normalised RMS level. Stop cancels both loops and resets
 * the visualizer, and Running keeps Start and Stop from repeating. The socket is neither opened
 * nor closed here.
 */
using System;
using System.Linq;
using System.Threading;
using Core.Api.Websocket.Responses;
using Core.UI.ChatAi;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using WebSocketSharp;
using Debug = UnityEngine.Debug;

namespace Core.Expo
{
    using Microphone = UnityEngine.Microphone;

    public sealed class VadService : IDisposable
    {
        /// <summary>
        /// Owned by the caller; this class only sends on it.
        /// </summary>
        private readonly WebSocket _ws;
        /// <summary>
        /// Null when no microphone exists, so Start logs an error and records nothing.
        /// </summary>
        private readonly string _micName;
        private const int SampleRate = 24000;
        private const int ChunkSize = 4800; // 0.2с при 24кГц
        private const int VisualizeChunkSize = 1024; 
        /// <summary>
        /// Counts every chunk sent across Start/Stop cycles and is never reset.
        /// </summary>
        private int _chunkNumber;

        private AudioClip _micClip;
        private CancellationTokenSource _cts;
        
        public bool Running { get; private set; }
        /// <summary>
        /// Must be assigned before Start or Stop, both of which call Reset on it.
        /// </summary>
        public VolumeDataVisualizer VolumeDataVisualizer;

        public VadService(WebSocket ws)
        {
            _ws = ws;
            if (Microphone.devices == null || Microphone.devices.Length == 0)
                return;

            // запомним первый микрофон – его будем писать всегда
            var saved = PlayerPrefs.GetString("MIC", "");
            // A saved MIC choice is used only if that device is still present; otherwise the first
            // device is chosen.
            if (string.IsNullOrEmpty(saved) || Array.IndexOf(Microphone.devices, saved) == -1)
                _micName = Microphone.devices[0];
            else
                _micName = saved;
        }

        public void Start()
        {
            if (Running)
            {
                return;
            }

            VolumeDataVisualizer.Reset();
            Running = true;
            
            if (string.IsNullOrEmpty(_micName))
            {
                Debug.LogError("[VadService] No mic found, refuse to init");
                return;
            }

            Debug.Log($"[VadService] Starting...");
            // A two-second looping buffer is 48000 samples, an exact multiple of the 4800 chunk
            // size but not of the 1024 visualisation chunk size.
            _micClip = Microphone.Start(_micName, true, 2, SampleRate);
            // Ends any earlier loops before new ones start on a fresh token.
            _cts?.Cancel();
            _cts = new CancellationTokenSource();

            // отдельный “цикл” для отправки
            ProcessAudioChunks(_cts.Token).Forget();
            // Both loops share the token, so Stop ends them together.
            Visualize(_cts.Token).Forget();
        }

        private async UniTask Visualize(CancellationToken cancellationToken)
        {
            var visualizeLastSample = 0;
            // Reused for every window; the RMS is computed before the next read overwrites it.
            var visualizeSamples = new float[VisualizeChunkSize];
            
            while (!cancellationToken.IsCancellationRequested && Microphone.IsRecording(_micName))
            {
                var position = Microphone.GetPosition(_micName);
                if (position < visualizeLastSample)
                {
                    position += _micClip.samples;
                }

                // Needs a full 1024-sample window of new audio since the last read.
                if (position - visualizeLastSample >= VisualizeChunkSize)
                {
                    _micClip.GetData(visualizeSamples, visualizeLastSample);
                    // Window reads advance 1024 at a time modulo the clip length, e.g. 47104 +
                    // 1024 = 48128 becomes 128.
                    visualizeLastSample = (visualizeLastSample + VisualizeChunkSize) % _micClip.samples;
                    
                    // Calculate RMS of the float[] chunk
                    var rms = Mathf.Sqrt(visualizeSamples.Select(s => s * s).Sum() / visualizeSamples.Length);
                    // An RMS of 0.04 gives 0.5; 0.08 or louder gives 1.
                    var normalizedData = Mathf.Clamp01(rms / 0.08f); // scale as needed

                    // Feed your visualizer
                    VolumeDataVisualizer.SetVolumeData(normalizedData);
                }

                // 42.7 ms is about one window: 1024 / 24000 s ≈ 42.67 ms.
                await UniTask.Delay(TimeSpan.FromMilliseconds(42.7), cancellationToken: cancellationToken);
            }
        }

        /// <summary>
        /// Reads continue across the looping buffer's wrap; the sample array is reused because
        /// SendAudioChunk copies it into new bytes before sending.
        /// </summary>
        private async UniTask ProcessAudioChunks(CancellationToken cancellationToken)
        {
            var lastSample = 0;
            var samples = new float[ChunkSize]; // reuse this array
            
            while (!cancellationToken.IsCancellationRequested && Microphone.IsRecording(_micName))
            {
                var position = Microphone.GetPosition(_micName);
                if (position < lastSample)
                {
                    position += _micClip.samples;
                }

                // 48000 / 4800 = 10 chunks per buffer, so lastSample stays a multiple of 4800 and
                // a chunk never crosses the clip's end.
                if (position - lastSample >= ChunkSize)
                {
                    _micClip.GetData(samples, lastSample);
                    lastSample = (lastSample + ChunkSize) % _micClip.samples;
                    SendAudioChunk(samples);
                }

                // At most one 200 ms chunk per 100 ms poll, so a backlog drains at up to twice
                // real time.
                await UniTask.Delay(TimeSpan.FromMilliseconds(100), cancellationToken: cancellationToken);
            }
        }
        
        private void SendAudioChunk(float[] samples)
        {
            // Int16 → bytes
            var bytes = new byte[samples.Length * 2];
            // Samples are scaled by 32767 and stored as little-endian signed 16-bit; 4800 samples
            // give 9600 bytes.
            for (var i = 0; i < samples.Length; i++)
            {
                var s = (short)(samples[i] * 32767f);
                bytes[i * 2]     = (byte)(s & 0xFF);
                bytes[i * 2 + 1] = (byte)((s >> 8) & 0xFF);
            }
            
            var b64   = Convert.ToBase64String(bytes);
            var chunk = new AudioChunkMessage{ Type = "audio_chunk", Audio = b64, ChunkNumber = _chunkNumber++ };
            var json  = JsonConvert.SerializeObject(chunk);
            _ws.Send(json);
        }

        public void Stop()
        {
            // Calling Stop when not running does nothing, so Dispose after Stop has no further
            // effect.
            if (!Running)
            {
                return;
            }

            VolumeDataVisualizer.Reset();
            // Cancelling ends both loops at their next delay.
            _cts?.Cancel();
            Running = false;
        }

        public void Dispose()
        {
            // Disposal only stops the loops; the WebSocket is left to its owner.
            Stop();
        }
    }
}
