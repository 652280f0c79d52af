using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Core.Common;
using Core.Expo.Chat;
using Core.PF.TitleData;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Core.Tests
{
    // The expo stand speaks each answer: the text goes to the speech endpoint of the expo settings,
    // the returned audio is saved, loaded and played, and the caller learns how long it lasts.
    [Collection(PlayerLoop.Name)]
    public class ExpoTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "tests-expo-" + Path.GetRandomFileName());
        private readonly LocalServer _server;
        private readonly string _url;
        private JObject _asked;
        private string _auth;
        private int _status = 200;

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
            _asked = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
            _auth = context.Request.Headers["Authorization"];
            LocalServer.Reply(context, _status, _status == 200 ? SpeechSynthesisTests.Wav(0.5) : new byte[0]);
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
            Assert.Equal(0.5, length.Value.TotalSeconds, 3);
            Assert.False(source.isPlaying);
        }

        // A server failure is reported and nothing is played.
        [Fact]
        public void FailedSynthesisPlaysNothing()
        {
            _status = 503;
            var source = new GameObject("expo").AddComponent<AudioSource>();
            var started = false;

            var res = PlayerLoop.Await(Speaker(source).Speak("Hello", _ => started = true));

            Assert.True(res.IsErr(out var error));
            Assert.Contains("503", error.Message);
            Assert.False(started);
            Assert.Null(source.clip);
        }
    }
}
