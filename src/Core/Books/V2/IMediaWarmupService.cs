/*
 * Declares a disposable service that warms a set of media references under a cancellation token,
 * returns a Res-wrapped Unity object per reference, and can be cleared.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Core.Common;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.Books.V2
{
    public interface IMediaWarmupService : IDisposable
    {
        UniTask Warm(HashSet<MediaFileRef> refs, CancellationToken cancellationToken);
        UniTask<Res<UnityEngine.Object>> Get(MediaFileRef r);
        void Clear();
    }
}
