/*
 * Client calls to the helpdesk backend that open a ticket, add a message to one, and list the
 * user's tickets. Each method runs the same guards before any network work: the session's
 * Connected flag, access present, and a non-blank session ticket. It then sends a request to a
 * path under access.Endpoint, authenticated by the function key and session ticket headers. Create
 * and add first upload an optional local attachment through FileUploader and put its storage key
 * in the JSON body. Failures come back as error results rather than thrown exceptions, except
 * cancellation, which is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Core.Api.Files.Upload;
using Core.Common;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine.Networking;

namespace Core.Api.Helpdesk
{
    public static class HelpdeskApi
    {
        /// <summary>
        /// Returns the new ticket's id. createdAt is forwarded unparsed as ClientDateTime, which
        /// HelpdeskRequest.FromClientDateTime reads with a fixed pattern, and syncHash is passed
        /// through unchanged.
        /// </summary>
        public static async UniTask<Res<int>> CreateNewTicket(Opt<ApiAccess> accessOpt, string playfabId, string subject, string message, string attachmentLocalFilePath, string createdAt, string syncHash, CancellationToken cancellationToken)
        {
            if (!SessionData.Get<bool>(SessionData.Key.Connected, true))
                return Res<int>.Err("Connection is unstable according to Network Manager, cancelling network operation");

            if (!accessOpt.IsSome(out var access))
                return Res<int>.Err("[HelpdeskApi] No access provided");

            if (string.IsNullOrWhiteSpace(access.SessionTicket))
                return Res<int>.Err("[HelpdeskApi] No session ticket provided");

            // A blank message is allowed only with an attachment path, but at this point the path
            // only has to be non-blank, not an existing file.
            if (string.IsNullOrWhiteSpace(message) && string.IsNullOrWhiteSpace(attachmentLocalFilePath))
                return Res<int>.Err("[HelpdeskApi] Either message or attachment must be provided");

            string attachmentS3Path = null;
            // A path that is non-blank but names no existing file skips the upload without error,
            // so the request goes out with a null AttachmentS3Key and possibly blank text.
            if (!string.IsNullOrWhiteSpace(attachmentLocalFilePath) && System.IO.File.Exists(attachmentLocalFilePath))
            {
                var s3PathForUploadedFile = "Helpdesk/" + playfabId + "/" + System.IO.Path.GetFileName(attachmentLocalFilePath);
                var uploadResult = await FileUploader.UploadFile(access, s3PathForUploadedFile, attachmentLocalFilePath, null, cancellationToken);
                // An upload failure ends the call before the ticket request is built, returning
                // the upload's own error.
                if (uploadResult.IsErr(out var uploadError))
                    return uploadError;
                attachmentS3Path = s3PathForUploadedFile;
            }

            string body = JsonConvert.SerializeObject(new CreateTicketHelpdeskRequest
            {
                Subject = subject,
                Text = message,
                AttachmentS3Key = attachmentS3Path,
                ClientDateTime = createdAt,
                SyncHash = syncHash
            });
            byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(body);

            var request = new UnityWebRequest(access.Endpoint + "user-new-ticket", UnityWebRequest.kHttpVerbPOST)
            {
                uploadHandler = new UploadHandlerRaw(bodyRaw),
                downloadHandler = new DownloadHandlerBuffer()
            };
            // UnityWebRequest timeouts are in seconds.
            request.timeout = 120;
            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("x-functions-key", access.ApiKey);
            request.SetRequestHeader("x-session-ticket", access.SessionTicket);

            try
            {
                // UniTask's ToUniTask throws UnityWebRequestException when the request does not
                // succeed, so failures usually reach the catch below rather than the result check
                // that follows.
                await request.SendWebRequest().ToUniTask(cancellationToken: cancellationToken);

                if (request.result != UnityWebRequest.Result.Success)
                    return Res<int>.Err("[HelpdeskApi] Failed to create new ticket: " + request.downloadHandler.text);

                // The body must be exactly two integers joined by a semicolon, such as "42;7",
                // which yields ticket id 42; any other field count or a non-integer field becomes
                // an error result.
                var splitted = request.downloadHandler.text.Split(';');
                if (splitted.Length != 2)
                    return Res<int>.Err("failed to parse response");

                if (!int.TryParse(splitted[0], out var ticketId))
                    return Res<int>.Err("failed to parse ticket id");

                if (!int.TryParse(splitted[1], out var messageId))
                    return Res<int>.Err("failed to parse message id");

                return Res<int>.Ok(ticketId);
            }
            catch (OperationCanceledException)
            {
                // Cancellation propagates to the caller instead of being turned into an error
                // result.
                throw;
            }
            catch (Exception ex)
            {
                // Only transport-level exceptions are broadcast through the network-exception
                // signal; any other exception is returned as an error result without it.
                if ((ex is UnityWebRequestException || ex is System.Net.WebException))
                    Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>().Dispatch("HelpdeskApi", ex);
                return ex;
            }
        }

        /// <summary>
        /// Appends a message to an existing ticket and returns the new message id; the guards and
        /// the attachment upload work as in CreateNewTicket.
        /// </summary>
        public static async UniTask<Res<int>> AddMessage(Opt<ApiAccess> accessOpt, string playfabId, int ticketId, string message, string attachmentLocalFilePath, string createdAt, string syncHash, CancellationToken cancellationToken)
        {
            if (!SessionData.Get<bool>(SessionData.Key.Connected, true))
                return Res<int>.Err("Connection is unstable according to Network Manager, cancelling network operation");

            if (!accessOpt.IsSome(out var access))
                return Res<int>.Err("[HelpdeskApi] No access provided");

            if (string.IsNullOrWhiteSpace(access.SessionTicket))
                return Res<int>.Err("[HelpdeskApi] No session ticket provided");

            if (string.IsNullOrWhiteSpace(message) && string.IsNullOrWhiteSpace(attachmentLocalFilePath))
                return Res<int>.Err("[HelpdeskApi] Either message or attachment must be provided");

            string attachmentS3Path = null;
            // As in CreateNewTicket, a missing file skips the upload without error.
            if (!string.IsNullOrWhiteSpace(attachmentLocalFilePath) && System.IO.File.Exists(attachmentLocalFilePath))
            {
                var s3PathForUploadedFile = "Helpdesk/" + playfabId + "/" + System.IO.Path.GetFileName(attachmentLocalFilePath);
                var uploadResult = await FileUploader.UploadFile(access, s3PathForUploadedFile, attachmentLocalFilePath, null, cancellationToken);
                if (uploadResult.IsErr(out var uploadError))
                    return uploadError;
                attachmentS3Path = s3PathForUploadedFile;
            }

            string body = JsonConvert.SerializeObject(new AddMessageHelpdeskRequest
            {
                TicketId = ticketId,
                Text = message,
                AttachmentS3Key = attachmentS3Path,
                ClientDateTime = createdAt,
                SyncHash = syncHash
            });
            byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(body);

            var request = new UnityWebRequest(access.Endpoint + "user-add-message", UnityWebRequest.kHttpVerbPOST)
            {
                uploadHandler = new UploadHandlerRaw(bodyRaw),
                downloadHandler = new DownloadHandlerBuffer()
            };
            request.timeout = 120;
            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("x-functions-key", access.ApiKey);
            request.SetRequestHeader("x-session-ticket", access.SessionTicket);

            try
            {
                await request.SendWebRequest().ToUniTask(cancellationToken: cancellationToken);

                if (request.result != UnityWebRequest.Result.Success)
                {
                    // 404 and 422 become TicketNotFoundException and TicketClosedException so
                    // callers can tell a missing or closed ticket from other failures.
                    if (request.responseCode == 404)
                        return Res<int>.Err(new TicketNotFoundException());
                    if (request.responseCode == 422)
                        return Res<int>.Err(new TicketClosedException());

                    return Res<int>.Err("[HelpdeskApi] Failed to add new message: " + request.downloadHandler.text);
                }

                // Here the whole body is a single integer message id, unlike the two-field
                // response from ticket creation.
                if (!int.TryParse(request.downloadHandler.text, out var messageId))
                    return Res<int>.Err("failed to parse message id");

                return Res<int>.Ok(messageId);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Repeats the 404/422 mapping because a failed request that arrives here as
                // UnityWebRequestException carries its status in ResponseCode; these two cases
                // return before the network signal is dispatched.
                if (ex is UnityWebRequestException unityWebRequestException)
                {
                    if (unityWebRequestException.ResponseCode == 404)
                        return Res<int>.Err(new TicketNotFoundException());
                    if (unityWebRequestException.ResponseCode == 422)
                        return Res<int>.Err(new TicketClosedException());
                }

                if ((ex is UnityWebRequestException || ex is System.Net.WebException))
                    Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>().Dispatch("HelpdeskApi", ex);
                return ex;
            }
        }

        /// <summary>
        /// Fetches the ticket list the server returns for this session; no body is sent, so only a
        /// download handler is set.
        /// </summary>
        public static async UniTask<Res<List<TicketDto>>> GetUserTickets(Opt<ApiAccess> accessOpt, CancellationToken cancellationToken)
        {
            if (!SessionData.Get<bool>(SessionData.Key.Connected, true))
                return Res<List<TicketDto>>.Err("Connection is unstable according to Network Manager, cancelling network operation");

            if (!accessOpt.IsSome(out var access))
                return Res<List<TicketDto>>.Err("[HelpdeskApi] No access provided");

            if (string.IsNullOrWhiteSpace(access.SessionTicket))
                return Res<List<TicketDto>>.Err("[HelpdeskApi] No session ticket provided");

            var request = new UnityWebRequest(access.Endpoint + "user-get-tickets", UnityWebRequest.kHttpVerbGET)
            {
                downloadHandler = new DownloadHandlerBuffer()
            };
            request.timeout = 120;
            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("x-functions-key", access.ApiKey);
            request.SetRequestHeader("x-session-ticket", access.SessionTicket);

            try
            {
                await request.SendWebRequest().ToUniTask(cancellationToken: cancellationToken);

                if (request.result != UnityWebRequest.Result.Success)
                    return Res<List<TicketDto>>.Err("[HelpdeskApi] Failed to get user tickets: " + request.downloadHandler.text);

                // Newtonsoft matches JSON fields to TicketDto and MessageDto properties without
                // regard to case; a literal null body yields a null list.
                var tickets = JsonConvert.DeserializeObject<List<TicketDto>>(request.downloadHandler.text);
                return tickets;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // The signal rule is the same as in the other calls; malformed JSON throws during
                // deserialization and comes back as an error result without the signal.
                if ((ex is UnityWebRequestException || ex is System.Net.WebException))
                    Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>().Dispatch("HelpdeskApi", ex);
                return ex;
            }
        }
    }
}
