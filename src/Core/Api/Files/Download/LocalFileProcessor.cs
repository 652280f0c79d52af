/*
 * Reads locally cached JSON files that may be stored either DES-encrypted or as plain text, and
 * manages PlayerPrefs timestamp keys tied to each file's remote path. ReadLocalJsonAsync first
 * tries the format the config expects. If that fails, it tries the other format, and when that
 * yields valid JSON it rewrites the file in the expected format before returning the text.
 * DeletePlayerPrefsKeyIfFileNotExists clears a file's stored timestamp once its local data is
 * gone.
 */
using System;
using System.IO;
using System.Threading;
using Core.Common;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Core.Api.Files.Download {
    public static class LocalFileProcessor {
        /// <summary>
        /// For example, remote path "db/items.json" gives key "u:db/items.json"; the updaters store
        /// the remote last-modified value under this key.
        /// </summary>
        public static string GetUpdateTimestampPlayerPrefsKey(string filepath) => "u:" + filepath;

        public static async UniTask<Res<string>> ReadLocalJsonAsync(JsonFileUpdateConfig config,
            CancellationToken cancellationToken) {
            var filePath = config.LocalPath;

            if (config.EncryptLocally) {
                var encryptedRead = await ReadLocalEncryptedJsonAsync(filePath, cancellationToken);
                // A successful decryption is returned without a JSON check; only a failed read or
                // decryption falls back to reading the file as plain text.
                if (encryptedRead.IsErr(out var ex, out var data)) return await ProcessPlainJsonAsEncrypted(filePath, ex, cancellationToken);
                return Res<string>.Ok(data);
            } else {
                var plainRead = await MightyFileHandler.ReadTextFileAsync(filePath, cancellationToken);
                if (plainRead.IsErr(out var ex, out var data)) return ex;
                if (IsValidJson(data)) return Res<string>.Ok(data);
                // The plain read worked, but the content is not a JSON object or array, so the
                // file may hold encrypted bytes instead.
                return await ProcessEncryptedJsonAsPlain(filePath, new Exception("Invalid json file content"), cancellationToken);
            }
        }

        private static async UniTask<Res<string>> ProcessEncryptedJsonAsPlain(string filePath,
            Exception originalException, CancellationToken cancellationToken) {
            var encryptedRead = await ReadLocalEncryptedJsonAsync(filePath, cancellationToken);
            // If the fallback also fails, the caller gets the first format's error, not the
            // fallback's.
            if (encryptedRead.IsErr(out _, out var data)) return originalException;
            if (!IsValidJson(data)) return originalException;
            // Rewriting as plain text lets the next read succeed on the first attempt.
            await MightyFileHandler.WriteTextFileAsync(filePath, data, cancellationToken);
            return Res<string>.Ok(data);
        } 
        
        private static async UniTask<Res<string>> ProcessPlainJsonAsEncrypted(string filePath,
            Exception originalException, CancellationToken cancellationToken) {
            var plainRead = await MightyFileHandler.ReadTextFileAsync(filePath, cancellationToken);
            if (plainRead.IsErr(out _, out var data)) return originalException; 
            if (!IsValidJson(data)) return originalException;
            // Plain content found where encryption was expected is encrypted and written back as
            // bytes.
            var encryptedData = Decipher.EncryptStringToBytes_Des(data);
            await MightyFileHandler.WriteBytesFileAsync(filePath, encryptedData, cancellationToken);
            return Res<string>.Ok(data);
        }

        private static bool IsValidJson(string json) {
            if (json.IsNullOrEmpty()) return false;
            try {
                var t = JToken.Parse(json).Type;
                // Valid JSON primitives are rejected too: "42" parses to an Integer token and
                // returns false.
                return t is JTokenType.Array or JTokenType.Object;
            } catch {
                return false;
            }
        }

        private static async UniTask<Res<string>> ReadLocalEncryptedJsonAsync(string filePath,
            CancellationToken cancellationToken) {
            var localRead = await MightyFileHandler.ReadBytesFileAsync(filePath, cancellationToken);
            if (localRead.IsErr(out var e, out var data)) return e;
            return Decipher.DecryptStringFromBytes_Des(data);
        }

        /// <returns>true if deleted, false otherwise</returns>
        public static bool DeletePlayerPrefsKeyIfFileNotExists(FileUpdateConfig config) {
            // A ".zip" path also counts as present when its extracted folder exists:
            // "media/pack.zip" passes if "media/pack" is a directory, even with the archive gone.
            var dataExists = (config.LocalPath.EndsWith(".zip")
                              && Directory.Exists(config.LocalPath[..^".zip".Length]))
                             || File.Exists(config.LocalPath);
            if (dataExists) return false;
            PlayerPrefs.DeleteKey(GetUpdateTimestampPlayerPrefsKey(config.RemotePath));
            return true;
        }
    }
}
