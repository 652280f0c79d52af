/*
 * Moves or merges flash-card repetition progress stored under an anonymous player id into the
 * files of a registered or logged-in player, for one language. After registration, the anonymous
 * local file replaces the user's local file, and that file is then uploaded. After login, the
 * remote copy is downloaded, decrypted and combined with the anonymous data through Merge, then
 * re-encrypted, written back and uploaded. Both flows build local paths the same way, from the
 * per-user, per-language folder plus a fixed encrypted file name, and the remote copy uses a fixed
 * title player file name. Read, decrypt, parse and download failures are logged and end the flow
 * early.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Core.Common;
using Core.PF;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using PlayFab.DataModels;
using UnityEngine;

namespace Core.FlashCards.Internal.RepetitionData
{
    public static class FlashCardsResolver
    {
        /// <summary>
        /// Without a stored anonymous id there is nothing to move, so it returns without touching
        /// either file. If the anonymous file is absent, the replace step leaves the user file
        /// unchanged and the upload still runs.
        /// </summary>
        public static async UniTaskVoid MoveAfterRegistration(PlayfabService playfab, string registeredUserPlayfabId, LanguageModel language)
        {
            var anonIdRes = PlayfabAuthData.GetAnonId();
            if (anonIdRes.IsSome(out var anonId) is false)
            {
                return;
            }
            
            Debug.Log("[FlashCardsResolver] Starting to move data from anon user to registered");
            var anonUserFile = DirectoryPath.GetFlashCardsFolder(language, anonId) + "FlashCards.encrypted";
            var userFile = DirectoryPath.GetFlashCardsFolder(language, registeredUserPlayfabId) + "FlashCards.encrypted";
            
            ReplaceUserDataWithAnon(anonUserFile, userFile);
            
            var uploadRes = await playfab.UploadTitlePlayerFile("FlashCards.json", userFile);
            uploadRes.Match(
                uploadServerDate =>
                {
                    // The server's upload time is written with the invariant culture, so the
                    // stored text does not depend on the device locale.
                    PlayerPrefs.SetString("FlashCardsUpdateTimePlayerPrefKey", uploadServerDate.ToString(CultureInfo.InvariantCulture));
                    PlayerPrefs.Save();
                    Debug.Log("[FlashCardsResolver] Data moving finished");
                },
                uploadError =>
                {
                    Debug.LogError("[FlashCardsResolver] Upload after data move failed: " + uploadError.GenerateErrorReport());
                });
        }
        
        /// <summary>
        /// True only when an anonymous id is stored and its encrypted file exists for this
        /// language. The file's contents are not read or checked.
        /// </summary>
        public static bool DoesAnonDataExist(LanguageModel language)
        {
            var anonIdRes = PlayfabAuthData.GetAnonId();
            if (anonIdRes.IsSome(out var anonId) is false)
            {
                return false;
            }
            
            var anonUserFile = DirectoryPath.GetFlashCardsFolder(language, anonId) + "FlashCards.encrypted";
            return File.Exists(anonUserFile);
        }
        
        /// <summary>
        /// Combines anonymous progress with the logged-in player's remote progress. Every early
        /// return before the download leaves both local files as they were.
        /// </summary>
        public static async UniTaskVoid MergeAfterLogin(PlayfabService playfab, LanguageModel language, string loggedInUserPlayfabId)
        {
            var anonIdRes = PlayfabAuthData.GetAnonId();
            if (anonIdRes.IsSome(out var anonId) is false)
            {
                return;
            }
            
            Debug.Log("[FlashCardsResolver] Starting to merge anon & logged in user data");
            var anonUserFile = DirectoryPath.GetFlashCardsFolder(language, anonId) + "FlashCards.encrypted";
            if (File.Exists(anonUserFile))
            {
                var anonReadRes = await MightyFileHandler.ReadBytesFileAsync(anonUserFile);
                if (anonReadRes.IsErr(out var anonReadErr, out var anonBytes))
                {
                    Debug.LogError($"[FlashCardsResolver] Failed reading anon file: {anonReadErr}");
                    return;
                }
                
                var anonDecryptRes = Decipher.DecryptStringFromBytes_Des(anonBytes);
                if (anonDecryptRes.IsErr(out var anonDecryptErr, out var anonStatString))
                {
                    Debug.LogError($"[FlashCardsResolver] Failed to decrypt anon file: {anonDecryptErr}");
                    return;
                }
                
                FlashCardsRepetitionData anonData;
                try
                {
                    // A payload that deserializes but fails IsValid becomes empty data so the
                    // merge can go on, while an exception from deserializing aborts the whole
                    // merge.
                    anonData = JsonConvert.DeserializeObject<FlashCardsRepetitionData>(anonStatString);
                    if (FlashCardsRepetitionData.IsValid(anonData) is false)
                    {
                        Debug.LogError("[FlashCardsResolver] Failed to read anon file, falling back to empty...");
                        anonData = new FlashCardsRepetitionData();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError($"[FlashCardsResolver] Failed to parse anon file: {e}");
                    return;
                }
                
                var userMetaRes = await playfab.GetTitlePlayerFileMeta("FlashCards.json");
                if (userMetaRes.IsErr(out var userMetaError, out var userMetaOpt))
                {
                    Debug.LogError("[FlashCardsResolver] Failed to load user file meta data: " + userMetaError.GenerateErrorReport());
                    return;
                }
                
                var userFile = DirectoryPath.GetFlashCardsFolder(language, loggedInUserPlayfabId) + "FlashCards.encrypted";
                
                // With no remote file, or no download URL, there is nothing to merge with. The
                // anonymous file then replaces the local user file, and neither of these two
                // branches uploads anything.
                if (userMetaOpt.IsSome(out var userMeta) is false)
                {
                    ReplaceUserDataWithAnon(anonUserFile, userFile);
                    Debug.Log("[FlashCardsResolver] Merge finished (anon file moved)");
                    return;
                }
                
                if (userMeta.DownloadUrl == null)
                {
                    ReplaceUserDataWithAnon(anonUserFile, userFile);
                    Debug.Log("[FlashCardsResolver] Merge finished (anon file moved)");
                    return;
                }
                
                // The download writes to the local user file path and replaces any local copy
                // there, so the remote version is the one that gets merged.
                var downloadRes = await playfab.DownloadTitlePlayerFile(userMeta.DownloadUrl, userFile);
                if (downloadRes.IsErr(out var downloadError))
                {
                    Debug.LogError("[FlashCardsResolver] Failed to download user file: " + downloadError.GenerateErrorReport());
                    return;
                }
                
                var userReadRes = await MightyFileHandler.ReadBytesFileAsync(userFile);
                if (userReadRes.IsErr(out var userReadError, out var userFileBytes))
                {
                    Debug.LogError($"[FlashCardsResolver] Failed to read user file: {userReadError}");
                    return;
                }
                
                var userDecryptRes = Decipher.DecryptStringFromBytes_Des(userFileBytes);
                if (userDecryptRes.IsErr(out var userDecryptError, out var userFileString))
                {
                    Debug.LogError($"[FlashCardsResolver] Failed to decrypt user file: {userDecryptError}");
                    return;
                }
                
                FlashCardsRepetitionData userData;
                try
                {
                    // The same rule as for the anonymous data applies: invalid data becomes empty,
                    // and unparsable data aborts the merge.
                    userData = JsonConvert.DeserializeObject<FlashCardsRepetitionData>(userFileString);
                    if (FlashCardsRepetitionData.IsValid(userData) is false)
                    {
                        Debug.LogError("[FlashCardsResolver] Failed to read user stat file, falling back to empty");
                        userData = new FlashCardsRepetitionData();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError($"[FlashCardsResolver] Failed to parse user stat file: {e}");
                    return;
                }
                
                try
                {
                    // User data is passed as a and anonymous data as b. When both hold the same
                    // answer time for a question, the anonymous entry is kept.
                    userData = Merge(userData, anonData);
                    var mergedBytes = Decipher.EncryptStringToBytes_Des(JsonConvert.SerializeObject(userData));
                    var writeRes = await MightyFileHandler.WriteBytesFileAsync(userFile, mergedBytes);
                    // A write error is thrown so that it reaches the catch below along with the
                    // other merge failures, and the upload is skipped.
                    if (writeRes.IsErr(out var writeErr)) throw writeErr;
                    
                    var uploadRes = await playfab.UploadTitlePlayerFile("FlashCards.json", userFile);
                    uploadRes.GetResult();
                }
                catch (Exception e)
                {
                    Debug.LogError($"[FlashCardsResolver] Merge failed: {e}");
                }
                
                Debug.Log("[FlashCardsResolver] Merge finished (full merge)");
            }
            else
            {
                Debug.LogError("[FlashCardsResolver] Anon file does not exist");
            }
        }
        
        /// <summary>
        /// Does nothing when the anonymous file is missing. The existing user file is deleted first
        /// because two-argument File.Move throws when the destination already exists. The anonymous
        /// file is moved rather than copied, so it is gone afterward.
        /// </summary>
        private static void ReplaceUserDataWithAnon(string anonStatFilePath, string userStatFilePath)
        {
            if (File.Exists(anonStatFilePath) is false)
            {
                return;
            }
            
            if (File.Exists(userStatFilePath))
            {
                File.Delete(userStatFilePath);
            }
            
            File.Move(anonStatFilePath, userStatFilePath);
        }
        
        /// <summary>
        /// Builds new data rather than changing either input. Entries whose QuestionId appears in
        /// only one input are copied as they are. For ids present in both, the entry with the later
        /// AnswerDateTime is kept, and b wins ties. Output order is a-only entries, then b-only
        /// entries, then shared entries in a's order. Example: a has Q1 at 10:00 and Q2, and b has
        /// Q1 at 11:00 and Q3. The result is Q2, Q3, then Q1 from b.
        /// </summary>
        public static FlashCardsRepetitionData Merge(FlashCardsRepetitionData a, FlashCardsRepetitionData b)
        {
            var finalData = new FlashCardsRepetitionData();
            
            // Each filter rescans the other list's ids for every entry, so the cost grows with the
            // product of the two list sizes.
            var aOnlyQuestions = a.AllRepetitions.Where(ar => b.AllRepetitions.Select(br => br.QuestionId).Contains(ar.QuestionId) is false).ToList();
            finalData.AllRepetitions.AddRange(aOnlyQuestions);
            
            var bOnlyQuestions = b.AllRepetitions.Where(br => a.AllRepetitions.Select(ar => ar.QuestionId).Contains(br.QuestionId) is false).ToList();
            finalData.AllRepetitions.AddRange(bOnlyQuestions);
            
            var sameQuestionsFromA = a.AllRepetitions.Where(ar => b.AllRepetitions.Select(br => br.QuestionId).Contains(ar.QuestionId)).ToList();
            var sameQuestionsFromB = b.AllRepetitions.Where(br => a.AllRepetitions.Select(ar => ar.QuestionId).Contains(br.QuestionId)).ToList();
            foreach (var aRepetition in sameQuestionsFromA)
            {
                // First always finds a match here, because sameQuestionsFromB holds every b entry
                // whose id also appears in a. If b repeats an id, only its first entry is
                // compared.
                var bRepetition = sameQuestionsFromB.First(r => r.QuestionId == aRepetition.QuestionId);
                finalData.AllRepetitions.Add(aRepetition.AnswerDateTime > bRepetition.AnswerDateTime ? aRepetition : bRepetition);
            }
            
            return finalData;
        }
    }
}
