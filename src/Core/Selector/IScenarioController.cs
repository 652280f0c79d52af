/*
 * Declares what a scenario controller offers its callers: launching a scenario and getting its
 * load status, finishing it, and reporting whether one is loading or running.
 */
using System.Collections;
using System.Collections.Generic;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Cysharp.Threading.Tasks;

namespace Core.Selector
{
    public interface IScenarioController
    {
        bool IsLoading { get; }
        UniTask<ICaseLoadStatus> Launch(
            ScenarioSelectorData selectorData,
            CaseMode launchingMode,
            ArrayList args);

        /// <summary>
        /// The token defaults to none, so callers may omit cancellation.
        /// </summary>
        UniTask Finish(bool isWithDebriefing, string critical = null, System.Threading.CancellationToken token = default);

        bool IsRunning();
        IEnumerable<string> GetSupportedScenarioTypes();
    }
}
