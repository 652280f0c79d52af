/*
 * Caches loaded check-up media per MediaFileRef. Warm preloads a set one file at a time, and Get
 * returns a cached object or loads and caches the file on a miss. Clear and Dispose cancel any
 * running warm-up and drop the cache.
 */
namespace Core.Books.V2
{
	using JetBrains.Annotations;
	using System;
	using System.Collections.Generic;
	using System.Threading;
	using Common;
	using Cysharp.Threading.Tasks;
	using UnityEngine;
	using Object = UnityEngine.Object;

	[UsedImplicitly]
	public sealed class MediaWarmupService : IMediaWarmupService, IDisposable
	{
		private readonly Common.IMediaLoader _loader;
		private          CancellationTokenSource _cts;
		/// <summary>
		/// MediaFileRef does not override equality, so keys match by reference and two refs to the
		/// same file are cached separately.
		/// </summary>
		private          readonly Dictionary<MediaFileRef, Object> _cache = new();

		public MediaWarmupService(Common.IMediaLoader loader)
		{
			_loader = loader;
		}

		public async UniTask Warm(HashSet<MediaFileRef> refs, CancellationToken cancellationToken)
		{
			// Starting a new warm-up cancels the previous one and empties the cache.
			Clear();
			_cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
			var token = _cts.Token;
			foreach (var mediaFileRef in refs)
			{
				// Cancellation is checked only between files, by throwing
				// OperationCanceledException, so a load already in progress finishes first.
				token.ThrowIfCancellationRequested();

				if ((await mediaFileRef.LoadLocalCheckUpMediaFile(_loader)).IsErr(out var e, out var mediaObj))
				{
					Debug.LogError($"[{nameof(MediaWarmupService)}] Failed to load {mediaFileRef.LocalPath}: {e}");
					continue;
				}

				// The entry is overwritten if the key is already there, for example when Get cached
				// the same ref during the warm-up.
				_cache[mediaFileRef] = mediaObj;
			}
		}

		public async UniTask<Res<Object>> Get(MediaFileRef r)
		{
			if (!_cache.TryGetValue(r, out var obj))
			{
				// Failed loads are not cached, so the next Get retries the file.
				if ((await r.LoadLocalCheckUpMediaFile(_loader)).IsErr(out var error, out var loaded))
				{
					return error;
				}

				_cache[r] = loaded;
				return loaded;
			}

			return obj;
		}

		public void Clear()
		{
			_cts?.Cancel();
			_cts?.Dispose();
			_cts = null;
			_cache.Clear();
		}

		public void Dispose()
		{
			Clear();
		}
	}
}
