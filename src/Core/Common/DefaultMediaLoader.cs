/*
 * Reads local media files into Unity objects. Cancellation is thrown rather than returned. Images
 * are decoded synchronously from the file's bytes, and a missing, unreadable or undecodable file
 * gives an error result. Audio is loaded through UnityWebRequest, with the codec chosen from the
 * file extension.
 */
using System;
using System.IO;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Core.Common
{
    /// <summary>
    /// Loads images by decoding the file's bytes and audio through a file:// request, the type
    /// taken from the file extension.
    /// </summary>
    public class DefaultMediaLoader : IMediaLoader
    {
        public UniTask<Res<Texture2D>> LoadTexture2D(string path, CancellationToken cancellationToken = default)
        {
            // This is the only cancellation point for images, because the rest of the load runs
            // synchronously and is wrapped in a completed UniTask.
            cancellationToken.ThrowIfCancellationRequested();
            if (!File.Exists(path)) return UniTask.FromResult(Res<Texture2D>.Err(new FileNotFoundException("No image file", path)));

            var bytes = MightyFileHandler.ReadBytesFile(path);
            if (bytes.IsErr(out var readError, out var data)) return UniTask.FromResult(Res<Texture2D>.Err(readError));

            // The 2x2 size is a placeholder; LoadImage resizes the texture to the decoded image.
            var texture = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(path) };
            return UniTask.FromResult(texture.LoadImage(data)
                ? Res<Texture2D>.Ok(texture)
                : Res<Texture2D>.Err(new InvalidDataException($"Not an image: {path}")));
        }

        public async UniTask<Res<AudioClip>> LoadAudioClip(string path, CancellationToken cancellationToken = default)
        {
            if (!File.Exists(path)) return new FileNotFoundException("No audio file", path);

            using var request = UnityWebRequestMultimedia.GetAudioClip(new Uri(Path.GetFullPath(path)).AbsoluteUri, AudioTypeOf(path));
            try
            {
                await request.SendWebRequest().WithCancellation(cancellationToken);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                // The filter lets cancellation propagate; any other send failure is returned as an
                // IOException that carries the request's error text when there is one.
                return new IOException($"Failed to load audio {path}: {request.error ?? e.Message}", e);
            }

            if (request.result != UnityWebRequest.Result.Success) return new IOException($"Failed to load audio {path}: {request.error}");
            var clip = DownloadHandlerAudioClip.GetContent(request);
            return clip != null ? Res<AudioClip>.Ok(clip) : Res<AudioClip>.Err($"Not an audio file: {path}");
        }

        /// <summary>
        /// Matching is case-insensitive, so "Clip.MP3" gives MPEG; an unlisted extension gives
        /// UNKNOWN.
        /// </summary>
        private static AudioType AudioTypeOf(string path) =>
            Path.GetExtension(path).ToLowerInvariant() switch
            {
                ".mp3" => AudioType.MPEG,
                ".ogg" or ".opus" => AudioType.OGGVORBIS,
                ".wav" => AudioType.WAV,
                ".aif" or ".aiff" => AudioType.AIFF,
                _ => AudioType.UNKNOWN,
            };
    }
}
