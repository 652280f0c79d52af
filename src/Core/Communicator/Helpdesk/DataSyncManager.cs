/*
 * Keeps a per-user helpdesk ticket list in sync between a local JSON cache and the remote helpdesk
 * API, and queues tickets and messages the user writes as mutations until they are delivered. A
 * user action adds a mutation, saves it, merges it into the shown list and starts a remote fetch.
 * The fetch first sends the queued mutations in order, with retries, then downloads the server's
 * tickets and any missing attachments, caches them and merges again. Merging lays pending
 * mutations over copies of the server tickets and uses sync hashes to drop mutations the server
 * already holds. The server tickets, the mutation queue, the negative temporary-id counter and the
 * cancellation source are shared state; a user-id change signal resets them and fetches for the
 * new user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Core.Api.Files.Download;
using Core.Api.Helpdesk;
using Core.Common;
using Core.PF;
using Core.PF.TitleData;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Supyrb;
using UnityEngine;

namespace Core.Communicator.Helpdesk
{
    /// <summary>
    /// Callers get every merged list through the onTicketsUpdated callback and can also read it
    /// from MergedTickets; Dispose detaches the user-change listener.
    /// </summary>
    public class DataSyncManager : IDisposable
    {
		private readonly PlayfabIdChangedSignal _playfabIdChangedSignal;
		private readonly PlayfabService _playfabService;
		private readonly PlayfabTitleData _titleData;
		
		private event Action<List<TicketDto>> OnTicketsUpdated;
		private event Action OnPlayfabIdChanged;
		
		// CONSTANTS
		private const int RetriesLimit = 5;
		
		/// <summary>
		/// Server tickets plus pending local items, newest UpdatedAt first; it is rebuilt in place,
		/// so the callback gets the same list instance every time.
		/// </summary>
		public readonly List<TicketDto> MergedTickets = new List<TicketDto>();

		/// <summary>
		/// Last server or cached ticket list, with no pending items added; MergeTickets reads it to
		/// find mutations the server already has.
		/// </summary>
		private readonly List<TicketDto> _tickets = new List<TicketDto>();
		/// <summary>
		/// Queue of unsent changes, sent front to back and written to mutations.json after each
		/// change so that it survives restarts.
		/// </summary>
		private readonly List<Mutation> _mutations = new List<Mutation>();
		private CancellationTokenSource _updateCts;

		/// <summary>
		/// Next temporary ticket id; it only moves downward, so temporary ids stay negative and
		/// apart from server ids.
		/// </summary>
		private int _localIdCounter = -1; // Negative numbers for temp IDs

		public DataSyncManager(PlayfabService playfabService, PlayfabTitleData titleData, Action<List<TicketDto>> onTicketsUpdated, Action onPlayfabIdChanged)
		{
			_playfabService = playfabService;
			_titleData = titleData;
			OnTicketsUpdated += onTicketsUpdated;
			OnPlayfabIdChanged += onPlayfabIdChanged;
            
			// Listening for user-id changes lets the manager switch cache files and fetch again
			// without being rebuilt.
			Supyrb.Signals.Get(out _playfabIdChangedSignal);
			_playfabIdChangedSignal.AddListener(ReloadTicketsOnUserChange);

			// With no remembered user there is nothing local to show, and data arrives only after
			// the change signal.
			var lastPlayfabId = PlayfabAuthData.GetLastLoggedInId();
			if (string.IsNullOrWhiteSpace(lastPlayfabId))
			{
				return;
			}
			
			InitLocal(lastPlayfabId);
		}
		
		/// <summary>
		/// Mutations load before tickets because SetTickets merges them in. A read error stops here
		/// with no fetch. A missing cache means a first run and triggers a fetch. A cache that
		/// holds only closed tickets is shown without contacting the server.
		/// </summary>
		private void InitLocal(string userId)
		{
			ReloadInMemoryMutations(userId);
			
			var res = LoadTickets(userId);
			if (res.IsErr(out var err, out var tickets))
			{
				Debug.LogError($"[{nameof(DataSyncManager)}] Failed to load local data: {err}");
				return;
			}

			if (!tickets.IsSome(out var okTickets))
			{
				// means there is no data stored, first time run
				FetchRemote(userId);
				return;
			}

			// if there any not closed ticket, load remote data
			SetTickets(okTickets, userId);
			if (MergedTickets.Count > 0 && MergedTickets.Any(t => !t.Closed))
			{
				FetchRemote(userId);
			}
		}
		
        private void SetTickets(List<TicketDto> tickets, string userId)
        {
			_tickets.Clear();
			_tickets.AddRange(tickets);
			
			MergeTickets(userId);
        }
        
        private void MergeTickets(string userId)
		{
			// Unsent items are added to copies of the server tickets, so a later merge never finds
			// them among the server's data.
			var newTickets = _tickets.Select(t => new TicketDto
			{
				Id = t.Id,
				Closed = t.Closed,
				UpdatedAt = t.UpdatedAt,
				Subject = t.Subject,
				SyncHash = t.SyncHash,
				Messages = t.Messages.ToList()
			}).ToList();

			// remove mutations if remote contains same data
			var removeCreateMutationTicketIds = new Dictionary<int, int>(); // key: local id; value: remote id
			foreach (var mutation in _mutations.OfType<CreateTicketMutation>())
			{
				var remoteTicketReq = mutation.CreateTicketRequest;
				// Creates are matched by SyncHash because the server assigns its own id; a match
				// means the create was delivered, so the pair of local and remote ids is recorded.
				if (_tickets.TryGetFirst(t => t.SyncHash == remoteTicketReq.SyncHash, out var remoteTicket))
				{
					// remove create mutation use remote one
					removeCreateMutationTicketIds.Add(mutation.LocalTicketId, remoteTicket.Id);
					continue;
				}
				
				// add not yet synced ticket
				newTickets.Add(new TicketDto()
        		{
        			Id = mutation.LocalTicketId,
        			Closed = false,
        			UpdatedAt = remoteTicketReq.FromClientDateTime(),
        			Subject = remoteTicketReq.Subject,
        			SyncHash = remoteTicketReq.SyncHash,
        			Messages = new List<MessageDto>
        			{
						new MessageDto()
						{
							// Pending messages have no server id yet, so they carry -1.
							Id = -1,
							Text = remoteTicketReq.Text,
							Attachment = remoteTicketReq.AttachmentS3Key,
							FromUser = true,
							CreatedAt = remoteTicketReq.FromClientDateTime(),
							SyncHash = remoteTicketReq.SyncHash
						}
					}
        		});
			}

			if (removeCreateMutationTicketIds.Any())
			{
				_mutations.RemoveAll(m =>
				{
					if (m is not CreateTicketMutation cm)
					{
						return false;
					}

					return removeCreateMutationTicketIds.ContainsKey(cm.LocalTicketId);
				});
			}

			// find remaining AddMessageMutations should remove cause its already done
			var removeAddSyncHashes = new List<string>();
			foreach (var mutation in _mutations.OfType<AddMessageMutation>())
			{
				var remoteMessageReq = mutation.AddMessageRequest;
				// if its create and then add then we may be return to old id
				if (removeCreateMutationTicketIds.TryGetValue(remoteMessageReq.TicketId, out var ticketIdFromCreate))
				{
					// A message for a temporary ticket whose create was just confirmed is pointed
					// at the server id; for example, a mapping of -2 to 57 turns TicketId -2 into
					// 57. This edit is persisted because a removed create triggers SaveMutations
					// below.
					remoteMessageReq.TicketId = ticketIdFromCreate;
				}

				// should be removed: main ticket contains message with same sync hash
				if (_tickets.TryGetFirst(t => t.Id == remoteMessageReq.TicketId, out var allBookMessages) &&
				    allBookMessages.Messages.Any(m => m.SyncHash == remoteMessageReq.SyncHash))
				{
					removeAddSyncHashes.Add(remoteMessageReq.SyncHash);
					continue;
				}

				// add not yet synced message to remote ticket
				var localTicket = newTickets.FirstOrDefault(t => t.Id == remoteMessageReq.TicketId);
				// The target is neither a server ticket nor a pending one, so the message cannot
				// be shown and its mutation is dropped.
				if (localTicket == null)
				{
					Debug.LogError($"[{nameof(DataSyncManager)}] Failed to create add message mutation, will remove: {remoteMessageReq.TicketId}");
					removeAddSyncHashes.Add(remoteMessageReq.SyncHash);
					continue;
				}

				localTicket.Messages.Add(new MessageDto()
				{
					Id = -1,
					Text = remoteMessageReq.Text,
					Attachment = remoteMessageReq.AttachmentS3Key,
					FromUser = true,
					CreatedAt = remoteMessageReq.FromClientDateTime(),
					SyncHash = remoteMessageReq.SyncHash
				});
			}
			
			if (removeAddSyncHashes.Any())
			{
				_mutations.RemoveAll(m =>
				{
					if (m is not AddMessageMutation am)
					{
						return false;
					}

					return removeAddSyncHashes.Contains(am.AddMessageRequest.SyncHash);
				});
			}

			// Writes the queue only when something was dropped or rewritten, so it stays unchanged
			// otherwise.
			if (removeCreateMutationTicketIds.Any() || removeAddSyncHashes.Any())
			{
				// save without not valid mutations
				SaveMutations(userId);
			}

			// set all
			newTickets = newTickets.OrderByDescending(m => m.UpdatedAt)
				.ToList();

			MergedTickets.Clear();
			MergedTickets.AddRange(newTickets);
			// The list is refilled in place before it is announced, so holders of MergedTickets
			// see the new data.
			OnTicketsUpdated?.Invoke(MergedTickets);
		}
        
        /// <summary>
        /// None for a missing file tells a first run apart from a stored empty list; read and parse
        /// exceptions come back as the error case.
        /// </summary>
        private static Res<Opt<List<TicketDto>>> LoadTickets(string userId)
		{
			var filePath = GetTicketsFilePath(userId);

			if (!File.Exists(filePath))
			{
				return Res<Opt<List<TicketDto>>>.Ok(Opt<List<TicketDto>>.None());
			}
            
			try
			{
				var tickets = JsonConvert.DeserializeObject<List<TicketDto>>(File.ReadAllText(filePath));
				return Res<Opt<List<TicketDto>>>.Ok(tickets);
			}
			catch (Exception e)
			{
				return e;
			}
		}

		private static string GetTicketsFilePath(string userId)
		{
			// Tickets, mutations and attachments share one folder per user id, so data for
			// different users stays apart.
			var directoryPath = Path.Combine(Application.persistentDataPath, nameof(Helpdesk), userId);
			DirectoryPath.CheckDirectory(directoryPath);
            
			var filePath = Path.Combine(directoryPath, $"tickets.json");
			return filePath;
		}
		
		private static string GetMutationsFilePath(string userId)
		{
			var directoryPath = Path.Combine(Application.persistentDataPath, nameof(Helpdesk), userId);
			DirectoryPath.CheckDirectory(directoryPath);
            
			var filePath = Path.Combine(directoryPath, $"mutations.json");
			return filePath;
		}
		
		/// <summary>
		/// Cancelling stops the previous user's fetch before it can change state. The local ticket
		/// cache is not read here, so the list stays empty until the new user's fetch finishes.
		/// </summary>
		private void ReloadTicketsOnUserChange(string playfabId)
		{
			OnPlayfabIdChanged?.Invoke();
			
			_updateCts?.Cancel();
			_tickets.Clear();
			MergedTickets.Clear();
			
			ReloadInMemoryMutations(playfabId);
			
			FetchRemote(playfabId);
		}
		
		private void ReloadInMemoryMutations(string userId)
		{
			var res = LoadMutations(userId);
			_mutations.Clear();
			if (res.IsErr(out var err, out var mutations))
			{
				Debug.LogError($"[{nameof(DataSyncManager)}] Failed to load local mutations: {err}");
			}
			else
			{
				_mutations.AddRange(mutations);
			}
				
			// Detect lowest existing temp id (used in offline mode)
			var existingCreateMutations = _mutations.OfType<CreateTicketMutation>().ToList();
			// New temporary ids continue below the lowest stored one; for example, stored ids -1
			// and -3 give -4. With no stored creates this is 0, which the next line turns into -1.
			var min = existingCreateMutations.Any()
				? existingCreateMutations.Min(m => m.LocalTicketId) - 1
				: 0;
				
			_localIdCounter = min >= 0 ? -1 : min;
		}

		private void FetchRemote(string playfabId)
		{
			// Only one fetch runs at a time: a new request cancels the old one, and the old one's
			// awaits then throw OperationCanceledException.
			_updateCts?.Cancel();
			_updateCts = new CancellationTokenSource();
			FetchRemoteAsync(playfabId, _updateCts.Token).Forget();
		}

		private async UniTask FetchRemoteAsync(string playfabId, CancellationToken token)
		{
			// we need this to get right ApiAcces
			await UniTask.WaitUntil(() => _playfabService.AuthData != null, cancellationToken: token);
			await UniTask.WaitUntil(() => _titleData.ApiInfo != null, cancellationToken: token);
			
			// better idea is to cancel before login changed
			if (_playfabService.AuthData?.PlayFabId != playfabId)
			{
				// The login can change during the waits; fetching with another user's access would
				// save that user's tickets in this user's folder.
				Debug.LogError($"[{nameof(DataSyncManager)}] Failed to {nameof(FetchRemoteAsync)}: user id missmatch [{playfabId}] vs [{_playfabService.AuthData?.PlayFabId}]");
				return;
			}
			
			// try flush mutations no matter what
			await TryFlushMutationsWithRetries(playfabId, token);

			// load all remote tickets after flush 
			var getTicketsRes = await HelpdeskApi.GetUserTickets(_playfabService.GetApiAccess(), token);
			// Tickets are fetched after the flush, so they include the items just delivered and
			// the merge can drop those mutations.
			if (getTicketsRes.IsErr(out var apiErr, out var remoteTickets))
			{
				Debug.LogError($"[{nameof(DataSyncManager)}] Failed to {nameof(FetchRemoteAsync)}: {apiErr}");
				return;
			}

			var mediaDownloadConfigs = new List<BatchFileDownloadConfig>();
			foreach (var message in remoteTickets.SelectMany(t => t.Messages))
			{
				// check for downloadable attachments
				if (string.IsNullOrWhiteSpace(message.Attachment))
				{
					continue;
				}

				// The file name comes from sender, sync hash and URL extension. A file that
				// already exists was downloaded earlier or, for a user's .jpg, copied by
				// PrepareLocalAttachment.
				var attachmentFilePath = GetLocalAttachmentFilePath(playfabId, message.SyncHash, GetExtensionFromDownloadUrl(message.Attachment), message.FromUser);
				if (File.Exists(attachmentFilePath))
				{
					continue;
				}
				
				Debug.Log($">>>>>>>>>> NEED TO DOWNLOAD: {attachmentFilePath}");

				mediaDownloadConfigs.Add(new MediaBinaryBatchFileDownloadConfig(attachmentFilePath, message.Attachment));
			}

			// A download failure is only logged; tickets are still saved and shown, and files that
			// are still missing are queued again on the next fetch.
			var downloadAttachmentsRes = await BatchFileDownloader.Download(mediaDownloadConfigs, onFileDownloaded: null, onProgress: null, timeoutSeconds: 60, token);
			if (downloadAttachmentsRes.IsErr(out var attachmentsErr))
			{
				Debug.LogError($"[{nameof(DataSyncManager)}] Failed to download attachments: {attachmentsErr}");
				//no return bro
			}

			// The cache holds only server data; pending items are rebuilt from the mutations on
			// every merge.
			SaveTickets(remoteTickets, playfabId);
			SetTickets(remoteTickets, playfabId);
		}

		/// <summary>
		/// Only the path is used, so query strings are ignored; for example, ".../b.png?sig=1"
		/// gives ".png". A path with no extension gives an empty string, and only an unparsable URL
		/// falls back to ".jpg".
		/// </summary>
		public static string GetExtensionFromDownloadUrl(string downloadUrl)
		{
			try
			{
				return Path.GetExtension(new Uri(downloadUrl).AbsolutePath);
			}
			catch (Exception e)
			{
				Debug.LogError($"[{nameof(DataSyncManager)}] Failed get file extension from download url(will use jpg): {downloadUrl} | error: {e}]");
				return ".jpg"; //default to jpg
			}
		}

		private static void SaveTickets(List<TicketDto> tickets, string userId)
		{
			if (SaveTicketsRes(userId, tickets).IsErr(out var err))
			{
				Debug.LogError($"[{nameof(DataSyncManager)}] Failed to save tickets: {err}");
			}
		}

		/// <summary>
		/// Serialization and write exceptions are returned as the error; SaveTickets only logs
		/// them.
		/// </summary>
		private static Res SaveTicketsRes(string userId, List<TicketDto> tickets)
		{
			var filePath = GetTicketsFilePath(userId);
			
			try
			{
				var json = JsonConvert.SerializeObject(tickets);
				File.WriteAllText(filePath, json);
				return Res.Ok();
			}
			catch (Exception e)
			{
				return e;
			}
		}

        /// <summary>
        /// Ignored when no user is remembered. The new ticket becomes a create mutation with the
        /// current temporary id, is shown at once through the merge, and is sent by the fetch that
        /// follows.
        /// </summary>
        public void AddTicket(string subject, string message, Opt<string> localScreenshotPathOpt, Opt<Dictionary<string, string>> runtimeInfoOpt)
        {
	        var playfabId = PlayfabAuthData.GetLastLoggedInId();
			if (string.IsNullOrWhiteSpace(playfabId))
			{
				return;
			}

			// The UTC timestamp down to milliseconds serves as both the client time and the dedup
			// key; two calls within the same millisecond would share it.
			var syncHash = DateTime.UtcNow.ToString("yyyy-MM-dd-HH-mm-ss-fff");
			var attachmentLocalFilePath = PrepareLocalAttachment(playfabId, syncHash, localScreenshotPathOpt);
			
			if (runtimeInfoOpt.IsSome(out var runtimeInfo))
			{
				// Runtime details go in front of the text inside an HTML comment block, so they
				// are sent with the message.
				message = $"<!--INTERNAL:{string.Join('|', runtimeInfo.Select(kvp => kvp.Key + ":" + kvp.Value))}:INTERNAL-->" + message;
			}			
			
			_mutations.Add(new CreateTicketMutation
			{
				LocalTicketId = _localIdCounter,
				AttachmentLocalFilePath = attachmentLocalFilePath,
				CreateTicketRequest = new CreateTicketHelpdeskRequest
				{
					Subject = subject,
					Text = message,
					AttachmentS3Key = GetAttachmentS3KeyForMutation(attachmentLocalFilePath),
					ClientDateTime = syncHash,
					SyncHash = syncHash
				}
			});
			
			// Decrementing after use gives the next pending ticket a distinct, lower id.
			_localIdCounter--;
			
			// The save comes first so the mutation survives a crash; the merge then shows it and
			// the fetch tries to deliver it.
			SaveMutations(playfabId);
			MergeTickets(playfabId);
			FetchRemote(playfabId);
        }

        /// <summary>
        /// Returns null when there is no local file; otherwise it returns a fixed address that ends
        /// in the file's extension, which the merge shows as the pending message's attachment.
        /// </summary>
        private static string GetAttachmentS3KeyForMutation(string attachmentLocalFilePath)
        {
	        return string.IsNullOrWhiteSpace(attachmentLocalFilePath) ? null : $"https://attachments.example/image{Path.GetExtension(attachmentLocalFilePath)}";
        }

        /// <summary>
        /// Same flow as AddTicket. ticketId may be a server id or a temporary negative one, and the
        /// flush rewrites a temporary id once its ticket is created.
        /// </summary>
        public void AddMessage(int ticketId, string message, Opt<string> localScreenshotPathOpt, Opt<Dictionary<string, string>> runtimeInfoOpt)
        {
	        var playfabId = PlayfabAuthData.GetLastLoggedInId();
			if (string.IsNullOrWhiteSpace(playfabId))
			{
				return;
			}
			
			var syncHash = DateTime.UtcNow.ToString("yyyy-MM-dd-HH-mm-ss-fff");
			var attachmentLocalFilePath = PrepareLocalAttachment(playfabId, syncHash, localScreenshotPathOpt);
			
			if (runtimeInfoOpt.IsSome(out var runtimeInfo))
			{
				message = $"<!--INTERNAL:{string.Join("&", runtimeInfo.Select(kvp => kvp.Key + ":" + kvp.Value))}:INTERNAL-->" + message;
			}
			
			_mutations.Add(new AddMessageMutation
			{
				AttachmentLocalFilePath = attachmentLocalFilePath,
				AddMessageRequest = new AddMessageHelpdeskRequest
				{
					TicketId = ticketId,
					Text = message, 
					AttachmentS3Key = GetAttachmentS3KeyForMutation(attachmentLocalFilePath),
					ClientDateTime = syncHash,
					SyncHash = syncHash
				}
			});
			
			SaveMutations(playfabId);
			MergeTickets(playfabId);
			FetchRemote(playfabId);
		}
        /// <summary>
        /// Copies the screenshot into the user folder as user_&lt;syncHash&gt;.jpg, overwriting any
        /// file there; a copy failure is logged and the message is sent without an attachment.
        /// </summary>
        private static string PrepareLocalAttachment(string userId, string syncHash, Opt<string> localScreenshotPathOpt)
		{
			if (!localScreenshotPathOpt.IsSome(out var localScreenshotPath))
			{
				return null;
			}

			var attachmentFilePath = GetLocalAttachmentFilePath(userId, syncHash, ".jpg", true);
			try
			{
				File.Copy(localScreenshotPath, attachmentFilePath, overwrite: true);
				return attachmentFilePath;
			}
			catch (Exception e)
			{
				Debug.LogError($"[{nameof(DataSyncManager)}] Failed to prepare attachment: {e}");
				return null;
			}
		}

		public static string GetLocalAttachmentFilePath(string userId, string syncHash, string extension, bool fromUser)
		{
			var directoryPath = Path.Combine(Application.persistentDataPath, nameof(Helpdesk), userId);
			DirectoryPath.CheckDirectory(directoryPath);
			
			// For example, fromUser true, sync hash "X" and ".png" give "user_X.png"; server-side
			// messages use the "dms_" prefix.
			var filePath = Path.Combine(directoryPath, $"{(fromUser ? "user_" : "dms_")}{syncHash}{extension}");
			return filePath;
		}

		/// <summary>
		/// Up to RetriesLimit attempts; a success ends the loop early and leaves the rest of the
		/// queue handled.
		/// </summary>
		private async UniTask TryFlushMutationsWithRetries(string userId, CancellationToken token)
		{
            var attempt = 0;
            while (attempt < RetriesLimit)
            {
                var success = await TryFlushMutationsAsync(userId, token);
                if (success)
                {
                    break;
                }
                
                attempt++;
				// The waits after failures 1 to 5 are 4, 8, 16, 32 and 60 seconds, the last one
				// capped from 64; the wait also follows the final failure.
				await UniTask.Delay(TimeSpan.FromSeconds(Math.Min(2 << attempt, 60)), cancellationToken: token);
            }
		}
		
		/// <summary>
		/// Sends the head of the queue until it is empty and stops at the first failure, so order
		/// is kept and a failed item is sent again first.
		/// </summary>
		private async UniTask<bool> TryFlushMutationsAsync(string userId, CancellationToken cancellationToken)
		{
			try
			{
				while (_mutations.Count > 0)
				{
					var currentMutation = _mutations[0];
                    
					switch (currentMutation)
					{
						case CreateTicketMutation m:
						{
							var createReq = m.CreateTicketRequest; 
							var createRes = await HelpdeskApi.CreateNewTicket(_playfabService.GetApiAccess(), userId, createReq.Subject, createReq.Text, m.AttachmentLocalFilePath, createReq.ClientDateTime, createReq.SyncHash, cancellationToken);
							if (createRes.IsErr(out var apiErr, out var newId))
							{
								Debug.LogError($"[{nameof(DataSyncManager)}] Failed to create ticket via api: {apiErr}");
								return false;
							}
							
							// Once the create succeeds, queued messages that used its temporary id
							// are moved to the server id before the queue is saved.
							_mutations.RemoveAt(0);
							var oldId = m.LocalTicketId;

							foreach (var drm in _mutations.OfType<AddMessageMutation>().Where(y => y.AddMessageRequest.TicketId == oldId))
							{
								drm.AddMessageRequest.TicketId = newId;
							}
							SaveMutations(userId);
							break;
						}
						
						case AddMessageMutation m:
						{
							var addReq = m.AddMessageRequest;
							var addRes = await HelpdeskApi.AddMessage(_playfabService.GetApiAccess(), userId, addReq.TicketId, addReq.Text, m.AttachmentLocalFilePath, addReq.ClientDateTime, addReq.SyncHash, cancellationToken);
							
							if (addRes.IsErr(out var apiErr))
							{
								// A closed or missing ticket starts a new ticket at the end of the
								// queue, with subject "RE:<id>", the same text and sync hash, and
								// no attachment.
								if (apiErr is TicketClosedException or TicketNotFoundException)
								{
									// We have closed or non existing ticket
									// Convert to CreateTicketMutation (start new ticket instead)
									var t = addReq.TicketId;
									_mutations.Add(new CreateTicketMutation
									{
										LocalTicketId = _localIdCounter,
										CreateTicketRequest = new CreateTicketHelpdeskRequest
										{
											Subject = $"RE:{t}",
											Text = addReq.Text,
											AttachmentS3Key = null,
											ClientDateTime = addReq.ClientDateTime,
											SyncHash = addReq.SyncHash
										}
									});
									
									_localIdCounter--;
								}
								else
								{
									Debug.LogError($"[{nameof(DataSyncManager)}] Failed to add message via api: {apiErr}");
									return false;
								}
							}
							
							// Reached on success or after that conversion; the head is removed and
							// the queue saved so a restart does not send it again.
							_mutations.RemoveAt(0);
							SaveMutations(userId);
							break;
						}
						
						default:
							// Only the two known mutation types can be sent; any other type is
							// caught below and counts as a failed flush.
							throw new ArgumentOutOfRangeException(nameof(currentMutation), currentMutation, null);
					}
				}
                
				// An empty queue counts as success.
				return true;
				
				// all exceptions should be returned as false as we want call this function again to retry
			}
			catch (OperationCanceledException)
			{
				// cancellations (when opening ticket while socket is connecting)
				// just rethrow and not retry till next FetchRemote
				throw;
			}
			catch (Exception e)
			{
				// catching all other unexpected exceptions
				Debug.LogError($"[{nameof(DataSyncManager)}] Unexpected error happened while flushing mutations: {e}");
				// Returning false keeps the head queued and lets the retry loop try again.
				return false;
			}
		}

		private void SaveMutations(string userId)
		{
			var filePath = GetMutationsFilePath(userId);
			// Type names are written so LoadMutations can restore each entry as its concrete
			// mutation class.
			var json = JsonConvert.SerializeObject(_mutations, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All });
			File.WriteAllText(filePath, json);
		}

		private static Res<List<Mutation>> LoadMutations(string userId)
		{
			var filePath = GetMutationsFilePath(userId);

			if (!File.Exists(filePath))
			{
				return new List<Mutation>();
			}
            
			try
			{
				// Deserializes with the same type-name setting that SaveMutations used; exceptions
				// come back as the error.
				return Res<List<Mutation>>.Ok(JsonConvert.DeserializeObject<List<Mutation>>(File.ReadAllText(filePath), new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All }));
			}
			catch (Exception e)
			{
				return e;
			}
		}

		/// <summary>
		/// Clears callbacks first so an in-flight fetch can no longer report, then cancels it and
		/// detaches from the user-change signal.
		/// </summary>
		public void Dispose()
		{
			OnTicketsUpdated = null;
			OnPlayfabIdChanged = null;
			
			_updateCts?.Cancel();
			_updateCts?.Dispose();
			_updateCts = null;
			
			_playfabIdChangedSignal.RemoveListener(ReloadTicketsOnUserChange);
		}
	}
}
