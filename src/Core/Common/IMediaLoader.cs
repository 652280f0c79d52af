using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.Common
{
    /// <summary>
    /// Loads media files from local paths into Unity objects.
    /// </summary>
    public interface IMediaLoader
    {
        UniTask<Res<Texture2D>> LoadTexture2D(string path, CancellationToken cancellationToken = default);
        UniTask<Res<AudioClip>> LoadAudioClip(string path, CancellationToken cancellationToken = default);
    }
}
