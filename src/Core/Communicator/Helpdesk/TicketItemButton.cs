using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Communicator.Helpdesk
{
    public class TicketItemButton : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI infoTmp;
        [SerializeField] private TextMeshProUGUI statusTmp;
        [SerializeField] private Button button;
        [SerializeField] private Image backgroundImage;
        [SerializeField] private GameObject unreadIndicator;

        public void Init(TicketDisplayInfo ticketDisplayInfo, Action<int> onTicketSelected, bool unread)
        {
            infoTmp.text = ticketDisplayInfo.Info;
            statusTmp.text = ticketDisplayInfo.Status;
            if (ticketDisplayInfo.Closed)
            {
                backgroundImage.color = new Color(0.7333f, 0.7333f, 0.7333f, 1f);
            }

            button.onClick.AddListener(() => onTicketSelected?.Invoke(ticketDisplayInfo.Id));

            unreadIndicator.SetActive(unread);
        }
    }
}
