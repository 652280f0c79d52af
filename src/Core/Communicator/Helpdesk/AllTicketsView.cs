/*
 * Lists helpdesk tickets as item buttons created under a content root, and passes new-ticket, back
 * and ticket-selection presses to callbacks supplied by the caller. Init stores the callbacks.
 * Show rebuilds the list from scratch and activates the root, while Hide only deactivates it.
 * Awake wires the buttons once, and they read the callback fields at press time, so presses before
 * Init do nothing.
 */
#pragma warning disable 0649
using System;
using System.Collections.Generic;
using Core.Api.Helpdesk;
using Core.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Communicator.Helpdesk
{
    public class AllTicketsView : MonoBehaviour
    {
        [SerializeField]
        private GameObject root;

        [SerializeField]
        private Button newTicketButton;

        [SerializeField]
        private Transform contentRoot;

        [SerializeField]
        private TicketItemButton ticketItemButtonPrefab;
        
        [SerializeField]
        private Button backButton;

        private Action _onNewTicketButtonPressed;
        private Action _onBackButtonPressed;
        private Action<int> _onTicketSelected;

        public bool Visible => root.activeSelf;


        private void Awake()
        {
            newTicketButton.onClick.AddListener((() =>
            {
                 _onNewTicketButtonPressed?.Invoke();
            }));
            
            backButton.onClick.AddListener((() =>
            {
                _onBackButtonPressed?.Invoke();
            }));
        }

        public void Init(Action<int> onTicketSelected, Action onNewTicketButtonPressed, Action onBackButtonPressed)
        {
            _onNewTicketButtonPressed = onNewTicketButtonPressed;
            _onBackButtonPressed = onBackButtonPressed;
            _onTicketSelected = onTicketSelected;
        }

        public void Show(List<TicketDto> tickets)
        {
            RemoveAllContent();
            Populate(tickets);

            root.SetActive(true);
        }

        /// <summary>
        /// Each item receives the ticket-selected callback held at this moment, so Init must run
        /// before Show for a selection to reach the caller. An item is marked unread when its Id
        /// appears in the cache's result.
        /// </summary>
        private void Populate(List<TicketDto> tickets)
        {
            var unreadTickets = UnreadTicketsCache.GetUnreadTickets(tickets);
            var ticketInfos = HelpdeskViewController.Convert(tickets);
            
            foreach (var ticketInfo in ticketInfos)
            {
                var button = Instantiate(ticketItemButtonPrefab, contentRoot);
                button.Init(ticketInfo, _onTicketSelected, unreadTickets.Contains(ticketInfo.Id));
            }
        }


        /// <summary>
        /// Walks the children from last to first. Destroy is deferred until the end of the frame,
        /// so the old items stay in the hierarchy next to the new ones until then.
        /// </summary>
        private void RemoveAllContent()
        {
            for (var i = contentRoot.childCount - 1; i >= 0; i--)
            {
                Destroy(contentRoot.GetChild(i).gameObject);
            }
        }

        public void Hide()
        {
            root.SetActive(false);
        }
    }

    /// <summary>
    /// Read-only per-ticket values that Populate passes to each item button.
    /// </summary>
    public class TicketDisplayInfo
    {
        public readonly int Id;
        public readonly string Info;
        public readonly string Status;
        public readonly bool Closed;

        public TicketDisplayInfo(int id, string info, string status, bool closed)
        {
            Id = id;
            Info = info;
            Status = status;
            Closed = closed;
        }
    }
}
