using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Api.Helpdesk;
using Core.Common;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace Core.Communicator.Chat
{
    public class ChatMessageServiceLocalCache
    {
        private readonly string _mainMessagesPath = UnixPath.Combine(Application.persistentDataPath, "SupportChatMessagesCache.json");
        private readonly string _pendingMessagesPath = UnixPath.Combine(Application.persistentDataPath, "PendingChatMessages.json");

        private readonly Box<bool> _mainFileLock = new(false);
        private readonly Box<bool> _pendingFileLock = new(false);
        private readonly SemaphoreSlim _pendingUpdateLock = new(1, 1);

        public UniTask UpdateMainMessagesAsync(IReadOnlyList<SupportChatMessageData> messages, CancellationToken cancellationToken)
        {
            return SaveMessagesAsync(_mainMessagesPath, _mainFileLock, messages, cancellationToken);
        }

        public async UniTask<List<SupportChatMessageData>> LoadAllMessagesAsync(CancellationToken cancellationToken)
        {
            var mainMessages = await LoadMessagesAsync(_mainMessagesPath, _mainFileLock, cancellationToken);

            var pendingMessages = await LoadPendingMessagesAsync(cancellationToken);

            return mainMessages.Concat(pendingMessages).ToList();
        }

        public async UniTask SavePendingMessageAsync(SupportChatMessageData message, CancellationToken cancellationToken)
        {
            await _pendingUpdateLock.WaitAsync(cancellationToken);
            try
            {
                var messages = await LoadPendingMessagesAsync(cancellationToken);

                messages.Add(message);

                await SaveMessagesAsync(_pendingMessagesPath, _pendingFileLock, messages, cancellationToken);
            }
            finally
            {
                _pendingUpdateLock.Release();
            }
        }

        public async UniTask RemovePendingMessageAsync(SupportChatMessageData message, CancellationToken cancellationToken)
        {
            await _pendingUpdateLock.WaitAsync(cancellationToken);
            try
            {
                var messages = await LoadPendingMessagesAsync(cancellationToken);

                messages.Remove(message);

                await SaveMessagesAsync(_pendingMessagesPath, _pendingFileLock, messages, cancellationToken);
            }
            finally
            {
                _pendingUpdateLock.Release();
            }
        }

        public UniTask<List<SupportChatMessageData>> LoadPendingMessagesAsync(CancellationToken cancellationToken)
        {
            return LoadMessagesAsync(_pendingMessagesPath, _pendingFileLock, cancellationToken);
        }

        private static async UniTask<List<SupportChatMessageData>> LoadMessagesAsync(
            string filePath,
            Box<bool> fileLock,
            CancellationToken cancellationToken
        )
        {
            await UniTask.WaitUntil(() => fileLock.value == false, cancellationToken: cancellationToken);
            try
            {
                fileLock.value = true;

                if (!System.IO.File.Exists(filePath))
                {
                    return new List<SupportChatMessageData>();
                }

                string messagesJson = await System.IO.File.ReadAllTextAsync(filePath, cancellationToken);
                return JsonConvert.DeserializeObject<List<SupportChatMessageData>>(messagesJson);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                Debug.Log($"[{nameof(ChatMessageServiceLocalCache)}] Failed to load messages: {e.Message}]");
                return new List<SupportChatMessageData>();
            }
            finally
            {
                fileLock.value = false;
            }
        }

        private static async UniTask SaveMessagesAsync(
            string filePath,
            Box<bool> fileLock,
            IReadOnlyList<SupportChatMessageData> messages,
            CancellationToken cancellationToken
        )
        {
            await UniTask.WaitUntil(() => fileLock.value == false, cancellationToken: cancellationToken);
            try
            {
                fileLock.value = true;

                string messagesJson = JsonConvert.SerializeObject(messages);

                await System.IO.File.WriteAllTextAsync(filePath, messagesJson, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                Debug.Log($"[{nameof(SaveMessagesAsync)}] Failed to save messages: {e.Message}");
            }
            finally
            {
                fileLock.value = false;
            }
        }
    }
}
