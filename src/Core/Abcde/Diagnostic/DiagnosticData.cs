/*
 * Holds one scenario's diagnostic session: the parsed runtime data, the critical errors still
 * outstanding, and which check-ups are selected or locked. Create loads the scenario's runtime
 * JSON, parses it against the database and builds the instance, returning an error result if
 * either step fails. SelectCheckUp and DeselectCheckUp update the id lists and then raise
 * OnCheckUpToggle, so handlers see the lists already updated. Critical errors start as every
 * runtime check-up that carries one, and shrink through RemoveCriticalError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Api.Files.Download;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.Abcde.Diagnostic
{
    public class DiagnosticData
    {
        public readonly ScenarioRuntimeData ScenarioRuntimeData;
        public readonly Dictionary<string, string> CriticalErrors;

        private readonly DbRef _dbRef;
        public readonly Status Status;

        public event Action<CheckUpTogglePayload> OnCheckUpToggle;

        /// <summary>
        /// Ids of check-ups locked by selection rules. Ids are appended with no duplicate check
        /// except in the force-lock branch, and nothing here removes them.
        /// </summary>
        public readonly List<string> LockedCheckupIds = new();
        public readonly List<string> SelectedCheckUpIds = new();

        public DiagnosticData(ScenarioRuntimeData scenarioRuntimeData, DbRef dbRef, Status status)
        {
            ScenarioRuntimeData = scenarioRuntimeData;
            _dbRef = dbRef;
            Status = status;
            // Built last, since it reads the ScenarioRuntimeData assigned above.
            CriticalErrors = FindCriticalErrors();
        }

        public static async UniTask<Res<DiagnosticData>> Create(ISingleTextFileLoader loader,
            Dictionary<string, string> bookPaths, Status status, ScenarioSelectorData scenario, DbRef dbRef,
            System.Threading.CancellationToken cancellationToken)
        {
            if ((await LoadRuntimeData(loader, bookPaths, ((Core.Books.Case)scenario).id, cancellationToken))
                .IsErr(out var loadError, out var scenarioRuntimeData))
            {
                return (Res<DiagnosticData>)$"Failed to load raw runtime data: {loadError}";
            }

            // Parsing needs the patient id, which Unwrap takes from an optional value.
            if (ScenarioRuntimeData.FromRaw(scenarioRuntimeData, scenario.PatientId.Unwrap(), dbRef)
                .IsErr(out var runtimeDataCreateError, out var scenarioRuntimeDataParsed))
            {
                return (Res<DiagnosticData>)$"Failed to create ScenarioRuntimeData from raw: {runtimeDataCreateError}";
            }


            var diagnosticData = new DiagnosticData(scenarioRuntimeDataParsed, dbRef, status);

            return (Res<DiagnosticData>)diagnosticData;
        }

        private Dictionary<string, string> FindCriticalErrors()
        {
            var err = new Dictionary<string, string>();
            foreach (var checkUp in ScenarioRuntimeData.CheckUpsById.Values.ToList())
            {
                if (checkUp.CriticalError.IsSome(out string message))
                {
                    err.Add(checkUp.Id, message);
                }
            }

            return err;
        }

        public void RemoveCriticalError(CheckUpRef checkUp, Grading.CheckTableActionType.Type checkUpType)
        {
            if (CriticalErrors.Remove(checkUp.Id))
            {
                // Logs only when an entry was actually removed; an unknown id is ignored.
                Debug.Log($"[{nameof(DiagnosticData)}] Критическая ошибка предотвращена: {checkUp.Name}[{checkUp.IdInt}] ({checkUpType})");
            }
        }

        public Opt<string> GetCriticalErrorMessage()
        {
            if (CriticalErrors.Count == 0)
            {
                return Opt<string>.None();
            }

            // Returns whichever entry the dictionary enumerates first, not a chosen one.
            return (Opt<string>)CriticalErrors.First().Value;
        }

        private static async UniTask<Res<ScenarioRuntimeDataRaw>> LoadRuntimeData(ISingleTextFileLoader loader,
            Dictionary<string, string> bookPaths, string scenarioId, System.Threading.CancellationToken token)
        {
            const string pathKeyName = "DiagnosticRuntime";
            if (!bookPaths.TryGetValue(pathKeyName, out var remoteBasePath))
            {
                return (Res<ScenarioRuntimeDataRaw>)
                    new Exception($"'{pathKeyName}' key not found on remote path config.");
            }

            // Ids are left-padded with zeros to 12 characters, so "42" becomes 000000000042.json
            // under the configured base path. Longer ids are kept whole.
            var id = scenarioId.PadLeft(12, '0');
            var remotePath = $"{remoteBasePath}/{id}.json";

            return await loader.LoadObject<ScenarioRuntimeDataRaw>(JsonFileUpdateConfig.ForDb(remotePath),
                token);
        }

        public void SelectCheckUp(CheckUpRef checkUp, Opt<DhType> dhType = default, string userName = null, bool playNextHint = true, bool forceLockAfterSelection = false)
        {
            var id = checkUp.Id;
            Debug.Log($"[T: {nameof(DiagnosticData)}] Selecting check up: [{id}:{checkUp.Name}]");

            // Selecting twice does nothing and raises no event.
            if (SelectedCheckUpIds.Contains(id))
            {
                return;
            }

            if (id == Status.VenousAccessProvisionCheckUpRootID)
            {
                LockedCheckupIds.Add(id);
            }

            // The parent is looked up by the check-up's ParentId, so a selected check-up needs a
            // parent present in the database.
            var checkUpParent = _dbRef.CheckUpsRef.CheckUpsById[checkUp.ParentId.Unwrap()];

            // Lock blood glucose in CheckupsPhysicalTab; 10100 - Результат доступен для просмотра
            if (checkUpParent.IdInt == Status.CheckUpNameToId.ShowImageOnce)
            {
                // Here the grandparent is locked, not the parent.
                LockedCheckupIds.Add(checkUpParent.ParentId.Unwrap());
            }

            Opt<Grading.CheckTableActionType.Type> checkUpType;
            // Lock pupillary photoreaction and termometry in CheckupsPhysicalTab
            switch (checkUpParent.Id)
            {
                case Status.PupillaryPhotoreactionRootId:
                case Status.TermometryResearchRootId:
                    LockedCheckupIds.Add(checkUpParent.Id);
                    break;
            }

            // Lock monitor result checkups in CheckupsPhysicalTab
            switch (checkUp.Children?.FirstOrDefault()?.IdInt)
            {
                case Status.CheckUpNameToId.ShowMonitorSaturation:
                case Status.CheckUpNameToId.ShowMonitorBp:
                case Status.CheckUpNameToId.ShowMonitorEcg:
                case Status.CheckUpNameToId.ShowMonitorRr:
                    LockedCheckupIds.Add(id);
                    break;
            }

            // Complaint check-ups lock themselves, whereas the research rule below locks the
            // parent.
            if (checkUp.IsDescendantOf(Status.ComplaintRootCheckUpId, _dbRef))
            {
                LockedCheckupIds.Add(id);
            }

            // Lock research results in CheckupsPhysicalTab
            if (checkUpParent.IsDescendantOf(Status.ResearchRootCheckUpIds, _dbRef))
            {
                LockedCheckupIds.Add(checkUpParent.Id);
            }

            SelectedCheckUpIds.Add(id);
            // forceLockAfterSelection adds the id only if no rule above has already locked it.
            if (forceLockAfterSelection && !LockedCheckupIds.Contains(id)) LockedCheckupIds.Add(id);

            checkUpType = Grading.CheckTableActionType.SelectedCheckUpType(checkUp, _dbRef, Status);

            OnCheckUpToggle?.Invoke(new CheckUpTogglePayload(checkUp, true, dhType, checkUpType,  userName, playNextHint));
        }

        public void DeselectCheckUp(CheckUpRef checkUp, Opt<DhType> dhType = default, string userName = null)
        {
            var checkUpId = checkUp.Id;
            Debug.Log($"[T: {nameof(DiagnosticData)}] Deselecting check up: [{checkUpId}:{checkUp.Name}]");

            // Removes every copy of the id but leaves any lock in place. The event below fires
            // even if the id was not selected.
            SelectedCheckUpIds.RemoveAll(id => checkUpId == id);

            var checkUpType = Grading.CheckTableActionType.SelectedCheckUpType(checkUp, _dbRef, Status);

            OnCheckUpToggle?.Invoke(new CheckUpTogglePayload(checkUp, false, dhType, checkUpType,  userName));
        }

        public bool ContainsCheckup(CheckUpRef checkUp)
        {
            var id = checkUp.Id;

            return SelectedCheckUpIds.Contains(id);
        }
    }
}
