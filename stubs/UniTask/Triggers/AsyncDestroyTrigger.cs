// Stand-in for UniTask's AsyncDestroyTrigger: a plain stand-in written from this program's callers.
// A hidden component whose token is cancelled when its GameObject is destroyed.
// Also holds UniTaskCancellationExtensions.GetCancellationTokenOnDestroy, which hands out that token.
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskCancellationExtensions
    {
        public static CancellationToken GetCancellationTokenOnDestroy(this GameObject gameObject)
        {
            if (!gameObject.TryGetComponent<Triggers.AsyncDestroyTrigger>(out var trigger))
            {
                trigger = gameObject.AddComponent<Triggers.AsyncDestroyTrigger>();
            }
            return trigger.CancellationToken;
        }

        public static CancellationToken GetCancellationTokenOnDestroy(this Component component)
        {
            return component.gameObject.GetCancellationTokenOnDestroy();
        }
    }
}

namespace Cysharp.Threading.Tasks.Triggers
{
    public sealed class AsyncDestroyTrigger : MonoBehaviour
    {
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        public CancellationToken CancellationToken => _cancellationTokenSource.Token;

        private void OnDestroy()
        {
            _cancellationTokenSource.Cancel();
        }
    }
}
