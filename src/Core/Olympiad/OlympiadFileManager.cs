/*
 * Uploads Olympiad report files to cloud storage and converts local reports between a readable
 * .html copy and an .encrypted copy. An upload retries every five seconds until FileUploader
 * succeeds or the token is cancelled. The encrypt and decrypt helpers each delete their source
 * after writing the other copy, so only one copy remains on disk.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Core.Api.Files.Upload;
using Core.Common;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Supyrb;
using UnityEngine;
using File = System.IO.File;

namespace Core.Olympiad
{
    public static class OlympiadFileManager
    {
        public static async UniTask<string> UploadFile(Opt<ApiAccess> access, string playfabId, string localFilePath,
            string olympiadId, string participantEmail = null, CancellationToken cancellationToken = default)
        {
            if (!string.IsNullOrEmpty(participantEmail))
            {
                // Keeps the part before '@' with dots removed, cuts it to 20 characters and adds
                // '_'; for example, a local part of "first.last" becomes the prefix "firstlast_".
                participantEmail = participantEmail.Substring(0, participantEmail.IndexOf('@')).Replace(".", "");
                if (participantEmail.Length > 20)
                    participantEmail = participantEmail.Substring(0, 20);
                participantEmail += "_";
            }

            // Files land under Olympiads/{olympiadId}/{playfabId}/, with the optional email prefix
            // joined directly to the local file name.
            var cloudPath = $"Olympiads/{olympiadId}/{playfabId}/{(string.IsNullOrEmpty(participantEmail) ? "" : participantEmail)}{Path.GetFileName(localFilePath)}";
            while (true)
            {
                try
                {
                    var uploadResult = await FileUploader.UploadFile(access, cloudPath, localFilePath, null, cancellationToken);
                    if (uploadResult.IsErr(out var exception))
                        throw exception;
                    break;
                }
                catch (Exception e)
                {
                    Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>().Dispatch(nameof(OlympiadFileManager), new WebException(e.Message));
                    Debug.LogError($"Couldn't complete report uploading {e}");
                    // Failures are reported and retried without limit; only cancellation ends the
                    // loop, because this delay throws once the token is cancelled.
                    await UniTask.Delay(TimeSpan.FromSeconds(5), cancellationToken: cancellationToken);
                }
            }
            return cloudPath;
        }
        
        public static void EncryptFile(string path)
        {
            if (!File.Exists(path))
                return;
            var cipherBytes = Decipher.EncryptBytes(File.ReadAllBytes(path));
            File.WriteAllBytes(path.Replace(".html", ".encrypted"), cipherBytes);
            File.Delete(path);
        }

        private static string DecryptFile(string path)
        {
            var targetPath = path.Replace(".encrypted", ".html");
            if (!File.Exists(path))
            {
                // When no encrypted file exists, an already decrypted .html is still returned, so
                // callers get a path whenever either copy exists.
                return File.Exists(targetPath) ? targetPath : null;
            }

            var bytes = Decipher.DecryptBytes(File.ReadAllBytes(path));
            File.WriteAllBytes(targetPath, bytes);
            File.Delete(path);
            return targetPath;
        }

        public static void GetEncryptedFilePath(string pathNoExtension)
        {
            // Returns nothing; it only makes sure the .encrypted copy exists, encrypting the .html
            // copy when the encrypted one is missing.
            if (File.Exists(pathNoExtension + ".encrypted"))
                return;
            EncryptFile(pathNoExtension + ".html");
        }
        
        public static string GetDecryptedFilePath(string pathNoExtension)
        {
            var defaultPath = pathNoExtension + ".html";
            // A plain .html copy is preferred; decryption runs only when just the .encrypted copy
            // exists, and null means neither exists.
            if (File.Exists(defaultPath))
                return defaultPath;
            return File.Exists(pathNoExtension + ".encrypted") ? DecryptFile(pathNoExtension + ".encrypted") : null;
        }
    }
}
