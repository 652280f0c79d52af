using System;
using System.IO;
using Core.Api.Tts;
using Core.Common;
using Core.SpeechKit;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Xunit;
using Zenject;

namespace Core.Tests
{
    // Lines are voiced from files cached under the local audio folder, named after the text and
    // the voice that the speaker's character, gender and language choose; a line not cached yet is
    // synthesized by the backend and downloaded there first.
    [Collection(PlayerLoop.Name)]
    public class SpeechSynthesisTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "tests-speech-" + Path.GetRandomFileName());
        private readonly Language _language;
        private readonly AudioSource _source = new GameObject("voice").AddComponent<AudioSource>();
        private readonly Speaker _speaker;

        public SpeechSynthesisTests()
        {
            Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", _root);
            PlayerLoopRunner.InstallMainThreadContext();
            var container = new DiContainer();
            container.Bind<Language>().AsSingle();
            _language = container.Resolve<Language>();
            _language.SetLanguagesData(@"[{""LanguageCode"":""en"",""Speech"":{
                ""DoctorFemale"":{""Voice"":""df"",""LanguageCode"":""en-US""},""DoctorMale"":{""Voice"":""dm"",""LanguageCode"":""en-US""},
                ""PatientFemale"":{""Voice"":""pf"",""LanguageCode"":""en-US""},""PatientMale"":{""Voice"":""pm"",""LanguageCode"":""en-US""}}}]");
            _speaker = new Speaker(_source, _language, null, new DefaultLocalSpeechProcessor(new DefaultMediaLoader()));
        }

        public void Dispose() => _speaker.Dispose();

        // The gender set for a character chooses the voice whose file is played.
        [Fact]
        public void PatientLinePlaysTheFileOfThePatientsVoice()
        {
            _speaker.SetCharacterTypeGender(CharacterType.Patient, CharacterGender.Male);
            var key = SpeechLoadRequest.GetKey("It hurts here", _language.CurrentLanguage.Speech.PatientMale);
            File.WriteAllBytes(DirectoryPath.LocalAudioDir + key, global::Backend.Models.Speech("It hurts here", 1));

            PlayerLoop.Await(_speaker.SpeakPreloaded("It hurts here", CharacterType.Patient, _source));
            Assert.Equal(Path.GetFileNameWithoutExtension(key), _source.clip.name);
        }

        // A line with no cached file is timed instead of played, and stopping ends it at once.
        [Fact]
        public void MissingLineIsSimulatedUntilStopped()
        {
            var speaking = _speaker.SpeakPreloaded("one two three four five six seven eight nine ten", CharacterType.Doctor, _source);
            PlayerLoopRunner.RunFrames(10);
            Assert.True(_speaker.IsSpeaking);
            Assert.Null(_source.clip);

            _speaker.StopSpeaking();
            PlayerLoopRunner.RunFrames(3);

            Assert.Equal(UniTaskStatus.Succeeded, speaking.Status);
            Assert.False(_speaker.IsSpeaking);
        }
    
        [Fact]
        public void UncachedLineIsSynthesizedByTheBackendThenPlayed()
        {
            using var start = new DesktopStart(withBackend: true);
            var speaker = start.Container.Resolve<Speaker>();
            var source = start.Container.Resolve<AudioSource>();

            var speaking = speaker.PreloadAndSpeak("Where does it hurt most", CharacterType.Doctor);
            Assert.True(PlayerLoop.RunUntil(() => source.isPlaying));

            // Five words at the backend's two and a half words a second.
            Assert.Equal(2f, source.clip.length, 3);
            Assert.True(File.Exists(DirectoryPath.LocalAudioDir + source.clip.name + ".mp3"));
            PlayerLoop.Await(speaking);
            Assert.False(speaker.IsSpeaking);
        }
    }
}
