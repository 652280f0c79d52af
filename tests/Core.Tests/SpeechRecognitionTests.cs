using System;
using System.Collections.Generic;
using System.IO;
using Core.Common;
using Core.Microphone;
using CoreDesktop.SpeechRecognition;
using CoreDesktop.SpeechRecognition.Vosk;
using UnityEngine;
using Xunit;

namespace Core.Tests
{
    // The offline recognizer runs on the language pack downloaded for the chosen language and
    // shows the loudness of every frame the microphone captures while recording; the online one that
    // the desktop provider gives has the backend transcribe the recorded phrase.
    [Collection(PlayerLoop.Name)]
    public class SpeechRecognitionTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "tests-asr-" + Path.GetRandomFileName());
        private readonly Device _mic = new Device();
        private readonly VoskSpeechRecognizer _recognizer;

        private sealed class Device : IMicrophoneService
        {
            public bool Recording;
            public string[] Devices => new[] { "desk mic" };
            public event Action<float[]> OnDataEvent;
            public bool IsRecording(string deviceName) => Recording;
            public int GetFrequency(string deviceName) => 16000;
            public bool StartRecording(string deviceName, bool loop, int lengthSec, int frequency) => Recording = true;
            public void EndRecording(string deviceName) => Recording = false;
            public void Capture(params float[] frame) => OnDataEvent?.Invoke(frame);
        }

        public SpeechRecognitionTests()
        {
            Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", _root);
            PlayerLoopRunner.InstallMainThreadContext();
            var pack = Path.Combine(Application.persistentDataPath, "Resources", "SpeechRecognition", "vosk-en", "conf");
            Directory.CreateDirectory(pack);
            File.WriteAllText(Path.Combine(pack, "model.conf"), "--sample-frequency=16000");
            _recognizer = new VoskSpeechRecognizer(_mic);
        }

        public void Dispose() => _recognizer.Dispose();

        [Fact]
        public void LoudnessOfEachRecordedFrameIsReported()
        {
            var volumes = new List<float>();
            Assert.True(_recognizer.Initialize(new LanguageModel { LanguageCode = "en" }).IsOk());
            _recognizer.OnVolumeData += volumes.Add;

            _mic.Capture(0.5f);
            _recognizer.StartRecording();
            _mic.Capture(0.01f, 0.1f, -0.9f);
            _mic.Capture(0.005f);
            _mic.Capture(2f);

            // 0.1 is 3276 of 32767, a third of the way from 200 to 10000; 0.005 is under 200.
            Assert.Equal(3, volumes.Count);
            Assert.Equal((3276 - 200) / 9800f, volumes[0], 4);
            Assert.Equal(0f, volumes[1]);
            Assert.Equal(1f, volumes[2]);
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
    
        // The desktop provider as the installers join it (the sign-in service gives the backend's
        // access), on the test's microphone: the stand-in's engine has no device.
        [Fact]
        public void OnlineRecognizerHasTheBackendTranscribeTheRecordedPhrase()
        {
            using var start = new DesktopStart(withBackend: true);
            var provider = start.Container.Instantiate<SpeechRecognizerProvider>(new object[] { _mic });
            Assert.True(provider.GetSpeechRecognizer(useOpenAi: true).IsSome(out var recognizer));
            using var online = recognizer;
            var heard = new List<string>();
            online.OnSpeechRecognized += heard.Add;
            Assert.True(online.Initialize(start.Container.Resolve<Language>().CurrentLanguage).IsOk());

            online.StartRecording();
            var halfSecond = new float[8000];
            Array.Fill(halfSecond, 0.5f);
            _mic.Capture(halfSecond);
            online.StopRecording();

            Assert.True(PlayerLoop.RunUntil(() => heard.Count > 0));
            Assert.Equal("Audio of 0.50 s, loudness -6.0 dBFS", Assert.Single(heard));
            Assert.False(_mic.Recording);
        }
    }
}
