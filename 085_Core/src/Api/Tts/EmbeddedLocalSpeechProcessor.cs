using System;
using System.Threading;
using Core.Common;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Core.Api.Tts
{
    /// <summary>
    /// The web build's speech loader: there is no writable disk, so the cached speech is fetched by
    /// address (a path under the local audio folder or a URL) with a web request.
    /// </summary>
    public class EmbeddedLocalSpeechProcessor : ILocalSpeechProcessor
    {
        public async UniTask<Res<AudioClip>> LoadAudioClipFromFile(string filePath, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(filePath)) return Res<AudioClip>.Err("[EmbeddedLocalSpeechProcessor] Empty path");

            var uri = filePath.Contains("://") ? filePath : new Uri(System.IO.Path.GetFullPath(filePath)).AbsoluteUri;
            using var request = UnityWebRequestMultimedia.GetAudioClip(uri, AudioType.MPEG);
            try
            {
                await request.SendWebRequest().WithCancellation(cancellationToken);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                return Res<AudioClip>.Err(new Exception($"Failed to load speech {filePath}: {request.error ?? e.Message}", e));
            }

            if (request.result != UnityWebRequest.Result.Success) return Res<AudioClip>.Err($"Failed to load speech {filePath}: {request.error}");
            var clip = DownloadHandlerAudioClip.GetContent(request);
            return clip != null ? Res<AudioClip>.Ok(clip) : Res<AudioClip>.Err($"Not an audio file: {filePath}");
        }
    }
}
