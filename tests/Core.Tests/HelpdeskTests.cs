using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core.Api.Helpdesk;
using Core.Common;
using Core.Communicator.Chat;
using Core.PF;
using Core.PF.TitleData;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using PlayFab.Internal;
using UnityEngine;
using Xunit;
using Zenject;

namespace Core.Tests
{
    // The support chat: a message written while the backend can't be reached is shown at once, kept
    // as pending, and sent once the connection is back.
    [Collection(PlayerLoop.Name)]
    public class HelpdeskTests : IDisposable
    {
        private readonly PlayfabService _playfab;
        private readonly ChatMessageService _chat;
        private IReadOnlyList<SupportChatMessageData> _shown = Array.Empty<SupportChatMessageData>();

        public HelpdeskTests()
        {
            var root = Directory.CreateTempSubdirectory("helpdesk-").FullName;
            Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", root);
            Environment.SetEnvironmentVariable(LocalBackend.DataFolderVariable, Path.Combine(root, "backend"));
            PlayerLoopRunner.InstallMainThreadContext();
            var container = new DiContainer();
            container.Bind<Language>().AsSingle();
            container.Bind<PlayfabTitleData>().AsSingle();
            container.Bind<PlayfabService>().AsSingle();
            _playfab = container.Resolve<PlayfabService>();
            _chat = new ChatMessageService(_playfab);
            _chat.OnMessagesReceived += messages => _shown = messages.ToList();
        }

        public void Dispose()
        {
            _chat.Dispose();
            _playfab.Dispose();
        }

        // The file may be mid-write while polled.
        private static List<SupportChatMessageData> Pending()
        {
            try
            {
                return JsonConvert.DeserializeObject<List<SupportChatMessageData>>(
                    File.ReadAllText(Path.Combine(Application.persistentDataPath, "PendingChatMessages.json")));
            }
            catch (Exception e) when (e is IOException || e is JsonException)
            {
                return null;
            }
        }

        private List<SupportChatMessageData> Remote()
        {
            Assert.True(PlayerLoop.Await(_playfab.GetUserData(ChatMessageTransport.UserDataKey)).IsOk(out var json));
            return json.IsSome(out var text) ? JsonConvert.DeserializeObject<List<SupportChatMessageData>>(text) : new List<SupportChatMessageData>();
        }

        [Fact]
        public void MessageWrittenOfflineIsSentWhenTheConnectionReturns()
        {
            var send = _chat.SendMessage("The case does not load");
            Assert.True(PlayerLoop.RunUntil(() => send.Status != UniTaskStatus.Pending));
            var written = Assert.Single(Pending());
            Assert.Equal("The case does not load", written.Message);
            Assert.Equal(new[] { written }, _shown);

            var bootstrap = _playfab.BootstrapAsync();
            Assert.True(PlayerLoop.RunUntil(() => bootstrap.Status != UniTaskStatus.Pending));
            Assert.Empty(Remote());
            Supyrb.Signals.Get<ConnectionSignal>().Dispatch(true);

            Assert.True(PlayerLoop.RunUntil(() => Pending()?.Count == 0));
            var sent = Assert.Single(Remote());
            Assert.Equal(written, sent);
            Assert.True(sent.FromUser);
            Assert.Equal(new[] { written }, _shown);
        }
    }
}
