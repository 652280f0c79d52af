/*
 * Turns Olympiad start and end times into a sequence of status signals, driven by reset, sync and
 * disable requests that arrive through OlympiadEvents. A reset publishes Pending, then Standby,
 * and starts an async monitor. The monitor publishes Running once corrected time reaches the
 * start, and Ended once the end has passed and no Olympiad-mode scenario is still running. All
 * three requests share one CancellationTokenSource, so only the most recent monitor can still
 * publish.
 */
using System;
using System.Threading;
using Core.Common;
using Core.PF;
using Core.PF.TitleData;
using Core.ScenarioSelector;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Supyrb;

namespace Core.Olympiad
{
    /// <summary>
    /// Drives the status signal Pending, Standby, Running, Ended, or NotStarted when disabled; each
    /// new request cancels the monitor started before it.
    /// </summary>
    public class OlympiadStateManager
    {
        /// <summary>
        /// Replaced on every request; cancelling the old source stops any monitor still waiting on
        /// its token.
        /// </summary>
        private CancellationTokenSource _cts;
        private readonly TimeChecker _timeChecker;
        private readonly OlympiadEvents _events;

        public OlympiadStateManager(TimeChecker timeChecker, OlympiadEvents events)
        {
            _timeChecker = timeChecker;
            _events = events;
            _events.StateManagerResetRequired += Reset;
            _events.StateManagerSyncRequired += Sync;
            _events.StateManagerDisableRequired += Disable;
        }

        private void Disable()
        {
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            StateChanged(OlympiadStateChangedSignal.Status.NotStarted);
        }

        private static void StateChanged(OlympiadStateChangedSignal.Status status)
        {
            Supyrb.Signals.Get<OlympiadStateChangedSignal>().Dispatch(status);
        }

        private void Sync()
        {
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            // Sync on its own starts no monitor, so Pending stays until a later reset or disable.
            StateChanged(OlympiadStateChangedSignal.Status.Pending);
        }

        private void Reset(OlympiadInfo olympiadInfo)
        {
            // Sync runs first, so earlier monitors are already cancelled and the monitor below is
            // tied to the fresh token.
            Sync();
            InitStateMonitor(olympiadInfo, _cts.Token).Forget();
        }

        private async UniTaskVoid InitStateMonitor(OlympiadInfo olympiadInfo, CancellationToken token = default)
        {
            StateChanged(OlympiadStateChangedSignal.Status.Standby);
            await WaitUntilOlympiadStarts(olympiadInfo, token);
        }

        private async UniTask WaitUntilOlympiadStarts(OlympiadInfo olympiadInfo, CancellationToken token = default)
        {
            await UniTask.WaitUntil(() => PassedDateTime(olympiadInfo.Start), PlayerLoopTiming.Update, token);
            StateChanged(OlympiadStateChangedSignal.Status.Running);
            await WaitUntilOlympiadEnds(olympiadInfo, token);
        }

        private async UniTask WaitUntilOlympiadEnds(OlympiadInfo info, CancellationToken token = default)
        {
            await UniTask.WaitUntil(() => PassedDateTime(info.End), PlayerLoopTiming.Update, token);
            // Ended is held back while a scenario launched in Olympiad mode is still running, even
            // after the end time has passed.
            await UniTask.WaitWhile(IsOlympiadScenarioRunning, PlayerLoopTiming.Update, token);
            StateChanged(OlympiadStateChangedSignal.Status.Ended);
        }

        private static bool IsOlympiadScenarioRunning()
        {
            var activeController = ISelectorController.LastActiveController as IScenarioSelectorController;

            if (activeController?.CurrentScenarioController is not IOlympiadScenarioController scenarioController) 
                return false;
            
            return scenarioController.IsCurrentScenarioWasLaunchedInOlympiadMode && scenarioController.IsRunning();
        }

        private bool PassedDateTime(DateTime dateTime)
        {
            // Stays false until the clock is corrected, so no transition happens on uncorrected
            // device time.
            return _timeChecker.IsTimeCorrected && _timeChecker.GetCorrectedTime() >= dateTime;
        }
    }
}
