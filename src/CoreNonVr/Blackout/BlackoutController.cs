/*
 * Fades a full-screen image to black, holds it, and keeps it black until the caller raises
 * OperationSignal on the returned BlackoutSignals, then fades out and fires the hide notification.
 * A non-null _currentSignals marks a blackout in progress, so only one runs at a time. Reset
 * cancels the shared token, which stops any pending wait or fade, and hides the image at once.
 */
using System;
using System.Threading;
using Core.Blackout;
using Core.Common;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace CoreNonVr.Blackout
{
    /// <summary>
    /// As the name implies - it follow IBlackout
    /// </summary>
    public class BlackoutController : MonoBehaviour, IBlackout
    {
        [SerializeField] private Image image;

        private CancellationTokenSource _cts;
        private BlackoutSignals _currentSignals;

        public bool IsBlackInProgress() => _currentSignals != null;

        void Awake()
        {
            Reset();
        }

        public void Reset()
        {
            if (_currentSignals == null)
            {
                return;
            }
            _cts?.Cancel();
            _cts = null;
            _currentSignals = null;

            HideImmediate();
        }

        public async UniTask<BlackoutSignals> ShowAndGetHideTask(float showDelay = 0f, float hideDelay = 0f)
        {
            // A second request during a blackout gets empty signals tied to the running blackout's
            // token instead of starting another one.
            if (_currentSignals != null)
            {
                return BlackoutSignals.Empty(_cts.Token);
            }

            _cts = new CancellationTokenSource();
            _currentSignals = new BlackoutSignals { token = _cts.Token };

            await ShowInternal(showDelay, _currentSignals.token);

            // Not awaited, so the caller gets the signals as soon as the screen is black, e.g.
            // after 1.3 s for showDelay 1 (a 0.3 s fade plus the delay).
            Process(_currentSignals, hideDelay, _currentSignals.token).Forget();

            return _currentSignals;
        }

        private async UniTask ShowInternal(float delay, CancellationToken token)
        {
            SetVisible(true);

            image.color = new Color(0f, 0f, 0f, 0f);

            await image.AnimateAlpha(1f, TimeSpan.FromSeconds(0.3f), token);

            await UniTask.Delay(TimeSpan.FromSeconds(delay), false, PlayerLoopTiming.Update, token);
        }

        private async UniTask HideInternal(float delay, CancellationToken token)
        {
            await UniTask.Delay(TimeSpan.FromSeconds(delay), false, PlayerLoopTiming.Update, token);

            image.color = new Color(0f, 0f, 0f, 1f);

            await image.AnimateAlpha(0f, TimeSpan.FromSeconds(0.3f), token);

            SetVisible(false);
        }

        private void HideImmediate()
        {
            image.color = new Color(0f, 0f, 0f, 0f);

            image.gameObject.SetActive(false);
        }

        private async UniTaskVoid Process(BlackoutSignals signals, float hideDelay, CancellationToken token)
        {
            // Polls on each Update until the caller raises OperationSignal; cancellation from
            // Reset ends the wait here, so hide is never fired.
            await UniTask.WaitUntil(() => signals.OperationSignal, cancellationToken: token, timing: PlayerLoopTiming.Update);
            await HideInternal(hideDelay, token);

            signals.FireHide();
            // Cleared only after hiding completes, which lets the next ShowAndGetHideTask start a
            // new blackout.
            _currentSignals = null;
        }

        private void SetVisible(bool value)
        {
            image.gameObject.SetActive(value);
        }
    }
}
