using System;
using System.IO;
using System.Threading;
using Core.Common;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Core.Api.Files.Download
{
    /// <summary>
    /// Reads JSON bundled under streamingAssets/Embedded and accepts both encrypted and plain
    /// files, whichever the config expects.
    /// </summary>
    public static class StreamingAssetsFileProcessor
    {
        public static async UniTask<Res<string>> ReadLocalJsonAsync(JsonFileUpdateConfig config, CancellationToken cancellationToken)
        {
            // Only the persistentDataPath part is replaced; a LocalPath without that prefix is
            // used unchanged.
            var filePath = config.LocalPath.Replace(Application.persistentDataPath, Path.Combine(Application.streamingAssetsPath, "Embedded"));
            
            // Если файл должен быть зашифрован локально
            if (config.EncryptLocally)
            {
                // Пробуем прочитать как зашифрованный файл
                var encryptedResult = await ReadLocalEncryptedJsonAsync(filePath, cancellationToken);
                
                // Если это не удалось (файл не зашифрован или повреждён)
                if (encryptedResult.IsErr(out var encryptedError, out var encryptedJson))
                {
                    // Decryption failed, so accept the file if it reads as plain object or array
                    // JSON; otherwise report the decryption error.
                    return await ProcessPlainJsonAsEncrypted(filePath, encryptedError, cancellationToken);
                }
                
                // Пришёл зашифрованный файл
                return Res<string>.Ok(encryptedJson);
            }

            // Если не должен - пробуем прочитать как обычный
            var plainResult = await ReadTextFileStreamingAssetsAsync(filePath, cancellationToken);
            
            // Если чтение не удалось
            if (plainResult.IsErr(out var plainError, out var plainJson))
            {
                return plainError;
            }

            // Если удалось прочитать как валидный json
            if (IsValidJson(plainJson))
            {
                return Res<string>.Ok(plainJson);
            }
            
            // The plain text is not object or array JSON, so try decrypting it; if that also
            // fails, the caller gets this error.
            return await ProcessEncryptedJsonAsPlain(filePath, new Exception("Invalid json file content"), cancellationToken);
        }

        private static async UniTask<Res<string>> ReadLocalEncryptedJsonAsync(string filePath, CancellationToken cancellationToken)
        {
            // Читаем и расшифровываем
            var res = await MightyFileHandler.ReadBytesFileStreamingAssetsAsync(filePath, cancellationToken);

            // Если чтение не удалось
            if (res.IsErr(out var err, out var bytes))
            {
                return err;
            }

            return Decipher.DecryptStringFromBytes_Des(bytes);
        }
        
        private static async UniTask<Res<string>> ProcessPlainJsonAsEncrypted(string filePath, Exception originalException, CancellationToken cancellationToken)
        {
            // Пробуем прочитать как обычный json
            var plainResult = await ReadTextFileStreamingAssetsAsync(filePath, cancellationToken);
            
            // Если чтение не удалось
            if (plainResult.IsErr(out _, out var plainJson))
            {
                // The plain-read error is dropped so the caller sees why decryption failed.
                return originalException;
            }
            
            // Проверяем, что это валидный JSON
            // Если это не валидный JSON то скорее всего json зашифрован некорректно
            // А если он валиден, то мы смогли:
            // - Не удачно прочитать как зашифрованный
            // - Удачно прочитать как обычный
            // => То, это обычный файл и задача не сработает
            if (!IsValidJson(plainJson))
            {
                return originalException;
            }

            return Res<string>.Ok(plainJson);
        }

        private static async UniTask<Res<string>> ReadTextFileStreamingAssetsAsync(string path, CancellationToken cancellationToken = default)
        {
            try
            {
                // UnityWebRequest is used because streamingAssets may sit inside an archive that
                // ordinary file IO cannot open.
                using (var request = UnityWebRequest.Get(path))
                {
                    // Отправляем запрос
                    await request.SendWebRequest().ToUniTask(cancellationToken: cancellationToken);

                    if (request.result != UnityWebRequest.Result.Success)
                    {
                        return Res<string>.Err(request.error);
                    }

                    return Res<string>.Ok(request.downloadHandler.text);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation propagates as an exception instead of becoming an error result.
                throw;
            }
            catch (Exception e)
            {
                return e;
            }
        }

        private static bool IsValidJson(string json)
        {
            if (json.IsNullOrEmpty())
            {
                return false;
            }

            try
            {
                // Пробуем распарсить JSON с помощью быстрой проверки
                var token = JToken.Parse(json);
                // Scalars such as 42 or "text" parse but are rejected; only objects and arrays
                // count as valid.
                return token.Type is JTokenType.Object or JTokenType.Array;
            }
            catch
            {
                return false;
            }
        }
        
        /// <summary>
        /// This mirrors ProcessPlainJsonAsEncrypted: the decrypted text must also be object or
        /// array JSON.
        /// </summary>
        private static async UniTask<Res<string>> ProcessEncryptedJsonAsPlain(string filePath, Exception originalException, CancellationToken cancellationToken)
        {
            // Пробуем прочитать как зашифрованный файл
            var encryptedResult = await ReadLocalEncryptedJsonAsync(filePath, cancellationToken);
            
            // Если чтение не удалось
            if (encryptedResult.IsErr(out _, out var encryptedJson))
            {
                return originalException;
            }
            
            if (!IsValidJson(encryptedJson))
            {
                return originalException;
            }

            return Res<string>.Ok(encryptedJson);
        }
    }
}
