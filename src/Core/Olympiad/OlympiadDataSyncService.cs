/*
 * Keeps one participant's olympiad record in step between PlayerPrefs under the key "olympiad" and
 * PlayFab user data, uploads finished scenario reports, and pushes the record to the portal. The
 * constructor subscribes to email changes, state-change signals and report-generated signals.
 * State and email handlers share _cts, so each new run cancels the one before it. SyncData decides
 * which copy wins by the local dirty flag; SyncScenarioReportFiles then uploads reports that lack
 * a remote path, and OnReportUploaded writes each returned URL into the local copy and marks it
 * dirty. SyncPortal sends the final record, and CleanAll erases both copies and the report files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Core.Api.Olympiad;
using Core.Books;
using Core.Common;
using Core.PF;
using Core.PF.Util;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using PlayFab;
using PlayFab.ClientModels;
using Supyrb;
using UnityEngine;

namespace Core.Olympiad
{
    public class OlympiadDataSyncService
    {
		/// <summary>
		/// Only the presence of this PlayerPrefs key is checked; the stored value is never read.
		/// </summary>
		private const string UserCompletedAllOlympiadScenariosKey = "olympiad_completed_all_scenarios";
 
        /// <summary>
        /// One source shared by the state and email handlers: starting a new run cancels the
        /// previous one at its next cancellable await. OnReportGenerated cancels it without
        /// creating a replacement.
        /// </summary>
        private CancellationTokenSource _cts;
        private readonly OlympiadEvents _events;
        private readonly PlayfabService _playfab;
        private readonly OlympiadStateChangedSignal _olympiadStateChangedSignal;
        private readonly OlympiadReportGenerateSignal _olympiadReportGenerateSignal;

        /// <summary>
        /// Maps which copies exist to a conflict case, e.g. cloud present and local null gives
        /// CloudVLocalX.
        /// </summary>
        public static DataConflictType GetType(OlympiadUserInfo cloud, OlympiadUserInfo local)
        {
            return cloud != null
                ? local != null
                    ? DataConflictType.CloudVLocalV
                    : DataConflictType.CloudVLocalX
                : local != null
                    ? DataConflictType.CloudXLocalV
                    : DataConflictType.CloudXLocalX;
        }

        /// <summary>
        /// Registers the handlers; the finalizer removes the two signal listeners added here.
        /// </summary>
        public OlympiadDataSyncService(PlayfabService playfab, OlympiadEvents events)
        {
            _playfab = playfab;
            _events = events;

            _events.EmailChanged += OnEmailChanged;
            Supyrb.Signals.Get(out _olympiadStateChangedSignal);
            _olympiadStateChangedSignal.AddListener(OnStateChanged);
            Supyrb.Signals.Get(out _olympiadReportGenerateSignal);
            _olympiadReportGenerateSignal.AddListener(OnReportGenerated);
        }

        /// <summary>
        /// Writes the record as JSON to persistentDataPath/olympiad.json, uploads that file under
        /// the olympiad id with no email, deletes it, then calls the portal sync. Returns early
        /// without uploading or syncing when no PlayFab auth data exists.
        /// </summary>
        private async UniTask SyncPortal(OlympiadUserInfo info, CancellationToken cancellationToken = default)
        {
            // save locally
            var json = JsonConvert.SerializeObject(info);
            var olympiadId = info.OlympiadId;
            var fileName = "olympiad.json";
            var localPath = Application.persistentDataPath + "/" + fileName;
            await MightyFileHandler.WriteTextFileAsync(localPath, json, cancellationToken);

            // Sync Files
            if (_playfab.AuthData == null)
            {
                Debug.LogError("[OlympiadDataSyncService] SyncPortal not authenticated");
                return;
            }

            var playFabId = _playfab.AuthData.PlayFabId;

            await OlympiadFileManager.UploadFile(
                _playfab.GetApiAccess(), playFabId, localPath, olympiadId, null, cancellationToken);

            // Only the temporary file is removed; the record itself stays in PlayerPrefs.
            File.Delete(localPath);

            // Retries every 5 seconds until the sync succeeds; a cancelled token ends the loop by
            // throwing out of UniTask.Delay.
            while (true)
            {
                var response = await OlympiadSync.Sync(_playfab.GetApiAccess(), info, cancellationToken);

                // Unwrap
                var err = response.IsErr(out var error);
                if (!err) break;

                Debug.LogError("[OlympiadDataSyncService] SyncPortal error: " + error.Message);
                await UniTask.Delay(TimeSpan.FromSeconds(5), false, PlayerLoopTiming.Update, cancellationToken);
            }
        }

        /// <summary>
        /// Fire-and-forget: errors and cancellation in HandleStateChange are not observed here.
        /// </summary>
        private void OnStateChanged(OlympiadStateChangedSignal.Status status)
        {
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            HandleStateChange(status, _cts.Token).Forget();
        }

        private async UniTaskVoid HandleStateChange(OlympiadStateChangedSignal.Status status,
            CancellationToken token = default)
        {
            // Listeners see a null scenario list until the Running branch publishes a fresh one.
            AvailableScenariosChanged(null);

            switch (status)
            {
                case OlympiadStateChangedSignal.Status.Started:
                    await SyncData(token);
                    break;
                // Syncs, publishes the available scenarios, and uploads any completed reports
                // still missing a remote path.
                case OlympiadStateChangedSignal.Status.Running:
                    // get data to check if there are new scenarios that are complete but have ReportRemotePath empty
                    var cloud = await SyncData(token);
                    AvailableScenariosChanged(cloud?.GetAvailableScenarios());
                    var syncReportFiles = await SyncScenarioReportFiles(cloud, token);
                    // Read again from PlayerPrefs because OnReportUploaded stored the new remote
                    // paths there, not in the cloud object.
                    var local = GetLocalData("olympiad");
                    
                    // New report URLs go to the portal; otherwise, if every scenario is complete,
                    // the ending is announced as premature and the main panel detached. All
                    // returns true on an empty scenario dictionary, so a record with no scenarios
                    // also takes that branch.
                    if (syncReportFiles)
                    {
                        await SyncPortal(local, token);
                        _events.InvokeOlympiadSystemInit(InitReason.ReportFilesSynced);
                    }
                    else if (local != null && local.ScenariosInfo.Values.All(info => info.Completed))
                    {
                        TryAnnounceOlympiadEnding(premature: true);
                        _events.InvokeDetachMainPanel();
                    }

                    break;
                // If any pending report was uploaded, the updated record goes to the portal; if
                // none was, CleanAll wipes the cloud and local data. Either way the system is
                // re-initialised with OlympiadFinished.
                case OlympiadStateChangedSignal.Status.Finishing:
                    var dataFinishing = await SyncData(token);
                    var reportFilesSyncedFinishing = await SyncScenarioReportFiles(dataFinishing, token);
                    if (reportFilesSyncedFinishing)
                    {
                        var localWithReportFilesAndFinishedEmail = GetLocalData("olympiad");
                        await SyncPortal(localWithReportFilesAndFinishedEmail, token);
                    }
                    else
                    {
                        await CleanAll(token);
                    }
                    _events.InvokeOlympiadSystemInit(InitReason.OlympiadFinished);
                    break;
            }
        }

        /// <summary>
        /// Resolution rules: local only, upload it; cloud only, adopt it; both present, a dirty
        /// local copy is uploaded, otherwise the cloud copy overwrites local. Clean() clears the
        /// dirty flag before storing, so the next sync does not upload again. Returns the winning
        /// copy, or null when neither exists. Example: after OnReportUploaded marks local dirty,
        /// the next call uploads local over cloud.
        /// </summary>
        private async UniTask<OlympiadUserInfo> SyncData(CancellationToken token = default)
        {
            var key = "olympiad";

            var cloudData = await GetCloudData(key, token);
            var localInfo = GetLocalData(key);

            var type = GetType(cloudData, localInfo);
            switch (type)
            {
                case DataConflictType.CloudXLocalV:
                {
                    await SetCloudData(key, localInfo, token);
                    localInfo.Clean();
                    SetLocalData(key, localInfo);
                    UserInfoChanged(localInfo);
                    return localInfo;
                }
                case DataConflictType.CloudVLocalX:
                {
                    cloudData.Clean();
                    SetLocalData(key, cloudData);
                    UserInfoChanged(cloudData);
                    return cloudData;
                }
                case DataConflictType.CloudVLocalV:
                {
                    if (localInfo.IsDirty)
                    {
                        await SetCloudData(key, localInfo, token);
                        localInfo.Clean();
                        SetLocalData(key, localInfo);
                        UserInfoChanged(localInfo);
                        return localInfo;
                    }

                    cloudData.Clean();
                    SetLocalData(key, cloudData);
                    UserInfoChanged(cloudData);
                    return cloudData;
                }
                case DataConflictType.CloudXLocalX:
                default:
                    Debug.LogError("OlympiadUserInfo not found");
                    return null;
            }
        }

        /// <summary>
        /// Returns false for null info or when no completed scenario has an empty ReportRemotePath;
        /// otherwise true only if at least one upload's URL was recorded locally.
        /// </summary>
        private async UniTask<bool> SyncScenarioReportFiles(OlympiadUserInfo info, CancellationToken cancellationToken = default)
        {
            if (info == null) return false;

            var scenariosWithReports = info.ScenariosInfo
	            .Where(kvp => kvp.Value.Completed && string.IsNullOrEmpty(kvp.Value.ReportRemotePath))
	            .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

	        if (!scenariosWithReports.Any()) return false;

	        var anyChanges = false;
	        foreach (var (scenarioId, scenarioInfo) in scenariosWithReports)
	        {
		        // A failure to delete the HTML copy is logged and the upload still proceeds.
		        var plainPathNoExtension = scenarioInfo.ReportLocalPathNoExtension;

		        // delete locally stored html, to save space and don't allow players to modify it between writing and encrypting
		        try
		        {
			        var htmlPath = plainPathNoExtension + ".html";
			        if (File.Exists(htmlPath))
			        {
				        File.Delete(htmlPath);
			        }
		        }
		        catch (Exception e)
		        {
			        Debug.LogError(e);
		        }

		        var plainPath = OlympiadFileManager.GetDecryptedFilePath(plainPathNoExtension);
		        // Skipped scenarios keep an empty remote path, so a later sync picks them up
		        // again.
		        if (plainPath == null || _playfab.AuthData == null) continue;

		        var signedUrl = await OlympiadFileManager.UploadFile(
			        _playfab.GetApiAccess(), _playfab.AuthData.PlayFabId, plainPath, info.OlympiadId, info.ParticipantEmail, cancellationToken);

		        // Updates the PlayerPrefs copy, not the info object passed in.
		        var success = OnReportUploaded(scenarioId, signedUrl);

		        // encrypt again
		        OlympiadFileManager.EncryptFile(plainPath);

		        // The file is re-encrypted whether or not the URL was recorded.
		        if (success) anyChanges = true;
	        }

	        return anyChanges;
        }
        
        /// <summary>
        /// Records the scenario as completed with an empty remote path, so the next
        /// SyncScenarioReportFiles selects it; Dirty() makes the next SyncData upload local over
        /// cloud. An existing entry for the same scenario id is replaced.
        /// </summary>
        private void OnReportGenerated(string scenarioId, int score, string localPathNoExtension)
        {
            _events.InvokeAvailableScenariosChange(null);
            _cts?.Cancel();
            var local = GetLocalData("olympiad");
            if (local == null)
            {
                Debug.LogError("[OlympiadDataSyncService] Local data is null OnReportGenerated");
                return;
            }

            local.ScenariosInfo[scenarioId] = new OlympiadUserInfo.ScenarioInfo
            {
                Completed = true,
                Score = score,
                ReportLocalPathNoExtension = localPathNoExtension,
                ReportRemotePath = string.Empty
            };

            // make encrypted to be uploaded in next sync
            OlympiadFileManager.GetEncryptedFilePath(localPathNoExtension);
            
            local.Dirty();
            SetLocalData("olympiad", local);
            _events.InvokeOlympiadSystemInit(InitReason.ReportGenerated);
        }

        /// <summary>
        /// Returns false when there is no local record or no entry for the scenario; otherwise
        /// stores the URL, marks the record dirty and saves it.
        /// </summary>
        private bool OnReportUploaded(string scenarioId, string remotePath)
        {
            var local = GetLocalData("olympiad");
            if (local == null)
            {
                Debug.LogError("[-] OLYMPIAD: Error, no local data! (SetScenarioData)");
                return false;
            }

            local.ScenariosInfo.TryGetValue(scenarioId, out var scenarioInfo);
            if (scenarioInfo == null)
            {
                Debug.LogError("[-] OLYMPIAD: Error, no scenario info " + scenarioId + "! (SetScenarioData)");
                return false;
            }

            scenarioInfo.ReportRemotePath = remotePath;
            local.Dirty();
            SetLocalData("olympiad", local);
            return true;
        }

        /// <summary>
        /// Order: announce the ending (only if not already announced), remove the cloud key
        /// (retried until success), delete local data and report files, then clear the announcement
        /// flag so a later TryAnnounceOlympiadEnding can show its message again.
        /// </summary>
        public async UniTask CleanAll(CancellationToken cancellationToken = default)
        {
            TryAnnounceOlympiadEnding(false);
            await RemoveCloudData("olympiad", cancellationToken);
            RemoveLocalData("olympiad");
            ClearAnnouncedFlag();
        }

        /// <summary>
        /// Shares _cts with the state handler, so an email change cancels a state sync in progress
        /// and the reverse.
        /// </summary>
        private void OnEmailChanged(string email)
        {
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            UpdateEmail("olympiad", email, _cts.Token).Forget();
        }

        /// <summary>
        /// The email is written locally and marked dirty, but not uploaded here; the next SyncData
        /// sends it to the cloud. When the cloud alone exists, or the local copy is clean, the cloud
        /// copy becomes the local one.
        /// </summary>
        private async UniTaskVoid UpdateEmail(string key, string email, CancellationToken token = default)
        {
            var cloudData = await GetCloudData(key, token);
            var localInfo = GetLocalData(key);

            var type = GetType(cloudData, localInfo);
            switch (type)
            {
                // A dirty local copy keeps its changes and takes the email; a clean one falls
                // through to the next case, where the cloud copy replaces it. Example: both exist
                // and local is clean, so the cloud copy with the new email is written to
                // PlayerPrefs and marked dirty.
                case DataConflictType.CloudVLocalV when localInfo.IsDirty:
                case DataConflictType.CloudXLocalV:
                {
                    localInfo.ParticipantEmail = email;
                    localInfo.Dirty();
                    SetLocalData(key, localInfo);
                    UserInfoChanged(localInfo);
                    break;
                }
                case DataConflictType.CloudVLocalV:
                case DataConflictType.CloudVLocalX:
                {
                    cloudData.ParticipantEmail = email;
                    cloudData.Dirty();
                    SetLocalData(key, cloudData);
                    UserInfoChanged(cloudData);
                    break;
                }
                case DataConflictType.CloudXLocalX:
                    Debug.LogError("OlympiadUserInfo not found");
                    UserInfoChanged(null);
                    break;
            }
            // Raised in every case, including when no record exists.
            _events.InvokeOlympiadSystemInit(InitReason.EmailUpdated);
        }

        /// <summary>
        /// Returns null when the key is missing, its value is empty, or the JSON fails to parse;
        /// SyncData then treats the cloud copy as absent and uploads the local one. Network errors
        /// dispatch ExceptionInNetworkModulesSignal on each attempt and retry every 5 seconds until
        /// cancelled.
        /// </summary>
        public static async UniTask<OlympiadUserInfo> GetCloudData(string key, CancellationToken token = default)
        {
            while (true)
            {
                var result = await PlayfabAdapter.A<GetUserDataRequest, GetUserDataResult>(new GetUserDataRequest
                {
                    Keys = new List<string> { key }
                }, PlayFabClientAPI.GetUserData, token);

                // Unwrap
                var err = result.IsErr(out var error, out var dataResult);
                if (!err)
                {
                    var data = dataResult.Data;

                    if (data?.ContainsKey(key) == true)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(data[key]?.Value))
                            {
                                return JsonConvert.DeserializeObject<OlympiadUserInfo>(data[key].Value);
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(e);
                        }
                    }

                    return null;
                }

                Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>().Dispatch
                (nameof(OlympiadDataSyncService),
                    new System.Net.WebException("[OlympiadDataSyncService] GetCloudData PlayfabService error " + error.Error + ", " + error.ErrorMessage));
                Debug.Log($"<color=#FF0000>Olympiad getcloud data error: </color>{error}");

                await UniTask.Delay(TimeSpan.FromSeconds(5), false, PlayerLoopTiming.Update, token);
            }
        }

        /// <summary>
        /// Retries forever on failure, every 5 seconds, until cancelled. The record, with the
        /// participant's email, is stored with private permission: only its owner reads it.
        /// </summary>
        private static async UniTask SetCloudData(string key, OlympiadUserInfo data,
            CancellationToken token = default)
        {
            while (true)
            {
                var result = await PlayfabAdapter.A<UpdateUserDataRequest, UpdateUserDataResult>(new UpdateUserDataRequest
                {
                    Data = new Dictionary<string, string>
                    {
                        [key] = JsonConvert.SerializeObject(data)
                    },
                    Permission = UserDataPermission.Private
                }, PlayFabClientAPI.UpdateUserData, token);

                // Unwrap
                var err = result.IsErr(out var error);
                if (!err) break;

                Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>().Dispatch
                (nameof(OlympiadDataSyncService),
                    new System.Net.WebException("[OlympiadDataSyncService] SetCloudData PlayfabService error " + error.Error + ", " + error.ErrorMessage));
                Debug.LogError(error.GenerateErrorReport());

                await UniTask.Delay(TimeSpan.FromSeconds(5), false, PlayerLoopTiming.Update, token);
            }
        }

        /// <summary>
        /// KeysToRemove deletes the key from PlayFab user data; failures retry every 5 seconds like
        /// SetCloudData.
        /// </summary>
        private static async UniTask RemoveCloudData(string key, CancellationToken token = default)
        {
            while (true)
            {
                var result = await PlayfabAdapter.A<UpdateUserDataRequest, UpdateUserDataResult>(new UpdateUserDataRequest
                {
                    KeysToRemove = new List<string> { key }
                }, PlayFabClientAPI.UpdateUserData, token);

                // Unwrap
                var err = result.IsErr(out var error);
                if (!err) break;

                Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>().Dispatch
                (nameof(OlympiadDataSyncService),
                    new System.Net.WebException("[OlympiadDataSyncService] RemoveCloudData PlayfabService error " + error.Error + ", " + error.ErrorMessage));
                Debug.LogError(error.GenerateErrorReport());

                await UniTask.Delay(TimeSpan.FromSeconds(5), false, PlayerLoopTiming.Update, token);
            }
        }

        /// <summary>
        /// Falls back to the default when there is no local record or its email is null.
        /// </summary>
        public static string GetUserName(string defaultUserName)
        {
            var local = GetLocalData("olympiad");
            return local?.ParticipantEmail ?? defaultUserName;
        }

        /// <summary>
        /// Returns null for a missing key, an empty string, or JSON that fails to deserialize (the
        /// error is logged).
        /// </summary>
        public static OlympiadUserInfo GetLocalData(string key)
        {
            if (!PlayerPrefs.HasKey(key)) return null;

            var data = PlayerPrefs.GetString(key);

            if (string.IsNullOrEmpty(data)) return null;

            try
            {
                return JsonConvert.DeserializeObject<OlympiadUserInfo>(data);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return null;
            }
        }

        public static void SetLocalData(string key, OlympiadUserInfo data)
        {
            var serialized = JsonConvert.SerializeObject(data);
            PlayerPrefs.SetString(key, serialized);
        }

        /// <summary>
        /// The record is read before its key is deleted because the report file paths come from it.
        /// Each scenario's .html and .encrypted files are deleted in their own try, so one failure
        /// does not stop the rest.
        /// </summary>
        private static void RemoveLocalData(string key)
        {
            if (!PlayerPrefs.HasKey(key)) return;

            var olympiadInfo = GetLocalData(key);
            
            PlayerPrefs.DeleteKey(key);

            // delete html files
            olympiadInfo?.ScenariosInfo.Values.ForEach(scenarioInfo =>
            {
	            try
	            {
		            var htmlPath = scenarioInfo.ReportLocalPathNoExtension + ".html";
		            if (File.Exists(htmlPath))
		            {
			            File.Delete(htmlPath);
		            }
		            
		            var encryptedPath = scenarioInfo.ReportLocalPathNoExtension + ".encrypted";
		            if (File.Exists(encryptedPath))
		            {
			            File.Delete(encryptedPath);
		            }
	            }
	            catch (Exception e)
	            {
		            Debug.LogError(e);
	            }
            });
        }

        private void AvailableScenariosChanged(List<string> scenarios)
        {
            _events.InvokeAvailableScenariosChange(scenarios);
        }

        private void UserInfoChanged(OlympiadUserInfo userInfo)
        {
            _events.InvokeUserInfoChange(userInfo);
        }
        
		/// <summary>
		/// Shows the warning only while the flag key is absent and saves PlayerPrefs at once so the
		/// flag persists. premature selects one of two text ids.
		/// </summary>
		private void TryAnnounceOlympiadEnding(bool premature)
		{
			if (!PlayerPrefs.HasKey(UserCompletedAllOlympiadScenariosKey))
			{
				PlayerPrefs.SetInt(UserCompletedAllOlympiadScenariosKey, 1); // We want it to be true, but PlayerPrefs doesn't offer booleans, so we use int
				PlayerPrefs.Save();
				int lastTextId = premature ? 412 : 415;
				Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(TextData.Get(lastTextId)));
			}
		}

		/// <summary>
		/// Saves immediately so the cleared flag persists as well.
		/// </summary>
		private void ClearAnnouncedFlag()
		{
			PlayerPrefs.DeleteKey(UserCompletedAllOlympiadScenariosKey);
			PlayerPrefs.Save();
		}

        /// <summary>
        /// Removes the two signal listeners added in the constructor.
        /// </summary>
        ~OlympiadDataSyncService()
        {
            _olympiadStateChangedSignal.RemoveListener(OnStateChanged);
            _olympiadReportGenerateSignal.RemoveListener(OnReportGenerated);
        }
    }
}
