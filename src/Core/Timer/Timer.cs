/*
 * Drives the on-screen clock text in three modes, each started by a signal: wall-clock time, a
 * count-up timer, and a bounded countdown that can be paused and resumed by other signals. Every
 * start handler cancels the shared token source, replaces it, and launches a fire-and-forget loop
 * that rewrites the text once per second. The countdown also reports each tick to a caller
 * callback, triggers a spoken reminder near the end, and, unless the scenario stopped first, calls
 * the scenario's timeout and falls back to wall-clock mode.
 */
using System;
using System.Threading;
using Core.Books;
using Core.ScenarioSelector;
using Core.Signals;
using Core.SpeechKit;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using Supyrb;
using TMPro;
using UnityEngine;

namespace Core.Timer
{
    [UsedImplicitly]
    public class Timer : IDisposable
    {
        /// <summary>
        /// Shared by every loop, which reads this field each iteration instead of a captured token;
        /// a replaced loop ends when the delay it is awaiting is cancelled through the old source.
        /// </summary>
        private CancellationTokenSource _cts;
        private readonly Speaker _speaker;
        private readonly IScenarioSelectorController _scenarioSelectorController;
        private readonly StartClockSignal _startClockSignal;
        private readonly StartCountdownSignal _startCountdownSignal;
        private readonly StartTimerSignal _startTimerSignal ;
        private readonly PauseClockSignal _pauseClockSignal;
        private readonly ResumeClockSignal _resumeClockSignal;
        
        public Timer(Speaker speaker, IScenarioSelectorController scenarioSelectorController) {
            _speaker = speaker;
            _scenarioSelectorController = scenarioSelectorController;
            
            
            Supyrb.Signals.Get(out _startClockSignal);
            _startClockSignal.AddListener(OnStartClock);
            
            Supyrb.Signals.Get(out _startCountdownSignal);
            _startCountdownSignal.AddListener(OnStartCountdown);
            
            Supyrb.Signals.Get(out _startTimerSignal);
            _startTimerSignal.AddListener(OnStartTimer);
            
            Supyrb.Signals.Get(out _pauseClockSignal);
            _pauseClockSignal.AddListener(Pause);
            
            Supyrb.Signals.Get(out _resumeClockSignal);
            _resumeClockSignal.AddListener(Resume);
        }

        /// <summary>
        /// Only the countdown loop reads this flag; the wall-clock and count-up loops ignore it,
        /// and the count-up start does not reset it.
        /// </summary>
        private bool _isPaused;
        public void Pause() => _isPaused = true;
        public void Resume() => _isPaused = false;
        
        private void OnStartClock()
        {
            Resume();
            _startClockSignal.Consume();
            // Cancelling before replacing stops whichever loop was running, so only one loop
            // writes the text at a time.
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            StartClockTask().Forget();
        }
        
        
        private async UniTaskVoid StartClockTask(
        ) {
            // The text component is looked up once per start, so a clock object created later is
            // not picked up until the next start.
            var clockAssetText = GetClockTextAsset();

            while (true)
            {
                if (clockAssetText != null)
                {
                    clockAssetText.text = Format(DateTime.Now.TimeOfDay);
                }

                // get out of loop when cancellation requested
                if (_cts.IsCancellationRequested) break;

                await UniTask.Delay(TimeSpan.FromSeconds(1), cancellationToken: _cts.Token);
            }
        }

        private void OnStartCountdown(TimeSpan duration, Action<string> clockUpdateAction)
        {
            Resume();
            _startCountdownSignal.Consume();
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            OnStartCountdownTask(duration, clockUpdateAction).Forget();
        }
        
        private async UniTaskVoid OnStartCountdownTask(TimeSpan duration, Action<string> clockUpdateAction) {
            var aborted = false;
            var warningAnnounced = false;
            var time = TimeSpan.FromSeconds(0);
            var clockAssetText = GetClockTextAsset();

            // The elapsed value counts up from zero, and the inclusive bound gives duration plus
            // one ticks: for 3 seconds it shows 00:00:00 through 00:00:03, then exits after the
            // fourth delay.
            while (time <= duration)
            {
                // If the scenario is no longer running, the loop stops without calling the timeout
                // or switching back to wall-clock mode.
                if (!_scenarioSelectorController.IsRunning())
                {
                    aborted = true;
                    break;
                }

                if (_isPaused)
                {
                    Debug.Log($"[Timer] Is paused. Awaiting while unpaused...");
                    // Elapsed time does not advance while paused, because the increment only
                    // happens after the following delay.
                    await UniTask.WaitWhile(() => _isPaused, cancellationToken: _cts.Token);
                }


                if (clockAssetText != null)
                {
                    clockAssetText.text = Format(time);
                }

                clockUpdateAction?.Invoke(Format(time));

                // The reminder fires once, on the first tick with 60 seconds or less remaining:
                // for a 90-second countdown that is at elapsed 30 seconds; for 60 seconds or less
                // it fires on the first tick.
                if (!warningAnnounced && (duration - time <= TimeSpan.FromSeconds(60)))
                {
                    AnnounceWarning(_cts.Token).Forget();
                    warningAnnounced = true;
                }

                var delay = TimeSpan.FromSeconds(1);
                await UniTask.Delay(delay, cancellationToken: _cts.Token);
                time += delay;
            }

            if (aborted)
            {
                return;
            }

            // The wall-clock loop started here reuses the countdown's still-active token source.
            _scenarioSelectorController.TimedOut().Forget();
            StartClockTask().Forget();
        }

        private void OnStartTimer() {
            _startTimerSignal.Consume();
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            OnStartTimerTask().Forget();
        }

        private async UniTaskVoid OnStartTimerTask(
        ) {
            var clockAssetText = GetClockTextAsset();
            var time = TimeSpan.FromSeconds(0);

            while (true)
            {
                if (clockAssetText != null)
                {
                    clockAssetText.text = Format(time);
                }

                // get out of loop when cancellation requested
                if (_cts.IsCancellationRequested) break;

                var delay = TimeSpan.FromSeconds(1);

                await UniTask.Delay(delay, cancellationToken: _cts.Token);
                time += delay;
            }
        }

        /// <summary>
        /// Waits for current speech to finish so the reminder does not talk over it.
        /// </summary>
        private async UniTaskVoid AnnounceWarning(CancellationToken token = default) {
            await _speaker.WaitSpeaking(token);

            var textId = TextId.Countdown_Reminder;
            _speaker.PreloadAndSpeak(TextData.Get(textId), CharacterType.AI, token: token).Forget();
        }
        
        private static TextMeshProUGUI GetClockTextAsset() => GameObject.Find("VA459")?.GetComponentInChildren<TextMeshProUGUI>();

        /// <summary>
        /// Hours come from the total, so they can pass 23: 90,000 seconds formats as 25:00:00, and
        /// 1 hour 5 minutes 3 seconds as 01:05:03.
        /// </summary>
        private static string Format(TimeSpan time) => $"{(int)time.TotalHours:D2}:{time.Minutes:D2}:{time.Seconds:D2}";

        /// <summary>
        /// Removes every listener added in the constructor, then cancels and disposes the token
        /// source, which also stops any running loop.
        /// </summary>
        public void Dispose()
        {
            _startClockSignal?.RemoveListener(OnStartClock);
            _startCountdownSignal?.RemoveListener(OnStartCountdown);
            _startTimerSignal?.RemoveListener(OnStartTimer);
            _pauseClockSignal?.RemoveListener(Pause);
            _resumeClockSignal?.RemoveListener(Resume);
            _cts?.Cancel();
            _cts?.Dispose();
        }
    }
}
