/*
 * Uploads a local file in two network steps: GetUploadUrl first asks the backend's "upload"
 * function for an address for the remote key, then the file's bytes are read and PUT to that
 * address while upload progress is reported. The checks on reachability, access, session ticket,
 * remote path and file existence come first, so no request is sent when any of them fails.
 * Cancellation leaves as an exception. Other failures come back as error results, and network
 * exceptions are also dispatched as a signal.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Core.Common;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;

namespace Core.Api.Files.Upload
{
    /// <summary>
    /// Uploads a local file to the storage under a remote key: the backend's "upload" function answers a
    /// signed address for the key ({"Url": "..."}), then the file's bytes are PUT to that address.
    /// </summary>
    public static class FileUploader
    {
        private const int SignTimeoutSeconds = 30;
        private const int UploadTimeoutSeconds = 300;

        public static async UniTask<Res> UploadFile(Opt<ApiAccess> accessOpt, string remotePath, string localPath,
            IProgress<float> progress, CancellationToken cancellationToken)
        {
            // The reachability flag defaults to true when it has never been set, so an unset value
            // does not block the upload.
            if (!SessionData.Get<bool>(SessionData.Key.NetworkReachability, true))
                return "Connection is unstable according to Network Manager, cancelling network operation";

            if (!accessOpt.IsSome(out var access))
                return "[FileUploader] No access provided";

            if (string.IsNullOrWhiteSpace(access.SessionTicket))
                return "[FileUploader] No session ticket provided";

            if (string.IsNullOrWhiteSpace(remotePath))
                return "[FileUploader] No remote path provided";

            if (!File.Exists(localPath))
                return $"[FileUploader] File does not exist: {localPath}";

            try
            {
                // The address is requested before the file is read, so a refused or empty address
                // fails without touching the file.
                var signRes = await GetUploadUrl(access, remotePath, cancellationToken);
                if (signRes.IsErr(out var signError, out var uploadUrl))
                    return signError;

                var readRes = await MightyFileHandler.ReadBytesFileAsync(localPath, cancellationToken);
                if (readRes.IsErr(out var readError, out var bytes))
                    return readError;

                // Progress runs from 0 to 1. It is 0 before sending, the request's upload fraction
                // while polling, and 1 only on success. A failed upload leaves the last fraction
                // as it was reported.
                progress?.Report(0f);
                var request = new UnityWebRequest(uploadUrl, UnityWebRequest.kHttpVerbPUT)
                {
                    uploadHandler = new UploadHandlerRaw(bytes),
                    downloadHandler = new DownloadHandlerBuffer(),
                    timeout = UploadTimeoutSeconds
                };
                request.SetRequestHeader("Content-Type", "application/octet-stream");

                var operation = request.SendWebRequest();
                while (!operation.isDone)
                {
                    // Math.Max keeps the reported fraction at zero or above.
                    progress?.Report(Math.Max(0f, request.uploadProgress));
                    // The loop yields once per frame until the request is done. A cancelled token
                    // throws OperationCanceledException out of the loop, and the first catch
                    // rethrows it.
                    await UniTask.Yield(cancellationToken);
                }

                // A connection error is thrown rather than returned, so the general catch below
                // dispatches the network signal before turning it into a result.
                if (request.result == UnityWebRequest.Result.ConnectionError)
                    throw new WebException("Connection Error", WebExceptionStatus.ConnectFailure);

                // Any other unsuccessful result returns the response code and body text in the
                // error message.
                if (request.result != UnityWebRequest.Result.Success)
                    return $"[FileUploader] Failed to upload {remotePath}: {request.responseCode} {request.downloadHandler?.text}";

                progress?.Report(1f);
                return Res.Ok();
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown instead of being wrapped, so callers see it as
                // cancellation and not as a failed upload.
                throw;
            }
            catch (Exception e)
            {
                // Only web exceptions raise the network signal. Every other exception is returned
                // as the error without it.
                if (e is UnityWebRequestException || e is WebException)
                    Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>().Dispatch(nameof(FileUploader), e);
                return e;
            }
        }

        private static async UniTask<Res<string>> GetUploadUrl(ApiAccess access, string remotePath, CancellationToken cancellationToken)
        {
            // The body is {"remotePath": "..."} and the timeout is 30 seconds. The parser takes
            // the reply's "Url" string, or null when the reply parses to null.
            var res = await BackendFunction.Post(access, "upload", JObject.FromObject(new { remotePath }).ToString(), SignTimeoutSeconds,
                nameof(FileUploader), text => JsonConvert.DeserializeObject<JObject>(text)?.Value<string>("Url"), cancellationToken);
            if (res.IsErr(out Exception error, out var url)) return Res<string>.Err(error);
            // A reply with a blank or missing address becomes an error here, so UploadFile never
            // sends a PUT to an empty URL.
            return string.IsNullOrWhiteSpace(url)
                ? Res<string>.Err("[FileUploader] The backend answered no upload address")
                : Res<string>.Ok(url);
        }
    }
}
