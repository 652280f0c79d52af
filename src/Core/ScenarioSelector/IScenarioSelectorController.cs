/*
 * Declares the contract for the scenario selector's controller. It extends an aggregator that
 * registers scenario controllers and tracks the current one. It adds running and timeout queries,
 * an environment filter, the selected scenario and a launch entry point.
 */
using System.Collections;
using Core.Books;
using Core.Common;
using Core.Loading;
using Core.Selector;
using Core.Signals;
using Core.Statistics;
using Core.UI;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Supyrb;
using UnityEngine;
using Zenject;
using static Core.Common.Extensions;

namespace Core.ScenarioSelector
{
    public interface IScenarioControllerAggregator
    {
        void AddScenarioController(ScenarioControllerBase controller);

        ScenarioControllerBase CurrentScenarioController { get; set; }
    }

    public interface IScenarioSelectorController : IScenarioControllerAggregator
    {
        bool IsRunning();
        UniTask TimedOut();

        CaseEnvironmentFilter EnvironmentFilter { get; }

        /// <summary>
        /// The args list defaults to null, so callers may launch with only a mode.
        /// </summary>
        void PrepareAndLaunchCase(CaseMode mode,
            ArrayList args = null);

        Books.V2.ScenarioSelectorData SelectedScenario { get; set; }
    }
}
