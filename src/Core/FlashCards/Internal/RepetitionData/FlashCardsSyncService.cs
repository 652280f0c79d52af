/*
 * Keeps a per-user, per-language file of flash card repetition data on disk as DES-encrypted JSON,
 * and keeps it in step with a PlayFab title player file. LoadData and SaveData both go through
 * SyncFiles, which gets the user id and calls SyncLocalAndPlayfabData. That method fetches the
 * remote file, merges it with the local one through FlashCardsResolver, rewrites the local file
 * and uploads it. Sync failures are only logged: LoadData then reads whatever local file exists,
 * and SaveData has already written its data locally before syncing. Local load and save build
 * paths from the last logged-in id, while sync uses the id from the service's AuthData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Core.Common;
using Core.PF;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using PlayFab.DataModels;
using UnityEngine;

namespace Core.FlashCards.Internal.RepetitionData
{
    public static class FlashCardsSyncService
    {
        public const string UpdateTimePlayerPrefKey = "FlashCardsUpdateTimePlayerPrefKey";
        /// <summary>
        /// Remote file name used for both the metadata lookup and the upload.
        /// </summary>
        public const string Filename = "FlashCards.json";
        /// <summary>
        /// Local file name inside the per-user folder; SaveLocalData also adds ".cpy" to it for its
        /// temporary copy.
        /// </summary>
        public const string EncryptedFilename = "FlashCards.encrypted";

        /// <summary>
        /// 1. Sync local flash cards data with remote data
        ///    a. If syncing fails, use saved local data
        ///    b. If there is no remote data, upload local data to remote
        ///    c. Otherwise merge remote and local data, save it locally and upload it to remote
        ///    d. If there is no local data, merge remote data with empty data
        /// 2. Sync flash cards data every time data is saved
        /// </summary>
        public static async UniTask<FlashCardsRepetitionData> LoadData(
            PlayfabService playfabService,
            LanguageModel language,
            List<int> inactiveFlashCardsQuestionIds,
            CancellationToken cancellationToken = default)
        {
            // Sync runs before the local read, so when it succeeds LoadLocalData reads the freshly
            // merged file.
            var syncFilesResult = await SyncFiles(playfabService, language, cancellationToken);
            // A failed sync does not stop the load; the code falls through to whatever local file
            // is already there.
            if (syncFilesResult.IsErr(out var syncError))
            {
                Debug.LogError($"[{nameof(FlashCardsSyncService)}] LoadData failed to sync data(falling back...): {syncError}");
            }

            var data = await LoadLocalData(language, inactiveFlashCardsQuestionIds, cancellationToken);

            return data;
        }

        public static async UniTask SaveData(
            PlayfabService playfabService,
            FlashCardsRepetitionData repetitionData,
            LanguageModel language,
            CancellationToken cancellationToken = default)
        {
            // Local write comes first so the following sync merges the new data with remote.
            // SaveLocalData only logs its own failures, so the sync still runs, against the
            // previous file in that case.
            SaveLocalData(repetitionData, language);
            var syncFilesResult = await SyncFiles(playfabService, language, cancellationToken);
            if (syncFilesResult.IsErr(out var syncError))
            {
                Debug.LogError($"[{nameof(FlashCardsSyncService)}] LoadData failed to sync data(falling back...): {syncError}");
            }
        }

        static async UniTask<Res> SyncFiles(
            PlayfabService playfabService, LanguageModel language, CancellationToken cancellationToken)
        {
            // Without an authenticated service this returns an error before any network or file
            // access.
            if (ExtractUserId(playfabService).IsErr(out var error, out var userId))
            {
                return error;
            }

            var syncResult = await SyncLocalAndPlayfabData(playfabService, language, userId, cancellationToken);
            return syncResult;
        }

        static async UniTask<Res> SyncLocalAndPlayfabData(
            PlayfabService playfabService,
            LanguageModel language,
            string userId,
            CancellationToken cancellationToken)
        {
            var lastUserId = PlayfabAuthData.GetLastLoggedInId();
            // A mismatch is only logged. Sync goes on with the AuthData id, while LoadLocalData
            // and SaveLocalData use the last logged-in id, so the two paths can point at different
            // folders.
            if (userId != lastUserId)
            {
                Debug.LogError($"[{nameof(FlashCardsSyncService)}] Last logged in user id mismatch! Last: {lastUserId}, Current: {userId}");
            }

            RepetitionData.FlashCardsRepetitionData remoteData;
            var getFileMetaResult = await playfabService.GetTitlePlayerFileMeta(Filename, cancellationToken);
            // A metadata error returns early and leaves the local file untouched.
            if (getFileMetaResult.IsErr(out var getFileMetaError, out var remoteMetadata))
            {
                return getFileMetaError.ToString();
            }

            var folder = DirectoryPath.GetFlashCardsFolder(language, userId);
            // The file name is appended directly, so the folder string must already end with a
            // separator.
            var localFilePath = $"{folder}{EncryptedFilename}";

            // With no remote file there is nothing to merge, so the local path is handed straight
            // to the upload and the result is mapped to Ok or a string error.
            if (!remoteMetadata.IsSome(out var metadata))
                return (await playfabService.UploadTitlePlayerFile(Filename, localFilePath, cancellationToken))
                    .Match<Res>(_ => Res.Ok(), error => Res.Err(error.ToString()));

            if (string.IsNullOrEmpty(metadata.DownloadUrl))
            {
                return "failed to get download url from remote's file meta";
            }

            var getFileContentResult = await playfabService.GetTitlePlayerFileContent(metadata.DownloadUrl,
                cancellationToken);
            if (getFileContentResult.IsErr(out var getFileContentError, out var remoteDataString))
            {
                return getFileContentError.ToString();
            }

            try
            {
                // A deserialization exception is returned as the error, before the local file is
                // read or changed.
                remoteData = JsonConvert.DeserializeObject<FlashCardsRepetitionData>(remoteDataString);
            }
            catch (Exception e)
            {
                return e;
            }

            try
            {
                FlashCardsRepetitionData localData;
                // A missing local file is merged as empty data, so the sync still writes and
                // uploads a result.
                if (!File.Exists(localFilePath))
                {
                    // No local data, we need to write something other when resolving, we'll write empty data
                    Debug.LogError($"[{nameof(FlashCardsSyncService)}] Local data not found, will use remote data");
                    localData = new FlashCardsRepetitionData();
                }
                else
                {
                    var readLocalFileResult = await MightyFileHandler.ReadBytesFileAsync(localFilePath, cancellationToken);
                    if (readLocalFileResult.IsErr(out var readLocalError, out var localBytes))
                    {
                        return readLocalError;
                    }

                    if (localBytes.DecryptStringFromBytes_Des().IsErr(out var decipherError, out var localString))
                    {
                        return decipherError;
                    }

                    // An exception thrown here is caught by the outer catch and returned as an
                    // error, with the local file left as it was.
                    localData = JsonConvert.DeserializeObject<FlashCardsRepetitionData>(localString);
                    // Invalid local content is replaced with empty data, so the remote data is
                    // still merged and written instead of the sync failing.
                    if (!FlashCardsRepetitionData.IsValid(localData))
                    {
                        Debug.LogError($"[{nameof(FlashCardsSyncService)}] Failed to read local data, falling back to empty...");
                        localData = new FlashCardsRepetitionData();
                    }
                }

                // The merged result is encrypted and overwrites the local file before the upload,
                // so the upload at the end sends the merged file.
                var resolved = FlashCardsResolver.Merge(remoteData, localData);
                var serializeObject = JsonConvert.SerializeObject(resolved);
                var encryptStringToBytes_Des = serializeObject.EncryptStringToBytes_Des();
                var writeBytesFileAsync =
                    await MightyFileHandler.WriteBytesFileAsync(localFilePath, encryptStringToBytes_Des, cancellationToken);
                if (writeBytesFileAsync.IsErr(out var writeError))
                {
                    return writeError;
                }
            }
            catch (Exception e1)
            {
                return e1;
            }

            // Reached only after a successful local write; upload errors become a string error.
            return (await playfabService.UploadTitlePlayerFile(Filename, localFilePath, cancellationToken))
                .Match<Res>(_ => Res.Ok(), error => Res.Err(error.ToString()));
        }

        static Res<string> ExtractUserId(PlayfabService playfabService)
        {
            // The null-conditional covers both a null service and a missing AuthData, and both
            // give the same error.
            var title = playfabService?.AuthData;
            if (title == null)
            {
                return Res<string>.Err("[FlashCardSyncService] ExtractUserId failed: not authenticated");
            }

            return Res<string>.Ok(title.PlayFabId);
        }

        /// <summary>
        /// Never throws. A missing file, a decryption failure, invalid content or any exception,
        /// including cancellation of the read, all give new data built from the inactive ids.
        /// </summary>
        static async UniTask<FlashCardsRepetitionData> LoadLocalData(
            LanguageModel language,
            List<int> inactiveFlashCardsQuestionIds,
            CancellationToken cancellationToken)
        {
            var currentUserId = PlayfabAuthData.GetLastLoggedInId();
            var folderPath = DirectoryPath.GetFlashCardsFolder(language, currentUserId);
            var filePath = $"{folderPath}{EncryptedFilename}";
            if (!File.Exists(filePath))
            {
                Debug.LogError($"Failed to load local data for user {currentUserId}, falling back to empty data...");
                return new FlashCardsRepetitionData(inactiveFlashCardsQuestionIds);
            }

            try
            {
                var allBytesAsync = await File
                    .ReadAllBytesAsync(filePath, cancellationToken);
                var decryptStringFromBytes_Des = allBytesAsync.DecryptStringFromBytes_Des();
                if (decryptStringFromBytes_Des.IsErr(out var decipherError, out var jsonString))
                {
                    Debug.LogError($"Failed to decrypt flashcards data, probably broken, falling back to empty data. Error: {decipherError}");
                    return new FlashCardsRepetitionData(inactiveFlashCardsQuestionIds);
                }

                var flashCardsRepetitionData = JsonConvert.DeserializeObject<FlashCardsRepetitionData>(jsonString);
                if (FlashCardsRepetitionData.IsValid(flashCardsRepetitionData))
                {
                    // Inactive ids are set on data loaded from disk here; each fallback passes
                    // them to the constructor instead.
                    flashCardsRepetitionData.SetInactiveQuestionIds(inactiveFlashCardsQuestionIds);
                    return flashCardsRepetitionData;
                }

                Debug.LogError($"Failed to read flashcards data, probably broken, falling back to empty data");
                return new FlashCardsRepetitionData(inactiveFlashCardsQuestionIds);
            }
            catch (Exception e)
            {
                Debug.LogError($"[{nameof(FlashCardsSyncService)}] LoadDataOffline error(loading empty data as fallback): {e}");
                return new FlashCardsRepetitionData(inactiveFlashCardsQuestionIds);
            }
        }

        /// <summary>
        /// Writes to a ".cpy" temporary file and then swaps it over the real file, so a failed
        /// write leaves the previous file in place. Serialization and write errors are logged and
        /// skip the swap.
        /// </summary>
        public static void SaveLocalData(FlashCardsRepetitionData repetitionData, LanguageModel language)
        {
            var currentUserId = PlayfabAuthData.GetLastLoggedInId();
            var folder = DirectoryPath.GetFlashCardsFolder(language, currentUserId);
            var tempFile = $"{folder}{EncryptedFilename}.cpy";
            var filePath = $"{folder}{EncryptedFilename}";

            try
            {
                var json = JsonConvert.SerializeObject(repetitionData);
                var encryptStringToBytes_Des = json.EncryptStringToBytes_Des();
                using FileStream fs = new FileStream(tempFile, FileMode.Create);
                fs.Write(encryptStringToBytes_Des);
                fs.Flush();
                // File.Replace needs the destination to exist, so an empty file is created the
                // first time.
                if (!File.Exists(filePath))
                {
                    using var _ = File.Create(filePath);
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"[{nameof(FlashCardsSyncService)}] SaveOfflineData failed: {e}");
                return;
            }

            // Runs outside the try, so a failure here reaches the caller. The default backup name
            // means no backup copy of the old file is kept.
            File.Replace(tempFile, filePath, default);
        }
    }
}
