using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Api.Helpdesk;
using Core.Common;
using Core.PF;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;

namespace Core.Communicator.Chat
{
    /// <summary>
    /// Carries the support chat through the player's PlayFab data: the conversation is one JSON list under
    /// a user data key that both the user and the operator append to. A message that cannot be sent is kept
    /// as pending in the local cache and sent again on the next load; the last loaded conversation is
    /// cached so it can be shown offline.
    /// </summary>
    public class ChatMessageTransport : IDisposable
    {
        public const string UserDataKey = "SupportChatMessages";

        private readonly PlayfabService _playfab;
        private readonly ChatMessageServiceLocalCache _cache = new ChatMessageServiceLocalCache();
        private readonly CancellationTokenSource _aliveCts = new CancellationTokenSource();

        public ChatMessageTransport(PlayfabService playfab)
        {
            _playfab = playfab;
        }

        public async UniTask<Res> SendMessageAsync(SupportChatMessageData message)
        {
            var token = _aliveCts.Token;
            var remoteRes = await LoadRemoteMessagesAsync();
            if (remoteRes.IsErr(out var loadError, out var messages))
            {
                await _cache.SavePendingMessageAsync(message, token);
                return loadError;
            }

            if (!messages.Contains(message))
                messages.Add(message);

            var saveRes = await SaveRemoteMessagesAsync(messages);
            if (saveRes.IsErr(out var saveError))
            {
                await _cache.SavePendingMessageAsync(message, token);
                return saveError;
            }

            await _cache.UpdateMainMessagesAsync(messages, token);
            return Res.Ok();
        }

        /// <summary>
        /// The conversation from the server, after sending the pending messages. When the server can't be
        /// reached: the cached conversation with the pending messages, or the error when nothing is cached.
        /// </summary>
        public async UniTask<Res<List<SupportChatMessageData>>> LoadMessagesAsync(CancellationToken cancellationToken)
        {
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _aliveCts.Token);
            var token = linked.Token;

            var remoteRes = await LoadRemoteMessagesAsync();
            token.ThrowIfCancellationRequested();
            if (remoteRes.IsErr(out var loadError, out var messages))
            {
                var cached = await _cache.LoadAllMessagesAsync(token);
                return cached.Count > 0 ? Res<List<SupportChatMessageData>>.Ok(cached) : Res<List<SupportChatMessageData>>.Err(loadError);
            }

            var pending = await _cache.LoadPendingMessagesAsync(token);
            var unsent = pending.Where(p => !messages.Contains(p)).ToList();
            if (unsent.Count > 0)
            {
                messages.AddRange(unsent);
                var saveRes = await SaveRemoteMessagesAsync(messages);
                if (saveRes.IsErr(out var saveError))
                {
                    messages.RemoveAll(unsent.Contains);
                    await _cache.UpdateMainMessagesAsync(messages, token);
                    return messages.Concat(unsent).ToList();
                }
            }

            foreach (var message in pending)
                await _cache.RemovePendingMessageAsync(message, token);

            await _cache.UpdateMainMessagesAsync(messages, token);
            return messages;
        }

        private async UniTask<Res<List<SupportChatMessageData>>> LoadRemoteMessagesAsync()
        {
            if (!_playfab.LoggedIn)
                return Res<List<SupportChatMessageData>>.Err("[ChatMessageTransport] Not logged in");

            var res = await _playfab.GetUserData(UserDataKey);
            if (res.IsErr(out var error, out var jsonOpt))
                return Res<List<SupportChatMessageData>>.Err("[ChatMessageTransport] Failed to load messages: " + error.GenerateErrorReport());

            if (!jsonOpt.IsSome(out var json) || string.IsNullOrWhiteSpace(json))
                return new List<SupportChatMessageData>();

            try
            {
                return JsonConvert.DeserializeObject<List<SupportChatMessageData>>(json) ?? new List<SupportChatMessageData>();
            }
            catch (Exception e)
            {
                return e;
            }
        }

        private async UniTask<Res> SaveRemoteMessagesAsync(List<SupportChatMessageData> messages)
        {
            var res = await _playfab.SetUserData(UserDataKey, JsonConvert.SerializeObject(messages));
            return res.IsErr(out var error)
                ? Res.Err("[ChatMessageTransport] Failed to send messages: " + error.GenerateErrorReport())
                : Res.Ok();
        }

        public void Dispose()
        {
            _aliveCts.Cancel();
            _aliveCts.Dispose();
        }
    }
}
