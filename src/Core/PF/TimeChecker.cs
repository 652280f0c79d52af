/*
 * Estimates how far the device's UTC clock is from the PlayFab server clock and serves a corrected
 * UTC time. On Awake it records a startup timestamp and waits until the injected title data
 * reports a network load. It then requests server time, retrying every three seconds until one
 * request succeeds, stores the offset and raises IsTimeCorrected. GetCorrectedTime adds that
 * offset and the real time elapsed since startup to the startup timestamp, so before correction it
 * returns roughly the device clock. OnDestroy cancels any pending wait or request.
 */
using System;
using System.Net;
using System.Threading;
using Core.Common;
using Core.PF.TitleData;
using Core.PF.Util;
using Core.Signals;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using PlayFab;
using PlayFab.ClientModels;
using Supyrb;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;
using Time = UnityEngine.Time;

namespace Core.PF
{
    /// <summary>
    /// Checks your device's time against the server's one,
    /// calculates the difference,
    /// and returns UTC time corrected for the difference.
    /// Requires TitleData (loaded from the network) and PlayFab (for server's time) information.
    /// </summary>
    public class TimeChecker : MonoBehaviour
    {
        /// <summary>
        /// False until a server time has been received; until then GetCorrectedTime applies a zero
        /// offset.
        /// </summary>
        public bool IsTimeCorrected { get; private set; }
        
        [Inject] private PlayfabTitleData _titleData;

        private CancellationTokenSource _cts;

        private DateTime _startupTime;
        private TimeSpan _timeDifference;

        private void Awake()
        {
            CheckTime()
                .Forget();
        }

        private async UniTaskVoid CheckTime()
        {
            // Anchors the device UTC time to app start, so later readings advance with Unity's
            // real-time clock instead of rereading DateTime.UtcNow.
            _startupTime = DateTime.UtcNow - TimeSpan.FromSeconds(Time.realtimeSinceStartupAsDouble);

            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            
            DateTime timecheckTime;

            // Only a load from the network lets the check start; title data loaded from the cache
            // keeps it waiting.
            await UniTask.WaitWhile(() => _titleData.Source != LoadSource.Net, PlayerLoopTiming.Update, _cts.Token);

            while (true)
            {
                timecheckTime = DateTime.UtcNow;

                try
                {
                    var response =
                        await PlayfabAdapter.A<GetTimeRequest, GetTimeResult>(new GetTimeRequest(),
                            PlayFabClientAPI.GetTime, _cts.Token);
                    var responseReceiveTime = DateTime.UtcNow;

                    if (response.IsErr(out PlayFabError error, out GetTimeResult result))
                    {
                        Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>()
                            .Dispatch(
                                nameof(TimeChecker),
                                new WebException(
                                    $"[TimeChecker] PlayfabService error {error.Error}, {error.ErrorMessage}"));
                        // This branch delays and continues on its own, skipping the shared delay
                        // at the end of the loop.
                        await UniTask.Delay(TimeSpan.FromSeconds(3), cancellationToken: _cts.Token);
                        continue;
                    }
                    else
                    {
                        var correctTime = result.Time.ToUniversalTime();
                        // Example: request sent at 10:00:00.0 and reply received at 10:00:00.4
                        // device time, with the server reporting 10:00:05.0; serverUsedFor is 4.6
                        // s, receivedIn is 0.4 s, so the stored difference is 4.2 s.
                        var serverUsedFor = correctTime - responseReceiveTime;
                        var receivedIn = (responseReceiveTime - timecheckTime).Duration();

                        _timeDifference = serverUsedFor - receivedIn;

                        IsTimeCorrected = true;
                        break;
                    }
                }
                catch (Exception e)
                {
                    // Cancellation from OnDestroy propagates out; any other exception is swallowed
                    // and the request is retried after the delay below.
                    if (e is OperationCanceledException) throw;
                }

                await UniTask.Delay(TimeSpan.FromSeconds(3), cancellationToken: _cts.Token);
            }
        }

        public DateTime GetCorrectedTime()
        {
            var startProgramTimeDelta = TimeSpan.FromSeconds(Time.realtimeSinceStartupAsDouble);

            DateTime correctedTime = _startupTime + _timeDifference + startProgramTimeDelta;

            return correctedTime;
        }

        private void OnDestroy()
        {
            if (_cts == null) return;
            
            _cts.Cancel();
            _cts.Dispose();
        }
    }
}
