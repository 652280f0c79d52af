/*
 * Queues cases for background download and fetches them one at a time in request order. Each case
 * goes to the first registered controller whose Matches accepts it. Predownload adds a case,
 * raises OnDownloadStarted and starts the RunQueue loop if none is running. The loop reports each
 * outcome through OnDownloadFailed or OnDownloadSuccess. IsDownloading, which DownloadBlocking
 * checks, stays true until the queue is empty and the loop has ended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Books;
using Core.Common;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Supyrb;
using UnityEngine;

namespace Core.Prefetch
{
    /// <summary>
    /// Downloads cases in the background, one at a time in request order, through the controller
    /// that can run them. While downloads are running, launching or reloading is blocked.
    /// </summary>
    public class CasePrefetcher : IDisposable
    {
        public event Action<Case> OnDownloadStarted;
        public event Action<Case, Exception> OnDownloadFailed;
        public event Action<Case> OnDownloadSuccess;

        private readonly List<IPrefetchableCaseController> _controllers = new List<IPrefetchableCaseController>();
        private readonly List<Case> _queue = new List<Case>();
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Set while the single RunQueue loop is alive; Predownload starts a loop only when this is
        /// false.
        /// </summary>
        private bool _running;

        /// <summary>
        /// The case being fetched stays at the head of _queue until its fetch ends, so this covers
        /// the whole download, not only waiting cases.
        /// </summary>
        public bool IsDownloading => _running || _queue.Count > 0;

        public void AddController(IPrefetchableCaseController controller)
        {
            if (controller != null && !_controllers.Contains(controller)) _controllers.Add(controller);
        }

        public void RemoveController(IPrefetchableCaseController controller) => _controllers.Remove(controller);

        /// <summary>
        /// Uses SameCase, so a different Case object of the same type and id counts as started, as
        /// does the case currently being fetched.
        /// </summary>
        public bool IsDownloadStarted(Case @case) => @case != null && _queue.Any(c => SameCase(c, @case));

        public void Predownload(Case @case)
        {
            if (@case == null || IsDownloadStarted(@case)) return;

            // A case no controller can handle fails at once and never enters the queue.
            var controller = _controllers.FirstOrDefault(c => c.Matches(@case));
            if (controller == null)
            {
                OnDownloadFailed?.Invoke(@case, new InvalidOperationException($"No controller can download case {@case.id}"));
                return;
            }

            _queue.Add(@case);
            OnDownloadStarted?.Invoke(@case);
            // RunQueue sets _running before its first await, so a later Predownload sees it true
            // and only queues.
            if (!_running) RunQueue().Forget();
        }

        /// <summary>
        /// True when downloads are running: the caller must not go on, and the user is told to
        /// wait. False when nothing blocks.
        /// </summary>
        public UniTask<bool> DownloadBlocking()
        {
            if (!IsDownloading) return UniTask.FromResult(false);

            var text = TextData.Get("DownloadInProgress");
            Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(
                string.IsNullOrEmpty(text) ? "Please wait until the downloads have finished." : text));
            return UniTask.FromResult(true);
        }

        private async UniTaskVoid RunQueue()
        {
            _running = true;
            try
            {
                while (_queue.Count > 0 && !_cts.IsCancellationRequested)
                {
                    var @case = _queue[0];
                    // Looked up again because RemoveController may have dropped the controller
                    // while the case waited.
                    var controller = _controllers.FirstOrDefault(c => c.Matches(@case));
                    Res result;
                    try
                    {
                        result = controller == null
                            ? Res.Err($"No controller can download case {@case.id}")
                            : await controller.FetchAsync(@case, _cts.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        // On cancellation the case is neither removed nor reported; finally still
                        // clears _running.
                        return;
                    }
                    catch (Exception e)
                    {
                        result = Res.Err(e);
                    }

                    // Removed only after the fetch ends, keeping IsDownloading and
                    // IsDownloadStarted true until then.
                    _queue.Remove(@case);
                    if (result.IsErr(out var error))
                    {
                        Debug.LogError($"[{nameof(CasePrefetcher)}] Failed to download case {@case.id}: {error}");
                        OnDownloadFailed?.Invoke(@case, error);
                    }
                    else
                    {
                        @case.downloadStatus = true;
                        OnDownloadSuccess?.Invoke(@case);
                    }
                }
            }
            finally
            {
                _running = false;
            }
        }

        private static bool SameCase(Case a, Case b) =>
            ReferenceEquals(a, b) || (a.GetType() == b.GetType() && a.id == b.id);

        public void Dispose()
        {
            // The loop stops before its next case and the token reaches the fetch in progress;
            // waiting cases are dropped without failure events.
            _cts.Cancel();
            _queue.Clear();
        }
    }
}
