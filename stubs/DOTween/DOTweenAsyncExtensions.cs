// Stands in for UniTask's DOTween integration (ToUniTask and TweenCancelBehaviour): a plain
// stand-in written from this program's callers. The task finishes when the tween completes or is
// killed; a cancelled token acts on the tween as the behaviour says.
using System.Threading;
using DG.Tweening;

namespace Cysharp.Threading.Tasks
{
    public enum TweenCancelBehaviour
    {
        Kill,
        KillWithCompleteCallback,
        Complete,
        CancelAwait,
        KillAndCancelAwait,
        CompleteAndCancelAwait
    }

    public static class DOTweenAsyncExtensions
    {
        public static UniTask ToUniTask(this Tween tween, TweenCancelBehaviour tweenCancelBehaviour = TweenCancelBehaviour.Kill,
            CancellationToken cancellationToken = default)
        {
            if (tween == null || !tween.IsActive() || tween.isComplete)
            {
                return UniTask.CompletedTask;
            }
            var source = new UniTaskCompletionSource();
            var registration = default(CancellationTokenRegistration);
            var cancelAwait = tweenCancelBehaviour == TweenCancelBehaviour.CancelAwait
                || tweenCancelBehaviour == TweenCancelBehaviour.KillAndCancelAwait
                || tweenCancelBehaviour == TweenCancelBehaviour.CompleteAndCancelAwait;
            tween.Ended += () =>
            {
                registration.Dispose();
                if (cancelAwait && cancellationToken.IsCancellationRequested)
                {
                    source.TrySetCanceled(cancellationToken);
                }
                else
                {
                    source.TrySetResult();
                }
            };
            if (cancellationToken.CanBeCanceled)
            {
                registration = cancellationToken.Register(() =>
                {
                    switch (tweenCancelBehaviour)
                    {
                        case TweenCancelBehaviour.Kill:
                        case TweenCancelBehaviour.KillAndCancelAwait:
                            tween.Kill();
                            break;
                        case TweenCancelBehaviour.KillWithCompleteCallback:
                            // Here onComplete is called and the tween is then killed where it
                            // stands, without first moving it to its end values as DOTween's
                            // Kill(true) does.
                            tween.onComplete?.Invoke();
                            tween.Kill();
                            break;
                        case TweenCancelBehaviour.Complete:
                        case TweenCancelBehaviour.CompleteAndCancelAwait:
                            tween.Complete();
                            break;
                    }
                    if (cancelAwait)
                    {
                        source.TrySetCanceled(cancellationToken);
                    }
                });
            }
            return source.Task;
        }
    }
}
