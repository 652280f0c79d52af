using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core.Api.Helpdesk;
using Core.Communicator.Chat;
using Core.PF;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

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
            _playfab = LocalSession.Container("helpdesk").Resolve<PlayfabService>();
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
            PlayerLoop.Await(_chat.SendMessage("The case does not load"));
            var written = Assert.Single(Pending());
            Assert.Equal("The case does not load", written.Message);
            Assert.Equal(new[] { written }, _shown);

            PlayerLoop.Await(_playfab.BootstrapAsync());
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
