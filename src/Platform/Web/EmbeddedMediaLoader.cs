/*
 * Loads textures and audio clips with UnityWebRequest, turning a relative path into a file URI
 * under StreamingAssets and passing full URLs through unchanged. Both loaders share Send, which
 * returns a thrown or failed request as an IOException but lets cancellation propagate. The
 * decoded asset, or an error when decoding fails, is then wrapped in Res.
 */
using System;
using System.IO;
using System.Threading;
using Core.Common;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;

namespace Platform.Web
{
    /// <summary>
    /// The web build's media: pictures and sounds shipped in StreamingAssets, fetched by address
    /// (a relative path is taken from StreamingAssets).
    /// </summary>
    [UsedImplicitly]
    public class EmbeddedMediaLoader : IMediaLoader
    {
        public async UniTask<Res<Texture2D>> LoadTexture2D(string path, CancellationToken cancellationToken = default)
        {
            // using disposes the request once the result has been built.
            using var request = UnityWebRequest.Get(ToUri(path));
            var error = await Send(request, path, cancellationToken);
            if (error != null) return Res<Texture2D>.Err(error);

            // The 2x2 size is only a start; LoadImage resizes the texture to the image.
            var texture = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(path) };
            return texture.LoadImage(request.downloadHandler.data)
                ? Res<Texture2D>.Ok(texture)
                : Res<Texture2D>.Err(new InvalidDataException($"Not an image: {path}"));
        }

        public async UniTask<Res<AudioClip>> LoadAudioClip(string path, CancellationToken cancellationToken = default)
        {
            using var request = UnityWebRequestMultimedia.GetAudioClip(ToUri(path), AudioTypeOf(path));
            var error = await Send(request, path, cancellationToken);
            if (error != null) return Res<AudioClip>.Err(error);

            var clip = DownloadHandlerAudioClip.GetContent(request);
            return clip != null ? Res<AudioClip>.Ok(clip) : Res<AudioClip>.Err($"Not an audio file: {path}");
        }

        private static async UniTask<Exception> Send(UnityWebRequest request, string path, CancellationToken cancellationToken)
        {
            try
            {
                // Cancellation is not caught, so the caller sees it rather than a load error.
                await request.SendWebRequest().WithCancellation(cancellationToken);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                return new IOException($"Failed to load {path}: {request.error ?? e.Message}", e);
            }

            // Catches requests that finish without throwing but do not end in Success.
            return request.result == UnityWebRequest.Result.Success ? null : new IOException($"Failed to load {path}: {request.error}");
        }

        private static string ToUri(string path)
        {
            // Empty paths and anything with a scheme separator pass through; "Audio/intro.mp3"
            // becomes a file URI under StreamingAssets/Audio.
            if (string.IsNullOrEmpty(path) || path.Contains("://")) return path;
            var full = Path.IsPathRooted(path) ? path : Path.Combine(Application.streamingAssetsPath, path);
            return new Uri(Path.GetFullPath(full)).AbsoluteUri;
        }

        /// <summary>
        /// The extension match ignores case, so "Voice.OGG" gives OGGVORBIS; unlisted extensions
        /// give UNKNOWN.
        /// </summary>
        private static AudioType AudioTypeOf(string path) =>
            Path.GetExtension(path ?? string.Empty).ToLowerInvariant() switch
            {
                ".mp3" => AudioType.MPEG,
                ".ogg" or ".opus" => AudioType.OGGVORBIS,
                ".wav" => AudioType.WAV,
                _ => AudioType.UNKNOWN,
            };
    }
}
