// Stand-in for UniTask's AsyncDestroyTrigger: a plain stand-in written from this program's callers.
// A hidden component whose token is cancelled when its GameObject is destroyed.
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks.Triggers
{
    public sealed class AsyncDestroyTrigger : MonoBehaviour
    {
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        private void OnDestroy()
        {
            _cancellationTokenSource.Cancel();
        }
    }
}
