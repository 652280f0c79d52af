using System.Threading;
using Core.Common;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.Api.Tts
{
    /// <summary>
    /// The web build's speech loader: there is no writable disk to check, so the cached speech is
    /// fetched by address (a path under the local audio folder or a URL) through the media loader.
    /// </summary>
    public class EmbeddedLocalSpeechProcessor : ILocalSpeechProcessor
    {
        private readonly IMediaLoader _mediaLoader;

        public EmbeddedLocalSpeechProcessor(IMediaLoader mediaLoader)
        {
            _mediaLoader = mediaLoader;
        }

        public UniTask<Res<AudioClip>> LoadAudioClipFromFile(string filePath, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(filePath)) return UniTask.FromResult(Res<AudioClip>.Err("[EmbeddedLocalSpeechProcessor] Empty path"));

            return _mediaLoader.LoadAudioClip(filePath, cancellationToken);
        }
    }
}
