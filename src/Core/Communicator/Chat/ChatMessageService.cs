using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Api.Helpdesk;
using Core.PF;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Supyrb;
using UnityEngine;

namespace Core.Communicator.Chat
{
    public class ChatMessageService : IDisposable
    {
        private const string ServiceName = nameof(ChatMessageService);

        public delegate void MessagesHandler(IReadOnlyList<SupportChatMessageData> messages);

        private readonly ChatMessageTransport _transport;

        private readonly List<SupportChatMessageData> _lastMessages = new();

        private CancellationTokenSource _messageStreamCts;

        public const int BackgroundUpdatePeriodInSeconds = 120;
        public const int ForegroundUpdatePeriodInSeconds = 15;
        private int _updatePeriodSeconds = BackgroundUpdatePeriodInSeconds;

        private readonly ConnectionSignal _connectionSignal;

        public ChatMessageService(PlayfabService playfab)
        {
            Supyrb.Signals.Get(out _connectionSignal);
            _connectionSignal.AddListener(OnConnection);

            _transport = new ChatMessageTransport(playfab);

            StartMessageStream(playfab).Forget();
        }

        private void OnConnection(bool connected)
        {
            Debug.Log("[ChatMessageService] Recieved 'Connection " + (connected ? "Restored" : "Lost") + "' signal");
            if (connected)
                RestartMessageStream();
            else
                StopMessageStream();
        }

        public event MessagesHandler OnMessagesReceived;

        /// <summary>
        /// Sends a message to the operator
        /// </summary>
        public async UniTask SendMessage(string messageText)
        {
            StopMessageStream();

            var message = new SupportChatMessageData() {Message = messageText, FromUser = true};

            _lastMessages.Add(message);
            OnMessagesReceived?.Invoke(_lastMessages);

            var res = await _transport.SendMessageAsync(message);
            if (res.IsErr(out var ex))
                Debug.Log($"[{ServiceName}] Error sending message: {ex}");

            RestartMessageStream();
        }

        private void StopMessageStream()
        {
            _messageStreamCts?.Cancel();
        }

        private void RestartMessageStream()
        {
            StopMessageStream();
            _messageStreamCts = new CancellationTokenSource();
            MessageStream(_messageStreamCts.Token).Forget();
        }

        private async UniTask StartMessageStream(PlayfabService playfab)
        {
            StopMessageStream();

            _messageStreamCts = new CancellationTokenSource();

            await UniTask.WaitUntil(
                () => playfab.AuthData != null,
                cancellationToken: _messageStreamCts.Token
            );

            await MessageStream(_messageStreamCts.Token);
        }

        /// <summary>
        /// An async infinite loop that fetches and checks player inbox for new messages
        /// </summary>
        private async UniTask MessageStream(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                var messagesRes = await _transport.LoadMessagesAsync(cancellationToken);
                if (messagesRes.IsErr(out var ex, out var messages))
                    Debug.Log($"[{ServiceName}] Failed to fetch: {ex}");
                else if (!SameMessages(_lastMessages, messages))
                {
                    _lastMessages.Clear();
                    _lastMessages.AddRange(messages);
                    OnMessagesReceived?.Invoke(_lastMessages);
                }

                var start = DateTime.Now;
                await UniTask.WaitWhile(
                    () => DateTime.Now - start < TimeSpan.FromSeconds(_updatePeriodSeconds),
                    cancellationToken: cancellationToken
                );
            }
        }

        public void SetUpdatePeriod(int seconds)
        {
            _updatePeriodSeconds = seconds;
        }

        public void Dispose()
        {
            StopMessageStream();
            _transport?.Dispose();
            _connectionSignal?.RemoveListener(OnConnection);
        }

        private static bool SameMessages(IReadOnlyCollection<SupportChatMessageData> a,
            IReadOnlyList<SupportChatMessageData> b)
        {
            if (a == null && b == null)
                return true;
            if ((a == null) ^ (b == null))
                return false;
            if (a.Count != b.Count)
                return false;
            return !a.Where((t, i) => t != b[i]).Any();
        }
    }
}
