/*
 * Contract for a character's voice: Initialize configures it for a character, speaker and look
 * target, and Speak voices text asynchronously.
 */
using System;
using Core.SpeechKit;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Modules.Type3.Speakers
{
    public interface ISpeakerBehaviour
    {
        ISpeakerBehaviour Initialize(CharacterType characterType, CharacterGender gender, Speaker speaker, Transform lookTarget);
        UniTask Speak(string text);
    }
}
