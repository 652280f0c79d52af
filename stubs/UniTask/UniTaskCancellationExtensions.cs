// Stand-in for UniTask's GetCancellationTokenOnDestroy: a plain stand-in written from this program's
// callers. The token is cancelled when the object is destroyed.
using System.Threading;
using Cysharp.Threading.Tasks.Triggers;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskCancellationExtensions
    {
        public static CancellationToken GetCancellationTokenOnDestroy(this GameObject gameObject)
        {
            if (gameObject == null)
            {
                return new CancellationToken(true);
            }
            var trigger = gameObject.GetComponent<AsyncDestroyTrigger>();
            if (trigger == null)
            {
                trigger = gameObject.AddComponent<AsyncDestroyTrigger>();
            }
            return trigger.CancellationToken;
        }

        public static CancellationToken GetCancellationTokenOnDestroy(this Component component)
        {
            return component == null ? new CancellationToken(true) : component.gameObject.GetCancellationTokenOnDestroy();
        }

        public static CancellationToken GetCancellationTokenOnDestroy(this MonoBehaviour monoBehaviour)
        {
            return GetCancellationTokenOnDestroy((Component)monoBehaviour);
        }
    }
}
