using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Core.Common;
using Core.Expo;
using Core.Expo.Chat;
using Core.Loading;
using Core.PF.TitleData;
using Core.Signals;
using Core.SpeechRecognition;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.Internal;
using UnityEngine;
using Xunit;
using Zenject;

namespace Core.Tests
{
    // The expo stand speaks each answer: the text goes to the speech endpoint of the expo settings,
    // the returned audio is saved, loaded and played, and the caller learns how long it lasts.
    // In expo mode the start word opens the assistant's web socket at the address of the expo settings,
    // and each answer it sends is spoken through the character's voice.
    [Collection(PlayerLoop.Name)]
    public class ExpoTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "tests-expo-" + Path.GetRandomFileName());
        private readonly LocalServer _server;
        private readonly string _url;
        private JObject _asked;
        private string _auth;
        private readonly List<string> _heard = new List<string>();
        private string _socketPath;
        private Exception _socketFault;
        private readonly ManualResetEventSlim _opened = new ManualResetEventSlim();

        // The start word comes from the test, not from the Vosk recognizer (no model is served here).
        private sealed class StartWord : IWakeWordRecognizer
        {
            public string Word;
            public bool Recording;
            public bool Initialized => Word != null;
            public event Action OnStartWordRecognized;
            public Res Initialize(string startWord) { Word = startWord; return Res.Ok(); }
            public void StartRecording() => Recording = true;
            public void StopRecording() => Recording = false;
            public UniTask<Res> CheckAndDownloadLanguagePackage(ILoading loading, Opt<ApiAccess> accessOpt, CancellationToken cancellationToken) =>
                UniTask.FromResult(Res.Ok());
            public void Say() => OnStartWordRecognized?.Invoke();
            public void Dispose() { }
        }

        public ExpoTests()
        {
            Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", _root);
            PlayerLoopRunner.InstallMainThreadContext();
            _server = new LocalServer(Answer);
            _url = _server.Url;
        }

        public void Dispose() => _server.Dispose();

        private void Answer(HttpListenerContext context)
        {
            if (context.Request.IsWebSocketRequest)
            {
                Converse(context);
                return;
            }

            _asked = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
            _auth = context.Request.Headers["Authorization"];
            LocalServer.Reply(context, 200, global::Backend.Models.Speech((string)_asked["input"], 1));
        }

        // The assistant: one answer, then its speech streamed as 24 kHz 16-bit PCM in three chunks of 0.1 s.
        private void Converse(HttpListenerContext context)
        {
            try
            {
                _socketPath = context.Request.Url.AbsolutePath;
                using var ws = context.AcceptWebSocketAsync(null).Result.WebSocket;
                // websocket-sharp hands a message that comes while it is still opening to Delegate.BeginInvoke,
                // which .NET lacks (Unity's Mono has it): the assistant answers once the connection is open.
                _opened.Wait(10000);
                Send(ws, @"{""type"":""node_update"",""node"":{""text"":""Welcome to the stand""}}");
                _heard.Add(Receive(ws));
                Send(ws, @"{""type"":""tts_stream_start""}");
                for (var i = 0; i < 3; i++)
                {
                    ws.SendAsync(new byte[4800], WebSocketMessageType.Binary, true, CancellationToken.None).Wait();
                }

                Send(ws, @"{""type"":""tts_stream_end""}");
                _heard.Add(Receive(ws));
            }
            catch (Exception e)
            {
                _socketFault = e;
            }
        }

        private static void Send(WebSocket ws, string text) =>
            ws.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None).Wait();

        private static string Receive(WebSocket ws)
        {
            var buffer = new byte[4096];
            var result = ws.ReceiveAsync(buffer, new CancellationTokenSource(10000).Token).Result;
            return Encoding.UTF8.GetString(buffer, 0, result.Count);
        }

        private ExpoSpeaker Speaker(AudioSource source) =>
            new ExpoSpeaker(JsonConvert.DeserializeObject<ExpoSettings.TtsSettings>(
                $@"{{""EndPoint"":""{_url}speech"",""Key"":""k1"",""Model"":""m1"",""Voice"":""v1"",""Instructions"":""calm""}}"))
            {
                AudioSource = source,
            };

        [Fact]
        public void AnswerIsSynthesizedThenPlayedToTheEnd()
        {
            var source = new GameObject("expo").AddComponent<AudioSource>();
            TimeSpan? length = null;

            var res = PlayerLoop.Await(Speaker(source).Speak("\r\n Welcome to the stand \r\n", t => length = t));

            Assert.True(res.IsOk());
            Assert.Equal("Welcome to the stand", (string)_asked["input"]);
            Assert.Equal("v1", (string)_asked["voice"]);
            Assert.Equal("mp3", (string)_asked["response_format"]);
            Assert.Equal("Bearer k1", _auth);
            Assert.Equal(1.6, length.Value.TotalSeconds, 3);
            Assert.False(source.isPlaying);
        }

        // A short answer, fewer chunks than playback waits for before it starts, is played once
        // the stream ends, and its end is reported.
        [Fact]
        public void ShortStreamedAnswerIsPlayedToTheEnd()
        {
            var voice = new GameObject("voice").AddComponent<AudioSource>();
            var ended = false;
            var player = new StreamingAudioPlayer(voice, () => ended = true);

            player.AddChunk(new byte[4800]);
            player.AddChunk(new byte[4800]);
            player.Finalize();

            Assert.True(PlayerLoop.RunUntil(() => ended));
            Assert.Equal(4800, voice.clip.samples);
        }

        [Fact]
        public void StartWordConnectsToTheAssistantWhoseAnswerIsSpoken()
        {
            Environment.SetEnvironmentVariable(LocalBackend.DataFolderVariable, Path.Combine(_root, "backend"));
            var context = ProjectContext.Install(DesktopStart.Installers);
            var scene = new GameObject("scene");
            try
            {
                // The installers' expo manager, made again where the test's start word takes the Vosk recognizer's place.
                UnityEngine.Object.DestroyImmediate(Assert.Single(UnityEngine.Object.FindObjectsOfType<ExpoManager>()).gameObject);
                var startWord = new StartWord();
                var scope = new DiContainer(context.Container) { DefaultParent = context.transform };
                scope.Bind<IWakeWordRecognizer>().FromInstance(startWord);
                scope.InstantiateComponentOnNewGameObject<ExpoManager>();
                context.Container.Resolve<PlayfabTitleData>().ExpoSettings = ExpoSettings.FromTitleData(new Dictionary<string, string>
                {
                    ["Expo"] = $@"{{""StartWord"":""hello stand"",""AssistantUrl"":""{_url.Replace("http", "ws")}ws""}}",
                });
                // The start scene's display canvas and character, with the face and bones its lip sync drives.
                new GameObject("LcdCanvas", typeof(Canvas)).transform.SetParent(scene.transform);
                var character = new GameObject("DA1-F");
                character.transform.SetParent(scene.transform);
                var face = new GameObject("Face").AddComponent<SkinnedMeshRenderer>();
                face.transform.SetParent(character.transform);
                foreach (var shape in new[] { "Lip_Open", "Tongue_Raise", "Tongue_Out", "Mouth_Bottom_Lip_Bite", "Open", "Tight", "Mouth_Bottom_Lip_Under", "Eye_Blink" })
                {
                    face.sharedMesh.AddBlendShapeFrame(shape, 100f, null, null, null);
                }

                foreach (var bone in new[] { "JawRoot", "Head", "L_Eye", "R_Eye" })
                {
                    new GameObject(bone).transform.SetParent(character.transform);
                }

                Supyrb.Signals.Get<ToggleExpoModeSignal>().Dispatch(true);
                Assert.True(PlayerLoop.RunUntil(() => startWord.Recording));
                Assert.Equal("hello stand", startWord.Word);
                startWord.Say();
                _opened.Set();

                Assert.True(PlayerLoop.RunUntil(() => _heard.Count == 2 || _socketFault != null), "heard: " + string.Join(" | ", _heard));
                Assert.Null(_socketFault);
                Assert.Equal("/ws", _socketPath);
                Assert.Equal("request_tts_stream", (string)JObject.Parse(_heard[0])["type"]);
                Assert.Equal("Welcome to the stand", (string)JObject.Parse(_heard[0])["text"]);
                // Played to the end through the character's voice: 7200 samples, 0.3 s.
                Assert.Equal("audio_ended", (string)JObject.Parse(_heard[1])["type"]);
                var voice = character.GetComponent<AudioSource>();
                Assert.Equal(7200, voice.clip.samples);
                Assert.False(voice.isPlaying);
            }
            finally
            {
                ProjectContext.DestroyInstance();
                UnityEngine.Object.DestroyImmediate(scene);
            }
        }
    }
}
