/*
 * Decides, at startup and after each relevant change, which Olympiad the player belongs to, if
 * any, and passes that to the state manager. Auth changes, registrations and the other InitReason
 * triggers all lead into Init, which cancels any earlier run and starts InitTask. InitTask waits
 * for title data, the database and corrected time. It then resolves the player's Olympiad id from
 * cloud and local user info, and either resets the state manager with that Olympiad or disables
 * it. Registration writes new local user info before running Init again.
 */
using System.Linq;
using System.Threading;
using Core.Books.V2;
using Core.Common;
using Core.PF;
using Core.PF.TitleData;
using Cysharp.Threading.Tasks;

namespace Core.Olympiad
{
    public enum DataConflictType
    {
	    CloudVLocalV,
	    CloudVLocalX,
	    CloudXLocalV,
	    CloudXLocalX
    }
    
    public enum InitReason
    {
        AuthDataChanged,
        RegistrationSubmitted,
        ReportFilesSynced,
        OlympiadFinished,
        ReportGenerated,
        EmailUpdated,
        Debug
    }
    
    public class OlympiadSystem
    {
        private OlympiadEvents _events;
        /// <summary>
        /// Created on first use; the constructor touches it, so it exists before any subscription
        /// below.
        /// </summary>
        public OlympiadEvents Events => _events ??= new OlympiadEvents();
        
        private readonly OlympiadStateManager _stateManager;
        public readonly OlympiadDataSyncService dataSyncService;
        private CancellationTokenSource _cts;
        public const string UserInfoKey = "olympiad";
        private readonly TimeChecker _timeChecker;
        private readonly PlayfabTitleData _titleData;
        private readonly DbRef _dbRef;
    
        public OlympiadSystem(
            TimeChecker timeChecker, 
            PlayfabTitleData titleData,
            PlayfabService playfab,
            DbRef dbRef)
        {
            _timeChecker = timeChecker;
            _titleData = titleData;
            _dbRef = dbRef;
            _stateManager = new OlympiadStateManager(_timeChecker, Events);
            dataSyncService = new OlympiadDataSyncService(playfab, Events);
            playfab.AuthDataChanged += (Opt<PlayfabAuthData> opt) =>
            {
                // An auth value of None starts no init; only a present auth value does.
                if (opt.IsNone())
                {
                    return;
                }
                Events.InvokeOlympiadSystemInit(InitReason.AuthDataChanged);
            };
            Events.OlympiadSystemInit += Init;
            Events.RegistrationSubmited += RegistrationSubmited;
        }

        private void Init(InitReason reason)
        {
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            // Every reason except AuthDataChanged and Debug starts with a sync, which publishes
            // Pending before the waits below.
            var startWithSync = reason == InitReason.RegistrationSubmitted ||
                                reason == InitReason.ReportFilesSynced ||
                                reason == InitReason.OlympiadFinished ||
                                reason == InitReason.ReportGenerated ||
                                reason == InitReason.EmailUpdated;
            InitTask(startWithSync, _cts.Token).Forget();
        }

        private async UniTaskVoid InitTask(bool startWithSync, CancellationToken cancellationToken = default)
        {
            if (startWithSync)
            {
                Events.InvokeStateManagerSync();
            }
            // The profile Olympiad button stays hidden unless the run ends with a non-empty
            // Olympiad list and no matching id.
            Events.InvokeProfileOlympiadButtonToggle(false);
            await UniTask.WaitUntil(() => _titleData.Source != LoadSource.None, PlayerLoopTiming.Update, cancellationToken);
            await UniTask.WaitUntil(() => _dbRef.Ready, PlayerLoopTiming.Update, cancellationToken);
            await UniTask.WaitUntil(() => _timeChecker.IsTimeCorrected, PlayerLoopTiming.Update, cancellationToken);
            var olympiads = _titleData.Olympiads;
            if (!olympiads.Any())
            {
                Events.InvokeStateManagerDisable();
                return;
            }

            var currentOlympiadId = await GetCurrentOlympiadId(cancellationToken);
            var olympiadInfo =  olympiads.FirstOrDefault(olympiad => olympiad.Id == currentOlympiadId);
            if (olympiadInfo != null)
            {
                Events.InvokeStateManagerReset(olympiadInfo);
                return;
            }
	        // Olympiads exist, but none matches the resolved id (which may be null), so the button
	        // is shown and the status goes to NotStarted.
	        Events.InvokeProfileOlympiadButtonToggle(true);
            Events.InvokeStateManagerDisable();
        }

        private async UniTask<string> GetCurrentOlympiadId(CancellationToken cancellationToken = default)
        {
            var key = OlympiadSystem.UserInfoKey;
            var cloudData = await OlympiadDataSyncService.GetCloudData(key, cancellationToken);
            var localData = OlympiadDataSyncService.GetLocalData(key);
            var conflictType = OlympiadDataSyncService.GetType(cloudData, localData);

            // CloudVLocalV and CloudXLocalV take the local id, CloudVLocalX takes the cloud id,
            // and CloudXLocalX yields null.
            switch (conflictType)
            {
                case DataConflictType.CloudVLocalV:
                    return localData.OlympiadId;
                case DataConflictType.CloudVLocalX:
                    return cloudData.OlympiadId;
                case DataConflictType.CloudXLocalV:
                    return localData.OlympiadId;
                case DataConflictType.CloudXLocalX:
                    return null;
            }
            // Reached only for a value outside the four named members.
            return null;
        }

        private void RegistrationSubmited(string email, OlympiadInfo info)
        {
            Events.InvokeProfileOlympiadButtonToggle(false);
            var newUserInfo = OlympiadUserInfo.GenerateNew(email, info.Id, info.Organization, info.Cases);
            // Saved under the same key that GetCurrentOlympiadId reads locally, so the Init below
            // reads the new registration.
            OlympiadDataSyncService.SetLocalData(UserInfoKey, newUserInfo);
            Init(InitReason.RegistrationSubmitted);
        }
    }
}
