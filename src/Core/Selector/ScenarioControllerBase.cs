/*
 * Shared base for scenario controllers built on SceneAndModelLoader. It fixes the launch, finish
 * and status contract for subclasses, which set IsLoading themselves, and offers StartTimer to
 * choose the clock signal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core.Books.V2;
using Core.Common;
using Core.Loading;
using Core.Signals;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.Selector
{
    public abstract class ScenarioControllerBase : SceneAndModelLoader, IScenarioController
    {
        public abstract UniTask<ICaseLoadStatus> Launch(ScenarioSelectorData selectorData, CaseMode launchingMode, ArrayList args);

        public abstract UniTask Finish(bool isWithDebriefing = true, string critical = null, System.Threading.CancellationToken token = default);

        public bool IsLoading { get; protected set; }

        public abstract bool IsRunning();

        public abstract IEnumerable<string> GetSupportedScenarioTypes();

        protected static void StartTimer(int totalTime, CaseMode caseMode, Action<string> additionalClockUpdateAction)
        {
            // A non-positive time or Practice mode gets the plain timer signal; otherwise, for
            // example, 90 seconds outside Practice dispatches a countdown of one and a half
            // minutes.
            if (totalTime <= 0 || caseMode == CaseMode.Practice)
            {
                Supyrb.Signals.Get<StartTimerSignal>().Dispatch();
                return;
            }

            Supyrb.Signals.Get<StartCountdownSignal>().Dispatch(TimeSpan.FromSeconds(totalTime), additionalClockUpdateAction);
        }
    }
}
