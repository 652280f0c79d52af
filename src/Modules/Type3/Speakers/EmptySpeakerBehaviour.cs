/*
 * Speaks preloaded text through the given Speaker with no avatar animation: Initialize stores
 * type, gender and speaker, and Speak reapplies type and gender, starts playback and awaits its
 * end.
 */
using System.Threading;
using Core.SpeechKit;
using Cysharp.Threading.Tasks;

namespace Modules.Type3.Speakers
{
    public class EmptySpeakerBehaviour : ISpeakerBehaviour
    {
        CharacterType _characterType;
        CharacterGender _gender;
        Core.SpeechKit.Speaker _speaker;

        /// <summary>
        /// The Transform argument is not used here.
        /// </summary>
        public ISpeakerBehaviour Initialize(CharacterType characterType, CharacterGender gender, Core.SpeechKit.Speaker speaker, UnityEngine.Transform a)
        {
            _characterType = characterType;
            _gender = gender;
            _speaker = speaker;
            return this;
        }

        public async UniTask Speak(string text)
        {
            _speaker.SetCharacterTypeGender(_characterType, _gender);
            _speaker.SpeakPreloaded(text, _characterType).Forget();
            await _speaker.WaitSpeaking(CancellationToken.None);
        }
    }
}
