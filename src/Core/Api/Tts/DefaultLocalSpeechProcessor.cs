/*
 * Checks that the speech file exists on disk before handing its path to the media loader, so a
 * missing cached file fails without a load attempt.
 */
using System.IO;
using System.Threading;
using Core.Common;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.Api.Tts
{
    /// <summary>Loads cached speech files from the local audio folder through the media loader.</summary>
    public class DefaultLocalSpeechProcessor : ILocalSpeechProcessor
    {
        private readonly IMediaLoader _mediaLoader;

        public DefaultLocalSpeechProcessor(IMediaLoader mediaLoader)
        {
            _mediaLoader = mediaLoader;
        }

        public UniTask<Res<AudioClip>> LoadAudioClipFromFile(string filePath, CancellationToken cancellationToken = default)
        {
            // An empty path and a missing file both give a FileNotFoundException result that
            // carries the path; nothing is thrown.
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return UniTask.FromResult(Res<AudioClip>.Err(new FileNotFoundException("No speech file", filePath)));
            }

            return _mediaLoader.LoadAudioClip(filePath, cancellationToken);
        }
    }
}
