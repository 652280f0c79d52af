/*
 * The chat tests build a PlayfabService from the local session container and wrap it in a
 * ChatMessageService. Every OnMessagesReceived batch is mirrored into _shown, so assertions can
 * compare it with what the chat would display. Pending reads the queue file under the persistent
 * data path, and Remote reads the chat's user-data key through PlayFab, so a test can check both
 * sides of a send. The panel tests drive a DesktopStart through reflected fields of the helpdesk
 * views and read ticket and message labels back from the list's children. Dispose releases the
 * chat before the PlayFab service it was built on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core.Api.Helpdesk;
using Core.Communicator.Chat;
using Core.Communicator.Helpdesk;
using Core.PF;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Core.Tests
{
    // The support chat: a message written while the backend can't be reached is shown at once, kept
    // as pending, and sent once the connection is back. The helpdesk: a ticket opened and answered in
    // the desktop start's helpdesk panel reaches the backend stand-in and is listed.
    [Collection(PlayerLoop.Name)]
    public class HelpdeskTests : IDisposable
    {
        /// <summary>
        /// Set only by StartChat; the ticket tests never call it, which is why Dispose uses
        /// null-conditional calls.
        /// </summary>
        private PlayfabService _playfab;
        private ChatMessageService _chat;
        /// <summary>
        /// Starts empty, so a test that sees no OnMessagesReceived compares against an empty list
        /// rather than null.
        /// </summary>
        private IReadOnlyList<SupportChatMessageData> _shown = Array.Empty<SupportChatMessageData>();

        /// <summary>
        /// StartChat leaves the PlayFab service unbootstrapped; the offline test bootstraps it
        /// itself later, before signalling the connection.
        /// </summary>
        private void StartChat()
        {
            _playfab = LocalSession.Container("helpdesk").Resolve<PlayfabService>();
            _chat = new ChatMessageService(_playfab);
            // ToList copies each batch, so later changes to the service's own collection can't
            // alter what the test recorded.
            _chat.OnMessagesReceived += messages => _shown = messages.ToList();
        }

        public void Dispose()
        {
            _chat?.Dispose();
            _playfab?.Dispose();
        }

        // The file may be mid-write while polled.
        private static List<SupportChatMessageData> Pending()
        {
            // Returning null instead of throwing keeps polling alive: Pending()?.Count == 0 is
            // false for null, so a half-written file only costs one more poll.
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
            // The assert fails on a backend error; a missing key (None) means nothing was sent yet
            // and yields an empty list.
            Assert.True(PlayerLoop.Await(_playfab.GetUserData(ChatMessageTransport.UserDataKey)).IsOk(out var json));
            return json.IsSome(out var text) ? JsonConvert.DeserializeObject<List<SupportChatMessageData>>(text) : new List<SupportChatMessageData>();
        }

        [Fact]
        public void MessageWrittenOfflineIsSentWhenTheConnectionReturns()
        {
            StartChat();
            PlayerLoop.Await(_chat.SendMessage("The case does not load"));
            var written = Assert.Single(Pending());
            Assert.Equal("The case does not load", written.Message);
            Assert.Equal(new[] { written }, _shown);

            // Bootstrapping alone must not send: Remote is still empty until ConnectionSignal is
            // dispatched with true.
            PlayerLoop.Await(_playfab.BootstrapAsync());
            Assert.Empty(Remote());
            Supyrb.Signals.Get<ConnectionSignal>().Dispatch(true);

            // The condition holds only while the file still exists and holds an empty list; a
            // missing file gives null and keeps the wait going.
            Assert.True(PlayerLoop.RunUntil(() => Pending()?.Count == 0));
            var sent = Assert.Single(Remote());
            // The sent message must equal the written one, and _shown must still hold a single
            // entry, so the sent copy isn't shown twice.
            Assert.Equal(written, sent);
            Assert.True(sent.FromUser);
            Assert.Equal(new[] { written }, _shown);
        }

        [Fact]
        public void TwoMessagesWrittenOfflineAtOnceAreBothKeptPending()
        {
            StartChat();
            // Both sends start before either is awaited, so they overlap; the order check shows
            // that neither write of the pending file drops the other's message.
            var first = _chat.SendMessage("The case does not load");
            var second = _chat.SendMessage("It stays on the loading screen");
            PlayerLoop.Await(first);
            PlayerLoop.Await(second);
            Assert.Equal(new[] { "The case does not load", "It stays on the loading screen" }, Pending().Select(m => m.Message));
        }


        /// <summary>
        /// Reads, via reflection, the named TMP_Text field of each active T under list, in
        /// hierarchy order.
        /// </summary>
        private static string[] Shown<T>(Transform list, string text) where T : Component =>
            list.GetComponentsInChildren<T>().Select(item => Content.Field<TMP_Text>(item, text).text).ToArray();

        [Fact]
        public void TicketOpenedAndAnsweredInThePanelReachesTheBackendAndIsListed()
        {
            using var start = new DesktopStart(withBackend: true);
            var helpdesk = UnityEngine.Object.FindObjectOfType<HelpdeskViewController>();
            var all = Content.Field<AllTicketsView>(helpdesk, "allTicketsView");
            var create = Content.Field<NewTicketView>(helpdesk, "newTicketView");
            var ticket = Content.Field<TicketView>(helpdesk, "ticketView");
            // The list is read only once the all-tickets view is visible; the empty check confirms
            // that a fresh account starts with no tickets.
            Assert.True(PlayerLoop.RunUntil(() => all.Visible));
            var list = Content.Field<Transform>(all, "contentRoot");
            Assert.Empty(Shown<TicketItemButton>(list, "infoTmp"));

            PlayerLoop.Click(Content.Field<Button>(all, "newTicketButton"));
            Content.Field<TMP_InputField>(create, "subjectInputField").text = "Case won't start";
            Content.Field<TMP_InputField>(create, "messageInputField").text = "The ward case stays on its loading screen.";
            PlayerLoop.Click(Content.Field<Button>(create, "sendButton"));
            Assert.True(PlayerLoop.RunUntil(() => Shown<TicketItemButton>(list, "infoTmp").SequenceEqual(new[] { "#1 | Case won't start" })));

            PlayerLoop.Click(Content.Field<Button>(list.GetComponentsInChildren<TicketItemButton>().Single(), "button"));
            Assert.True(ticket.Visible);
            Content.Field<TMP_InputField>(ticket, "messageInputField").text = "It happens in every case.";
            PlayerLoop.Click(Content.Field<Button>(ticket, "messageSendButton"));
            var messages = Content.Field<Transform>(ticket, "contentRoot");
            // Waits until both messages carry a positive Id, which the test takes to mean both
            // came back from the backend; only then are the labels and the stored file compared.
            Assert.True(PlayerLoop.RunUntil(() => ticket.CurrentTicket.Messages.Count == 2 && ticket.CurrentTicket.Messages.All(m => m.Id > 0)));
            Assert.Equal(new[] { "The ward case stays on its loading screen.", "It happens in every case." }, Shown<MessageItemView>(messages, "messageTmp"));

            var account = start.Container.Resolve<PlayfabService>().AuthData.PlayFabId;
            var kept = JsonConvert.DeserializeObject<List<TicketDto>>(File.ReadAllText(Path.Combine(start.Backend.Data, "helpdesk", account + ".json")));
            var saved = Assert.Single(kept);
            Assert.Equal("Case won't start", saved.Subject);
            Assert.Equal(new[] { "The ward case stays on its loading screen.", "It happens in every case." }, saved.Messages.Select(m => m.Text));
        }

        // Two tickets opened while the backend can't be reached both stay queued, and a later start that
        // reaches it sends both.
        [Fact]
        public void TwoTicketsOpenedOfflineAreBothSentOnceTheBackendIsBack()
        {
            // The first start only prepares a data root with backend content. The second reuses it
            // without a backend, so tickets can't be sent. The third reconnects on the same root
            // and must send both.
            string root;
            using (var first = new DesktopStart(withBackend: true))
                root = first.Root;
            using (new DesktopStart(root: root))
            {
                var helpdesk = UnityEngine.Object.FindObjectOfType<HelpdeskViewController>();
                var loading = Content.Field<HelpdeskInitLoadingView>(helpdesk, "helpdeskInitLoadingView");
                var create = Content.Field<NewTicketView>(helpdesk, "newTicketView");
                foreach (var subject in new[] { "Case won't start", "No sound" })
                {
                    // Offline, each ticket is opened from the init loading view's own new-ticket
                    // button.
                    PlayerLoop.Click(Content.Field<Button>(loading, "newTicketButton"));
                    Content.Field<TMP_InputField>(create, "subjectInputField").text = subject;
                    Content.Field<TMP_InputField>(create, "messageInputField").text = "Since this morning.";
                    PlayerLoop.Click(Content.Field<Button>(create, "sendButton"));
                }
            }
            using (new DesktopStart(withBackend: true, root: root))
            {
                var all = Content.Field<AllTicketsView>(UnityEngine.Object.FindObjectOfType<HelpdeskViewController>(), "allTicketsView");
                var list = Content.Field<Transform>(all, "contentRoot");
                // Order() accepts either listing order; the numbers #1 and #2 show that both
                // tickets were sent.
                Assert.True(PlayerLoop.RunUntil(() => Shown<TicketItemButton>(list, "infoTmp").Order().SequenceEqual(new[] { "#1 | Case won't start", "#2 | No sound" })));
            }
        }
    }
}
