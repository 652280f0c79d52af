using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Core.Common;
using Core.Microphone;
using Core.SpeechRecognition;
using CoreDesktop.SpeechRecognition.Vosk;
using UnityEngine;
using Xunit;
using Zenject;

namespace Core.Tests
{
    // The offline recognizer runs on the language pack downloaded for the chosen language and
    // shows the loudness of every block the microphone captures while recording; the web build's
    // recognizer has the backend transcribe the recorded phrase. The microphone is the stand-in's one
    // device, which hears the WAV that a test puts at <UNITY_STANDIN_DATA>/Microphone.wav.
    [Collection(PlayerLoop.Name)]
    public class SpeechRecognitionTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "tests-asr-" + Path.GetRandomFileName());
        private readonly VoskSpeechRecognizer _recognizer = new VoskSpeechRecognizer(new UnityMicrophoneService());
        private readonly RuntimePlatform _platform = Application.platform;

        public SpeechRecognitionTests()
        {
            Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", _root);
            PlayerLoopRunner.InstallMainThreadContext();
            var pack = Path.Combine(Application.persistentDataPath, "Resources", "SpeechRecognition", "vosk-en", "conf");
            Directory.CreateDirectory(pack);
            File.WriteAllText(Path.Combine(pack, "model.conf"), "--sample-frequency=16000");
        }

        public void Dispose()
        {
            _recognizer.Dispose();
            Application.platform = _platform;
        }

        // What the microphone hears, each level held for its count of samples: a 16 kHz WAV written by the
        // program's own writer (the online recognizer's).
        private static void Hear(string root, params (float Level, int Count)[] parts)
        {
            var samples = parts.SelectMany(p => Enumerable.Repeat(p.Level, p.Count)).ToArray();
            var wav = typeof(Core.SpeechRecognition.OpenAi.OpenAiSpeechRecognizer).GetMethod("ToWav", BindingFlags.NonPublic | BindingFlags.Static);
            File.WriteAllBytes(Path.Combine(root, "Microphone.wav"), (byte[])wav.Invoke(null, new object[] { samples, 16000 }));
        }

        [Fact]
        public void LoudnessOfEachRecordedBlockIsReported()
        {
            Hear(_root, (0.1f, 512), (0.005f, 512), (1f, 512));
            var volumes = new List<float>();
            Assert.True(_recognizer.Initialize(new LanguageModel { LanguageCode = "en" }).IsOk());
            _recognizer.OnVolumeData += volumes.Add;

            _recognizer.StartRecording();
            Assert.True(PlayerLoop.RunUntil(() => volumes.Count == 4));

            // 0.1 is 3276 of 32767, a third of the way from 200 to 10000; 0.005 is under 200; then the
            // WAV has ended: silence.
            Assert.Equal((3276 - 200) / 9800f, volumes[0], 3);
            Assert.Equal(new[] { 0f, 1f, 0f }, volumes.Skip(1));
            Assert.True(_recognizer.Recording);
        }

        // Without the pack of the chosen language the recognizer stays uninitialized.
        [Fact]
        public void LanguageWithoutPackIsRefused()
        {
            Assert.True(_recognizer.Initialize(new LanguageModel { LanguageCode = "de" }).IsErr(out var error));
            Assert.Contains("vosk-de", error.Message);
            Assert.False(_recognizer.Initialized);
        }

        // The web build as its installer joins it, started on the page's URL with the backend and a
        // signed-in account's session (the desktop start's); the microphone prefab's component is wired
        // to the service as the prefab's inspector does, before the service's Start lists the devices.
        [Fact]
        public void WebRecognizerHasTheBackendTranscribeTheRecordedPhrase()
        {
            using var start = new DesktopStart(withBackend: true);
            Hear(start.Root, (0.5f, 16000));
            var access = start.Container.Resolve<IApiAccessProvider>().GetApiAccess().OrDefault();
            ProjectContext.DestroyInstance();
            Application.absoluteURL = $"http://127.0.0.1/?api={access.Endpoint}&key={access.ApiKey}&ticket={access.SessionTicket}";
            WebMicrophoneService service = null;
            var web = WebStartupTests.Start(null, container =>
            {
                service = (WebMicrophoneService)container.Resolve<IMicrophoneService>();
                var component = Content.Field<uMicrophoneWebGL.MicrophoneWebGL>(service, "microphoneWebGL");
                component.deviceListUpdated += service.OnDeviceListUpdated;
                component.dataReceived += service.OnData;
            });
            Application.absoluteURL = "";

            Assert.True(web.Resolve<ISpeechRecognizerProvider>().GetSpeechRecognizer(false).IsSome(out var recognizer));
            using var online = recognizer;
            var heard = new List<string>();
            online.OnSpeechRecognized += heard.Add;
            Assert.True(online.Initialize(new LanguageModel { LanguageCode = "en" }).IsOk());
            online.StartRecording();
            PlayerLoopRunner.RunFrames(30);
            online.StopRecording();

            // Thirty frames of 1/60 s: half a second of the WAV's level 0.5.
            Assert.True(PlayerLoop.RunUntil(() => heard.Count > 0));
            Assert.Equal("Audio of 0.50 s, loudness -6.0 dBFS", Assert.Single(heard));
            Assert.False(service.IsRecording(service.Devices[0]));
        }
    }
}
