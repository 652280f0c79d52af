/*
 * Keeps a statistics file of course and scenario reports for each language and user, stored as
 * encrypted JSON on disk and mirrored to PlayFab as a title player file. AddReport reads the local
 * file, adds the new item to its task, rewrites the file and uploads it. An UpdateStatisticsSignal
 * triggers a reload into StatisticsData, which StatisticsUpdatedSignal then announces. Each auth
 * change starts a sync that uploads or downloads by comparing a PlayerPrefs timestamp with the
 * server's last-modified time. GeneratePath builds report file paths within fixed length limits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Core.Books;
using Core.PF;
using Core.Common;
using Core.Signals;
using Cysharp.Threading.Tasks;
using PlayFab;
using PlayFab.DataModels;
using Newtonsoft.Json;
using Supyrb;
using UnityEngine;

namespace Core.Statistics
{
    /// <summary>
    /// One instance listens to auth changes and the update signal for its whole lifetime, so
    /// reloads and syncs start from those events rather than from direct calls.
    /// </summary>
    public class StatisticsManager : IStatisticsDataCollector
    {
        /// <summary>
        /// Limit for a generated report path; at or above it, GeneratePath drops the sanitized case
        /// name from the path.
        /// </summary>
        private const int MaxLengthPath = 255;
        /// <summary>
        /// Case names longer than this are shortened by CutFileName before they go into a report
        /// path.
        /// </summary>
        private const int MaxLengthName = 30;

        public const string StatisticsEncryptedFilename = "Statistics.encrypted";
        public const string StatisticsFilename = "Statistics.json";
        /// <summary>
        /// Holds the server file time from the last upload or download, written in invariant
        /// culture so DateTime.Parse with the same culture can read it back.
        /// </summary>
        public const string StatisticsUpdateTimePlayerPrefKey = "StatisticsUpdateTimePlayerPrefKey";

        /// <summary>
        /// Null while a reload runs and after any failed reload; set only when reading, decrypting
        /// and parsing all succeed.
        /// </summary>
        public StatisticsData StatisticsData { get; private set; }

        private readonly PlayfabService _playfab;
        private readonly Language _language;

        /// <summary>
        /// Each source is replaced on every new request after the old one is cancelled, so a newer
        /// sync or reload stops an older one still waiting on its token.
        /// </summary>
        private CancellationTokenSource _syncCts;
        private CancellationTokenSource _updateCts;
        private readonly UpdateStatisticsSignal _updateStatisticsSignal;

        public StatisticsManager(PlayfabService playfab, Language language)
        {
            _playfab = playfab;
            _language = language;

            // Every auth change, including one that carries no auth data, goes through
            // TrySyncPlayfabStatistics.
            playfab.AuthDataChanged += TrySyncPlayfabStatistics;
            Supyrb.Signals.Get(out _updateStatisticsSignal);
            _updateStatisticsSignal.AddListener(UpdateStatistics);
        }

        public async UniTask AddReport
        (
            string id
            , string[] specializationIds
            , StatisticsData.Item data
            , bool isCourse = false
            , CancellationToken token = default
        )
        {
            // Anonymous or missing auth gives a null user id, so such reports use the folder
            // DirectoryPath derives for no user.
            var userId = _playfab.AuthData is { IsAnonymous: false } ? _playfab.AuthData.PlayFabId : null;
            var path = DirectoryPath.GetReportsPathDefaultFolder(_language.CurrentLanguage, userId);
            var statPath = DirectoryPath.GetStatisticsFolder(_language.CurrentLanguage, userId);
            statPath += StatisticsEncryptedFilename;
                
            // Get
            var stats = await GetStatsFromFile(statPath, token);
            // Any failure to read, decrypt or parse the existing file starts a fresh, empty data
            // set, so the report is still saved and the unreadable file is overwritten; stationary
            // is "1" only on desktop devices.
            if (stats.IsErr(out _, out var value))
            {
                value = new StatisticsData
                {
                    courses = new List<StatisticsData.Task>(),
                    scenarios = new List<StatisticsData.Task>(),
                    stationary = SystemInfo.deviceType == DeviceType.Desktop ? "1" : ""
                };
            }

            // Courses and scenarios are kept in separate lists. A task with the given id is
            // created on first use, and each new item is inserted at index 0, so a task's items
            // run newest first.
            if (isCourse)
            {
                var task = value.courses.FirstOrDefault(x => x.id == id);
                if (task == null)
                {
                    value.courses.Add(new StatisticsData.Task
                    {
                        id = id,
                        specializationIds = specializationIds,
                        items = new List<StatisticsData.Item>()
                    });
                }

                value.courses.FirstOrDefault(x => x.id == id)?.items.Insert(0, data);
                // The report subfolder name differs for lessons and cases; GeneratePath makes the
                // same choice.
                path += "CallarixLessonReports";
            }
            else
            {
                var task = value.scenarios.FirstOrDefault(x => x.id == id);
                if (task == null)
                {
                    value.scenarios.Add(new StatisticsData.Task
                    {
                        id = id,
                        specializationIds = specializationIds,
                        items = new List<StatisticsData.Item>()
                    });
                }

                value.scenarios.FirstOrDefault(x => x.id == id)?.items.Insert(0, data);
                path += "CallarixCaseReports";
            }

            DirectoryPath.CheckDirectory(path);
            
            // The '/' in the date and ':' in the start time become '-', e.g. a start time of
            // 10:30:00 gives 10-30-00, so pdfName holds no path or drive separators.
            var date = data.date.Replace('/', '-');
            var time = data.startTime.Replace(':', '-');

            data.pdfName = id + "_" + date + "_" + time + ".html";

            // Save
            var fileBytes = Decipher.EncryptStringToBytes_Des(JsonConvert.SerializeObject(value));
            await MightyFileHandler.WriteBytesFileAsync(statPath, fileBytes, token);

            (await _playfab.UploadTitlePlayerFile(StatisticsFilename, statPath, token))
                .Match(
                    serverDate =>
                    {
                        // The time returned by the upload is stored as the reference the next sync
                        // compares with the server's last-modified time.
                        PlayerPrefs.SetString(StatisticsUpdateTimePlayerPrefKey, serverDate.ToString(CultureInfo.InvariantCulture));
                        PlayerPrefs.Save();
                    },
                    error =>
                    {
                        // A failed upload is only logged; the stored timestamp stays as it was.
                        Debug.LogError("[StatisticsManager] Error occured while adding report (upload failed): " + error.GenerateErrorReport());
                    }
                );
        }

        /// <summary>
        /// Returns the first failure of read, decrypt or parse as the error, and catches exceptions
        /// such as malformed JSON so they come back as the error instead of being thrown.
        /// </summary>
        private static async UniTask<Res<StatisticsData>> GetStatsFromFile(string userStatFilePath, CancellationToken token)
        {
            try
            {
                var statFile = await MightyFileHandler.ReadBytesFileAsync(userStatFilePath, token);
                if (statFile.IsErr(out var error, out var value))
                {
                    return error;
                }

                if (Decipher.DecryptStringFromBytes_Des(value).IsErr(out var deCipherError, out var deciphered))
                {
                    return deCipherError;
                }

                return JsonConvert.DeserializeObject<StatisticsData>(deciphered);
            }
            catch (Exception e)
            {
                return e;
            }
        }

        private void UpdateStatistics()
        {
            // Cancelling the previous reload first stops a run that is still waiting for the
            // language or reading the file once a newer one starts.
            _updateCts?.Cancel();
            _updateCts = new CancellationTokenSource();
            UpdateStatisticsAsync(_updateCts.Token).Forget();
        }

        private async UniTask UpdateStatisticsAsync(CancellationToken token)
        {
            // Folder paths depend on the current language, so the reload waits until one is set;
            // cancelling ends the wait with an OperationCanceledException.
            await UniTask.WaitUntil(() => _language.CurrentLanguage != null, PlayerLoopTiming.Update, token);

            // Cleared before loading, so readers get null rather than data from an earlier
            // language or user while the reload runs or after it fails.
            StatisticsData = null;

            var userId = _playfab.AuthData is { IsAnonymous: false } ? _playfab.AuthData.PlayFabId : null;
            var userStatDirPath = DirectoryPath.GetStatisticsFolder(_language.CurrentLanguage, userId);
            var userStatFilePath = userStatDirPath + StatisticsEncryptedFilename;
            // A missing file is logged and leaves StatisticsData null; unlike AddReport, no empty
            // data set is created here.
            if (!File.Exists(userStatFilePath))
            {
                Debug.LogError($"[-] Error reading local statistics, file does not exist: {userStatFilePath}");
                return;
            }

            var maybeBytes = await MightyFileHandler.ReadBytesFileAsync(userStatFilePath, token);
            if (maybeBytes.IsErr(out var error, out var bytes))
            {
                Debug.LogError($"[-] Error reading local statistics, read failed: {error}");
                return;
            }

            if (Decipher.DecryptStringFromBytes_Des(bytes).IsErr(out var decipherError, out var deciphered))
            {
                Debug.LogError($"[-] Error reading local statistics, decrypt failed: {decipherError}");
                return;
            }

            try
            {
                StatisticsData = JsonConvert.DeserializeObject<StatisticsData>(deciphered);
                // Dispatched only after a successful parse; every failure path returns without
                // signalling.
                Supyrb.Signals.Get<StatisticsUpdatedSignal>().Dispatch();
            }
            catch (Exception e)
            {
                Debug.LogError($"[-] Error reading local statistics, deserialization failed: {e}");
            }
        }

        /// <summary>
        /// Builds a report path without an extension from the folder, the sanitized case name, the
        /// case id, the date and the start time. For example, the name "Angry client" with id "c7"
        /// gives .../Angry client_c7_&lt;date&gt;_&lt;time&gt;, and once that reaches 255
        /// characters the name is dropped, giving .../c7_&lt;date&gt;_&lt;time&gt;.
        /// </summary>
        public string GeneratePath(StatisticsData.Item data, bool isCourse, Case @case)
        {
            var userId = _playfab.AuthData is { IsAnonymous: false } ? _playfab.AuthData.PlayFabId : null;
            var path = DirectoryPath.GetReportsPathDefaultFolder(_language.CurrentLanguage, userId);
            path += isCourse ? "CallarixLessonReports" : "CallarixCaseReports";

            var fileName = SanitizeFilename(@case.name);

            var date = data.date.Replace('/', '-');
            var time = data.startTime.Replace(':', '-');
            var form = date + "_" + time;

            // Only names over 30 characters are cut, so CutFileName never receives a name of 30
            // characters or fewer from here.
            if (fileName.Length > MaxLengthName)
            {
                fileName = CutFileName(fileName, MaxLengthName);
            }

            var reportName = @case.id + "_" + form;
            var pathFile = path + "/" + fileName + "_" + reportName;

            DirectoryPath.CheckDirectory(path);

            // The length check covers the full string including the folder, so a long folder path
            // alone can force the shorter form.
            if (pathFile.Length < MaxLengthPath)
            {
                return pathFile;
            }

            return path + "/" + reportName;
        }

        /// <summary>
        /// Follows the same steps as the overload taking a Case, but receives the name and id
        /// directly.
        /// </summary>
        public string GeneratePath(StatisticsData.Item data, bool isCourse, string caseName, string caseId)
        {
            var userId = _playfab.AuthData is { IsAnonymous: false } ? _playfab.AuthData.PlayFabId : null;
            var path = DirectoryPath.GetReportsPathDefaultFolder(_language.CurrentLanguage, userId);
            path += isCourse ? "CallarixLessonReports" : "CallarixCaseReports";

            var fileName = SanitizeFilename(caseName);

            var date = data.date.Replace('/', '-');
            var time = data.startTime.Replace(':', '-');
            var form = date + "_" + time;

            if (fileName.Length > MaxLengthName)
            {
                fileName = CutFileName(fileName, MaxLengthName);
            }

            var reportName = caseId + "_" + form;
            var pathFile = path + "/" + fileName + "_" + reportName;

            DirectoryPath.CheckDirectory(path);

            if (pathFile.Length < MaxLengthPath)
            {
                return pathFile;
            }

            return path + "/" + reportName;
        }

        /// <summary>
        /// Shortens a name by removing a run of n = length − maxLength characters that ends one
        /// character before the first digit. For example, a 35-character name whose first digit is
        /// at index 30 gives n = 5 and start = 24, so indices 24–28 go and index 29 and the digits
        /// stay. Replace removes every copy of that run, so a repeated run shortens the name by
        /// more than n.
        /// </summary>
        private static string CutFileName(string fileName, int maxLength)
        {
            if (fileName.Length < maxLength)
            {
                return fileName;
            }

            var firstDigitIndex = 0;
            for (var i = 0; i < fileName.Length; i++)
            {
                if (Char.IsDigit(fileName[i]))
                {
                    firstDigitIndex = i;
                    break;
                }
            }

            // A name with no digit keeps the index at 0, just as one starting with a digit does;
            // both keep only the first maxLength characters.
            if (firstDigitIndex == 0)
            {
                fileName = fileName.Substring(0, maxLength);
                return fileName;
            }

            var n = fileName.Length - maxLength;
            // Mathf.Abs keeps start non-negative when the first digit comes before index n + 1.
            // For example, n = 10 with the digit at index 3 gives start 8, so the removed run then
            // lies after that digit.
            var start = Mathf.Abs(firstDigitIndex - n - 1);
            var s = fileName.Substring(start, n);

            fileName = fileName.Replace(s, "");

            return fileName;
        }

        /// <summary>
        /// Removes &lt; &gt; : " / \ | ? * and control characters, trims trailing spaces and dots
        /// and then surrounding whitespace, and returns "untitled" when nothing is left, e.g. "???"
        /// becomes "untitled".
        /// </summary>
        private static string SanitizeFilename(string name)
        {
            var result = Regex.Replace(name, @"[<>:""/\\|?*\x00-\x1F\x7F]+", string.Empty);
            result = result.Replace(":", string.Empty);
            result = result.Replace("/", string.Empty);
            result = result.TrimEnd(new [] { ' ', '.' });
            result = result.Trim();

            if (string.IsNullOrWhiteSpace(result))
            {
                return "untitled";
            }

            return result;
        }

        private void TrySyncPlayfabStatistics(Opt<PlayfabAuthData> opt)
        {
            // Any running sync is cancelled on every auth change; with no auth data the method
            // stops here without starting a new sync.
            _syncCts?.Cancel();

            if (!opt.IsSome(out var authData))
            {
                return;
            }

            _syncCts = new CancellationTokenSource();
            SyncPlayfabStatistics(authData, _syncCts.Token).Forget();
        }

        private async UniTaskVoid SyncPlayfabStatistics(PlayfabAuthData authData, CancellationToken cancellationToken)
        {
            // The local file path depends on the current language, so the sync waits until one is
            // set.
            await UniTask.WaitUntil(() => _language.CurrentLanguage != null, PlayerLoopTiming.Update, cancellationToken);

            Debug.Log("[StatisticsManager] Started sync statistics with PlayFab");

            var userId = authData is { IsAnonymous: false } ? authData.PlayFabId : null;
            var userStatPath = DirectoryPath.GetStatisticsFolder(_language.CurrentLanguage, userId) + StatisticsEncryptedFilename;
            var getMetaResult = await _playfab.GetTitlePlayerFileMeta(StatisticsFilename, cancellationToken);
            
            if (getMetaResult.IsErr(out var getMetaError, out var getMetaValue))
            {
                Debug.LogError("[StatisticsManager] Sync failed (fetching file's meta error): " + getMetaError.GenerateErrorReport());
                return;
            }

            // No meta entry means the server has no statistics file yet; the sync ends without
            // uploading the local file.
            if (!getMetaValue.IsSome(out var fileMeta))
            {
                Debug.LogError("[StatisticsManager] Sync finished, statistics file does not exist on PlayFab");
                return;
            }

            var downloadUrl = fileMeta.DownloadUrl;
            // Without a download URL the sync ends silently, with no log and no timestamp change.
            if (downloadUrl == null)
            {
                return;
            }
            var serverLastModifiedTime = fileMeta.LastModified;

            // With no stored timestamp or no local file there is nothing to compare, so the server
            // copy is downloaded and its last-modified time stored.
            if (!PlayerPrefs.HasKey(StatisticsUpdateTimePlayerPrefKey) || !File.Exists(userStatPath))
            {
                var downloadResult = await _playfab.DownloadTitlePlayerFile(downloadUrl, userStatPath, cancellationToken);
                if (downloadResult.IsErr(out var downloadError))
                {
                    Debug.LogError("[StatisticsManager] Sync failed while downloading file from PlayFab: " + downloadError.GenerateErrorReport());
                    return;
                }

                PlayerPrefs.SetString(StatisticsUpdateTimePlayerPrefKey, serverLastModifiedTime.ToString(CultureInfo.InvariantCulture));
                PlayerPrefs.Save();
                return;
            }

            var localLastModifiedTimeValue = PlayerPrefs.GetString(StatisticsUpdateTimePlayerPrefKey);
            var localLastModifiedTime = DateTime.Parse(localLastModifiedTimeValue, CultureInfo.InvariantCulture);
            // A stored time later than the server's last-modified time uploads the local file, an
            // earlier one downloads the server file, and equal times change nothing.
            var compareResult = localLastModifiedTime.CompareTo(serverLastModifiedTime);
            if (compareResult > 0)
            {
                var uploadResult = await _playfab.UploadTitlePlayerFile(StatisticsFilename, userStatPath, cancellationToken);
                if (uploadResult.IsErr(out var uploadError, out var uploadValue))
                {
                    Debug.LogError("[StatisticsManager] Sync failed while uploading file to PlayFab: " + uploadError.GenerateErrorReport());
                    return;
                }

                // The time returned by the upload becomes the new reference for the next
                // comparison.
                PlayerPrefs.SetString(StatisticsUpdateTimePlayerPrefKey, uploadValue.ToString(CultureInfo.InvariantCulture));
                PlayerPrefs.Save();
            }
            else if (compareResult < 0)
            {
                var downloadResult = await _playfab.DownloadTitlePlayerFile(downloadUrl, userStatPath, cancellationToken);
                if (downloadResult.IsErr(out var downloadError))
                {
                    Debug.LogError("[StatisticsManager] Sync failed while fetching file's meta data from PlayFab: " + downloadError.GenerateErrorReport());
                    return;
                }

                // After a download, the server's last-modified time becomes the new reference for
                // the next comparison.
                PlayerPrefs.SetString(StatisticsUpdateTimePlayerPrefKey, serverLastModifiedTime.ToString(CultureInfo.InvariantCulture));
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Runs only when the garbage collector finalizes the instance; it stops any running sync
        /// or reload and detaches the update listener.
        /// </summary>
        ~StatisticsManager()
        {
            _syncCts?.Cancel();
            _updateCts?.Cancel();
            
            _updateStatisticsSignal?.RemoveListener(UpdateStatistics);
        }
    }
}
