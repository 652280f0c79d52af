/*
 * Drives a case's status processes and ends the case when they settle. Create is the only way in:
 * the constructor subscribes to the controller's state updates, and Initialize loads every status
 * file, groups the transitions into Process objects, launches them and starts the checkers. Global
 * state updates are forwarded to every process, and each checker polls once per frame until all
 * processes read "ok", or in training mode until any reads "fail". StopDaemons undoes all of this.
 * Callers can also mirror a checkup value into a text display every frame.
 */
using Core.Api.Files.Download;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Cysharp.Threading.Tasks;
using Modules.Type3.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using Zenject;
// ReSharper disable HeapView.CanAvoidClosure

namespace Modules.Type3.Statuses
{
    public class StatusManager
    {
        public const string STATUS_START = "start";

        private const string STATUS_OK = "ok";
        private const string STATUS_FAIL = "fail";

        private readonly List<Process> _processes;
        private readonly Type3Controller _controller;
        private readonly DbRef _dbRef;
        CancellationTokenSource _cts;
        /// <summary>
        /// At most one observer per checkup id: the display it writes to and the token source that
        /// stops it.
        /// </summary>
        Dictionary<string, (TextMeshProUGUI text, CancellationTokenSource tokenSource)> checkupObserverTokens = new Dictionary<string, (TextMeshProUGUI text, CancellationTokenSource tokenSource)>();

        public static async UniTask<StatusManager> Create(
            ISingleTextFileLoader loader,
            Type3Controller controller,
            IEnumerable<string> initialStatuses,
            IEnumerable<StatusTransition> transitions,
            DbRef dbRef,
            CancellationToken token)
        {
            var sm = new StatusManager(controller, dbRef);
            // The subscription already exists while loading runs; updates that arrive then reach
            // an empty _processes list and change nothing.
            await sm.Initialize(loader, initialStatuses, transitions, token);
            return sm;
        }
        private StatusManager(Type3Controller controller, DbRef dbRef)
        {
            _controller = controller;
            _dbRef = dbRef;
            _controller.StatesUpdated += OnStatesUpdated;
            _processes = new List<Process>();
        }

        private async UniTask Initialize(ISingleTextFileLoader loader,
            IEnumerable<string> initialStatuses,
            IEnumerable<StatusTransition> transitions,
            CancellationToken token)
        {
            var tasks = new List<UniTask<(string key, StatusInstance instance)>>();
            initialStatuses.ToList().ForEach(statusString =>
            {
                tasks.Add(LoadStatus(loader, statusString, token));
            });

            // Loads run in parallel; the external token abandons the wait, and each load also
            // receives the token.
            var statusInstances = await UniTask.WhenAll(tasks).AttachExternalCancellation(token);
            // Keys are the names split out of the status strings; two status strings with the same
            // name make ToDictionary throw.
            var statuses = statusInstances.ToDictionary(x => x.key, x => x.instance);

            // Transitions that ComparerByIdValues counts as equal form one group, and each group
            // becomes one Process, all sharing the same statuses dictionary.
            transitions.GroupBy(t => t, new StatusTransition.ComparerByIdValues())
                .ToList()
                .ForEach(group =>
                {
                    _processes.Add(new Process(statuses, group.ToList()));
                });
            _cts = new CancellationTokenSource();
            _processes.ForEach(p => p.Launch());
            OkCheckerDaemon(token).Forget();
            if (_controller.modeProcessor.GetMode() == CaseMode.Training)
            {
                FailCheckerDaemon(token).Forget();
            }
        }

        private async UniTaskVoid FailCheckerDaemon(CancellationToken token)
        {
            await UniTask.WaitUntil(() => _processes.Any(x => x.CurrentStatus == STATUS_FAIL), PlayerLoopTiming.Update, token);
            StopDaemons();
            _controller.Finish(true, token: token).Forget();
        }

        private async UniTaskVoid OkCheckerDaemon(CancellationToken token)
        {
            // All() over an empty list is true, so with no transitions this checker finishes the
            // case on its first check.
            await UniTask.WaitUntil(() => _processes.All(x => x.CurrentStatus == STATUS_OK), PlayerLoopTiming.Update, token);
            StopDaemons();
            _controller.Finish(true, token: token).Forget();
        }

        private async UniTask<(string key, StatusInstance instance)> LoadStatus(
            ISingleTextFileLoader loader,
            string statusString,
            CancellationToken token)
        {
            var (name, id) = Util.Get2ValuesFromString(statusString);
            // Pads the id to 12 characters: "42" becomes "000000000042".
            id = id.PadLeft(12, '0');
            var config = JsonFileUpdateConfig.ForGs($"CallarixBooks/statuses/{id}.json", DirectoryPath.Statuses);
            // A failed load rethrows its error, which faults WhenAll in Initialize and so Create
            // itself.
            return (await loader.LoadObject<StatusInstanceJson>(
                config, token)
                )
               .Match
               (
                   statusJson =>
                   {
                       var si = new StatusInstance(_dbRef, statusJson);
                       return (name, si);
                   },
                   error => { throw error; }
               );
        }

        private void OnStatesUpdated(IReadOnlyDictionary<string, string> a, IReadOnlyDictionary<string, string> globalStates)
        {
            // Only the second, global dictionary is passed on; the first argument is ignored.
            _processes.ForEach(p => p.OnStatesUpdate(globalStates));
        }
        public void StopDaemons()
        {
            // Iterates over a copy of the keys, because StopObserving removes entries and changing
            // a dictionary while enumerating it throws.
            new List<string>(checkupObserverTokens.Keys).ForEach(StopObserving);

            _processes.ForEach(p => p.Stop());
            // Null-conditional since _cts is set only at the end of Initialize.
            _cts?.Cancel();
            _controller.StatesUpdated -= OnStatesUpdated;
        }

        public string GetCheckupNameAndValue(string checkUpId)
        {
            // Takes the first process that has a value for this id; "" when none does, otherwise
            // "name: value".
            var currentValue = _processes
                .FirstOrDefault(p => p.GetCurrentValue(checkUpId) != null)
                ?.GetCurrentValue(checkUpId);
            if (currentValue == null)
            {
                return "";
            }
            return $"{currentValue.name}: {currentValue}";
        }

        ~StatusManager()
        {
            StopDaemons();
        }
        public void StartObserving(string checkUpId, TextMeshProUGUI display)
        {
            if (checkupObserverTokens.ContainsKey(checkUpId))
            {
                return;
            }
            var token = new CancellationTokenSource();
            checkupObserverTokens.Add(checkUpId, (display, token));
            // Observe holds the live values dictionary of the first process that has this id, so
            // each frame shows that process's current value.
            Observe(token.Token, _processes.FirstOrDefault(p => p.GetCurrentValue(checkUpId) != null).GetCurrentValues(), checkUpId, display).Forget();
        }

        private static async UniTaskVoid Observe(CancellationToken token, IReadOnlyDictionary<string, CheckUpValue> dictionary, string key, TMP_Text display)
        {
            // Stops on cancellation or when the display is destroyed, since destroyed Unity
            // objects compare equal to null.
            while (!token.IsCancellationRequested && display != null)
            {
                display.text = dictionary[key].ToString();
                await UniTask.Yield();
            }
            display.text = "-";
        }

        public void StopObserving(string checkUpId)
        {
            if (!checkupObserverTokens.TryGetValue(checkUpId, out (TextMeshProUGUI text, CancellationTokenSource tokenSource) v))
            {
                return;
            }
            // The display reads "-" at once instead of waiting for the loop's next frame, and
            // removing the entry lets StartObserving start this id again.
            v.tokenSource.Cancel();
            v.text.text = "-";
            checkupObserverTokens.Remove(checkUpId);
        }
    }
}
