using System.Threading;
using Core.Common;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.Api.Tts
{
    /// <summary>Turns a voiced phrase kept on disk into a playable clip.</summary>
    public interface ILocalSpeechProcessor
    {
        UniTask<Res<AudioClip>> LoadAudioClipFromFile(string filePath, CancellationToken cancellationToken = default);
    }
}
