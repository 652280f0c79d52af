/*
 * Mirrors ScenarioControllerBase on top of SceneAndModelLoaderNonMonobehavior, with the same
 * abstract launch, finish and status members and the same StartTimer rule, so either base can
 * serve as an IScenarioController.
 */
using System.Collections;
using System.Collections.Generic;
using Core.Books.V2;
using Core.Common;
using Core.Loading;
using Core.Preview;
using Core.Prefetch;
using Core.Signals;
using Core.UI.RecyclingListView;
using Cysharp.Threading.Tasks;

namespace Core.Selector
{
    public abstract class ScenarioControllerBaseNonMonobehaviour : SceneAndModelLoaderNonMonobehavior,
        IScenarioController
    {
        public abstract UniTask<ICaseLoadStatus> Launch(ScenarioSelectorData selectorData, CaseMode launchingMode, ArrayList args);

        /// <summary>
        /// Unlike the other base, isWithDebriefing has no default here, so callers must pass it.
        /// </summary>
        public abstract UniTask Finish(bool isWithDebriefing, string critical = null, System.Threading.CancellationToken token = default);

        public bool IsLoading { get; protected set; }

        public abstract bool IsRunning();
        
        public abstract IEnumerable<string> GetSupportedScenarioTypes();
        
        protected static void StartTimer(int totalTime, CaseMode caseMode, System.Action<string> additionalClockUpdateAction)
        {
            // A time of zero, say, or Practice mode dispatches StartTimerSignal; a positive time
            // in any other mode becomes a countdown TimeSpan together with the extra clock
            // callback.
            if (totalTime <= 0 || caseMode == CaseMode.Practice)
            {
                Supyrb.Signals.Get<StartTimerSignal>().Dispatch();
                return;
            }

            Supyrb.Signals.Get<StartCountdownSignal>()
                .Dispatch(System.TimeSpan.FromSeconds(totalTime), additionalClockUpdateAction);
        }
    }
}
