/*
 * Moves or merges a guest's local encrypted statistics file into a signed-in PlayFab player's
 * data. Both flows build their paths from the current language's statistics folder: the guest
 * (anon) path has no player id, and the user path includes one. After registration, the anon file
 * is moved onto the user path and uploaded, and the server upload time is saved in PlayerPrefs.
 * After login, the anon file is read, decrypted and parsed, and the server file's metadata is
 * checked. The anon file is then either moved onto the user path, or the server file is
 * downloaded, merged with it, re-encrypted, written and uploaded. Most failures are logged and end
 * the flow early.
 */
using System.Collections.Generic;

using Core.Common;
using Core.PF;

using Cysharp.Threading.Tasks;

using JetBrains.Annotations;

using Newtonsoft.Json;

using PlayFab.DataModels;
using System;
using System.Globalization;
using System.IO;
using System.Linq;

using UnityEngine;

namespace Core.Statistics
{
    public static class StatisticsResolver
    {
        /// <summary>
        /// Handles moving stats from guest account to newly registered one
        /// </summary>
        /// <param name="playfab">Playfab</param>
        /// <param name="language">Language</param>
        /// <param name="registeredUserPlayfabId">Id of the current user playfab account (after registration)</param>
        [Pure]
        public static async UniTaskVoid MoveAfterRegistration(PlayfabService playfab, Language language, string registeredUserPlayfabId)
        {
            Debug.Log("[StatisticsResolver] Starting to move data from anon user to registered");
            // Both paths end in the same file name, so moving the file only changes the folder
            // from the guest one to the player-specific one.
            var anonStatFilePath = DirectoryPath.GetStatisticsFolder(language.CurrentLanguage) + "Statistics.encrypted";
            var userStatFilePath = DirectoryPath.GetStatisticsFolder(language.CurrentLanguage, registeredUserPlayfabId) + "Statistics.encrypted";

            // The move runs synchronously before the upload, so the upload reads the moved file;
            // if no anon file exists, nothing moves.
            ReplaceUserDataWithAnon(anonStatFilePath, userStatFilePath);

            var uploadResult = await playfab.UploadTitlePlayerFile("Statistics.json", userStatFilePath);
            uploadResult.Match(uploadServerDate =>
            {
                // The server date is formatted with the invariant culture, so the stored string
                // does not depend on the device locale.
                PlayerPrefs.SetString(
                    "StatisticsUpdateTimePlayerPrefKey",
                    uploadServerDate.ToString(CultureInfo.InvariantCulture));
                // Unity writes PlayerPrefs to disk at this point instead of waiting for
                // application quit.
                PlayerPrefs.Save();
                Debug.Log($"[StatisticsResolver] Data moving finished");
            }, uploadError =>
            {
                Debug.LogError($"[StatisticsResolver] Upload after data move failed: {uploadError.GenerateErrorReport()}");
            });
        }

        /// <summary>
        /// Checks only for a local guest file in the current language's folder; it does not check
        /// the server.
        /// </summary>
        public static bool DoesAnonDataExist(Language language)
        {
            var anonStatFilePath = DirectoryPath.GetStatisticsFolder(language.CurrentLanguage) + "Statistics.encrypted";
            return File.Exists(anonStatFilePath);
        }

        /// <summary>
        /// Handles merging anon stats and logged in account ones (if the guest had any stats, and the user have registered yet, meaning they have)
        /// </summary>
        /// <param name="playfab">Playfab</param>
        /// <param name="language">Language</param>
        /// <param name="loggedInUserPlayfabId">Playfab id of the logged in user</param>
        [Pure]
        public static async UniTaskVoid MergeAfterLogin(PlayfabService playfab, Language language, string loggedInUserPlayfabId)
        {
            Debug.Log("[StatisticsResolver] Starting to merge anon & logged in user data");

            var anonStatFilePath = DirectoryPath.GetStatisticsFolder(language.CurrentLanguage) + "Statistics.encrypted";
            // A merge needs guest data; without it the method logs and stops, leaving the user's
            // local and server files as they are.
            if (!File.Exists(anonStatFilePath))
            {
                Debug.LogError("[StatisticsResolver] Anon stat file does not exist");
                return;
            }

            var readAnonBytesResult = await MightyFileHandler.ReadBytesFileAsync(anonStatFilePath);
            if (readAnonBytesResult.IsErr(out var ioError, out var anonStatFileBytes))
            {
                Debug.LogError($"[StatisticsResolver] Failed reading anon stat file: {ioError}");
                return;
            }

            // Decryption returns a result rather than throwing; an error ends the merge before
            // anything is changed.
            if (Decipher.DecryptStringFromBytes_Des(anonStatFileBytes).IsErr(out var decryptionError, out var anonStatFileJson))
            {
                Debug.LogError($"[StatisticsResolver] Failed decrypt anon stat file: {decryptionError}");
                return;
            }

            StatisticsData anonStatFile;
            try
            {
                anonStatFile = JsonConvert.DeserializeObject<StatisticsData>(anonStatFileJson);
            }
            catch (Exception e)
            {
                Debug.LogError($"[StatisticsResolver] Failed to parse anon stat file: {e}");
                return;
            }

            // The result is either a PlayFab error or an optional: an empty optional means the
            // server has no file under this name for the player.
            var loggedInUserStatFileMetadataResult = await playfab.GetTitlePlayerFileMeta("Statistics.json");
            if (loggedInUserStatFileMetadataResult.IsErr(out var playfabError, out var loggedInUserStatFileMetaOpt))
            {
                Debug.LogError($"[StatisticsResolver] Failed to load user stat file meta data: {playfabError.GenerateErrorReport()}");
                return;
            }

            var loggedInUserStatFilePath = DirectoryPath.GetStatisticsFolder(language.CurrentLanguage, loggedInUserPlayfabId) + "Statistics.encrypted";
            // No server file: the anon file replaces any local user file, and nothing is uploaded
            // in this branch.
            if (!loggedInUserStatFileMetaOpt.IsSome(out var loggedInUserStatFileMeta))
            {
                // Looks like logged in user don't have the stats yet
                ReplaceUserDataWithAnon(anonStatFilePath, loggedInUserStatFilePath);
                Debug.Log("[StatisticsResolver] Merge finished (anon stat moved)");
                return;
            }

            if (loggedInUserStatFileMeta.DownloadUrl == null)
            {
                // The file has no download url, so there is nothing to merge with
                ReplaceUserDataWithAnon(anonStatFilePath, loggedInUserStatFilePath);
                Debug.Log("[StatisticsResolver] Merge finished (anon stat moved)");
                return;
            }

            // The server copy is saved to the local user path, so the reads below work on that
            // downloaded file.
            var downloadUserFileResult = await playfab.DownloadTitlePlayerFile(loggedInUserStatFileMeta.DownloadUrl, loggedInUserStatFilePath);
            if (downloadUserFileResult.IsErr(out playfabError))
            {
                Debug.LogError($"[StatisticsResolver] Failed to download user stat file: {playfabError.GenerateErrorReport()}");
                return;
            }

            var readLoggedInBytesResult = await MightyFileHandler.ReadBytesFileAsync(loggedInUserStatFilePath);
            if (readLoggedInBytesResult.IsErr(out ioError, out var userStatFileBytes))
            {
                Debug.LogError($"[StatisticsResolver] Failed to read user stat file: {ioError}");
                return;
            }

            if (Decipher.DecryptStringFromBytes_Des(userStatFileBytes).IsErr(out decryptionError, out var userStatFileJson))
            {
                Debug.LogError($"[StatisticsResolver] Failed to decrypt user stat file: {decryptionError}");
                return;
            }

            StatisticsData userStatFile;
            try
            {
                userStatFile = JsonConvert.DeserializeObject<StatisticsData>(userStatFileJson);
            }
            catch (Exception e)
            {
                Debug.LogError($"[StatisticsResolver] Failed to parse user stat file: {e}");
                return;
            }

            // Unwrap on the write and upload results lets a failure surface as an exception, which
            // the catch below logs.
            try
            {
                // The user data is the merge target, so its tasks are kept and extended, and tasks
                // that only the guest has are appended.
                MergeTasks(userStatFile.scenarios, anonStatFile.scenarios);
                MergeTasks(userStatFile.courses, anonStatFile.courses);

                // The merged data is serialized, encrypted and written locally before the upload,
                // because the upload reads from that same path.
                var encryptedMergedUserFile = Decipher.EncryptStringToBytes_Des(JsonConvert.SerializeObject(userStatFile));
                (await MightyFileHandler.WriteBytesFileAsync(
                        loggedInUserStatFilePath,
                        encryptedMergedUserFile))
                    .Unwrap();

                (await playfab.UploadTitlePlayerFile("Statistics.json", loggedInUserStatFilePath)).Unwrap();
            }
            catch (Exception e)
            {
                Debug.LogError($"[StatisticsResolver] Merge failed: {e}");
                return;
            }

            Debug.Log("[StatisticsResolver] Merge finished (full merge)");
        }

        /// <summary>
        /// Does nothing if the anon file is missing. Any existing user file is deleted first
        /// because File.Move fails when the destination already exists. After the move, the anon
        /// file no longer exists at its old path.
        /// </summary>
        private static void ReplaceUserDataWithAnon(string anonStatFilePath, string userStatFilePath)
        {
            if (!File.Exists(anonStatFilePath)) return;

            if (File.Exists(userStatFilePath))
            {
                File.Delete(userStatFilePath);
            }

            File.Move(anonStatFilePath, userStatFilePath);
        }

        /// <summary>
        /// Matches each source task to the first target task with the same id. For a match, the
        /// item lists are combined with the source items first, then grouped by date + startTime,
        /// keeping the first item of each group. GroupBy keeps the order in which keys first
        /// appear, so for anon keys A, B and user keys B, C the result is anon A, anon B, user C.
        /// Unmatched source tasks are added to the target as they are.
        /// </summary>
        private static void MergeTasks(
            ICollection<StatisticsData.Task> target,
            List<StatisticsData.Task> source)
        {
            foreach (var scenario in source)
            {
                var targetTask = target.FirstOrDefault(x =>
                    x.id == scenario.id);
                if (targetTask != null)
                {
                    // Putting the source items first makes the guest item win when both lists hold
                    // the same date + startTime key.
                    var newItems = new List<StatisticsData.Item>(scenario.items);
                    newItems.AddRange(new List<StatisticsData.Item>(targetTask.items));

                    targetTask.items =
                        newItems.GroupBy(x => x.date + x.startTime)
                            .Select(y => y.First())
                            .ToList();
                }
                else
                {
                    target.Add(scenario);
                }
            }
        }
    }
}
