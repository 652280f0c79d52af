using System;
using System.Collections.Generic;
using Core.Api.Helpdesk;
using Core.Common;
using Core.Helpdesk.Helpdesk;
using Core.PF;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Supyrb;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Core.Communicator.Helpdesk
{
    public class TicketView : MonoBehaviour
    {
        public delegate void MessageSendDelegate(int ticketId, string message, Opt<string> attachmentLocalPath);

        [SerializeField] private GameObject root;
        [SerializeField] private TextMeshProUGUI titleTmp;

        [Header("Message container")]
        [SerializeField] private MessageItemView messageItemViewPrefab;
        [SerializeField] private Transform contentRoot;
        [SerializeField] private ScrollRect contentScrollRect;

        [Header("Controls")]
        [SerializeField] private Button backButton;

        [Header("Ticket closed")]
        [SerializeField] private GameObject closedTicketWarningRoot;

        [Header("Message input")]
        [SerializeField] private GameObject messageInputRoot;
        [SerializeField] private TMP_InputField messageInputField;
        [SerializeField] private Button messageSendButton;

        [Header("Attachment preview")]
        [SerializeField] private GameObject attachmentPreviewRoot;
        [SerializeField] private Button attachmentRemoveButton;
        [SerializeField] private RectTransform attachmentContainer;
        [SerializeField] private RawImage attachmentPreviewImage;
        [SerializeField] private Button attachmentZoomButton;

        private BigImagePreview _bigImagePreview;

        private Opt<string> _previewLocalPath = Opt<string>.None();

        private Vector2 _attachmentContainerMaxSize;

        public bool Visible => root.activeSelf;

        public TicketDto CurrentTicket { get; private set; }


        private void Awake()
        {
            messageInputField.onSelect.AddListener(_ => Supyrb.Signals.Get<KeyboardOpenSignal>()
                .Dispatch(messageInputField.gameObject, KeyboardAnchorType.Bottom));

            messageInputField.onValueChanged.AddListener(InputFieldListener);

            attachmentRemoveButton.onClick.AddListener(() =>
            {
                _previewLocalPath = Opt<string>.None();
                PreparePreviewWithCheck();
            });

            attachmentZoomButton.onClick.AddListener(() => _bigImagePreview.Show());

            _attachmentContainerMaxSize = attachmentContainer.rect.size;
        }

        private void InputFieldListener(string _)
        {
            CheckSendButton();
        }

        private void CheckSendButton()
        {
            bool interactable = !string.IsNullOrWhiteSpace(messageInputField.text) || _previewLocalPath.IsSome();

            messageSendButton.interactable = interactable;
        }

        public void Init(
            Action onBackButtonPressed,
            MessageSendDelegate messageSend,
            BigImagePreview bigImagePreview
        )
        {
            _bigImagePreview = bigImagePreview;

            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(onBackButtonPressed.Invoke);

            messageSendButton.onClick.RemoveAllListeners();
            messageSendButton.onClick.AddListener(() =>
            {
                messageSend?.Invoke(CurrentTicket.Id, messageInputField.text, _previewLocalPath);
                messageInputField.text = string.Empty;
                _previewLocalPath = Opt<string>.None();
                PreparePreviewWithCheck();
            });
        }

        public void Show(TicketDto ticket, Opt<string> previewLocalPathOpt)
        {
            root.SetActive(true);
            CurrentTicket = ticket;

            messageInputRoot.SetActive(!ticket.Closed);
            closedTicketWarningRoot.SetActive(ticket.Closed);

            messageInputField.text = string.Empty;

            RemoveAllContent();
            SetTitle(ticket);
            Populate(ticket.Messages);

            _previewLocalPath = previewLocalPathOpt;
            if (ticket.Closed)
                _previewLocalPath = Opt<string>.None();
            PreparePreviewWithCheck();
        }

        private void PreparePreviewWithCheck()
        {
            PreparePreview().ContinueWith(CheckSendButton).Forget();
        }

        private async UniTask PreparePreview()
        {
            if (!_previewLocalPath.IsSome(out string path))
            {
                attachmentPreviewRoot.SetActive(false);
                return;
            }

            attachmentPreviewRoot.SetActive(true);

            var loader = new DefaultMediaLoader();

            var res = await loader.LoadTexture2D(path);
            if (res.IsErr(out var ex, out var texture))
            {
                Debug.LogError(ex);
                attachmentPreviewRoot.SetActive(false);
                _previewLocalPath = Opt<string>.None();
                return;
            }

            attachmentPreviewImage.texture = texture;
            PreviewImageHelper.FitImageFrameToTexture(attachmentContainer, texture, _attachmentContainerMaxSize);
            _bigImagePreview.Prepare(texture);
        }

        private void SetTitle(TicketDto ticket)
        {
            UnreadTicketsCache.OnTicketOpen(ticket);
            string title = $"#{ticket.Id}";
            if (!string.IsNullOrWhiteSpace(ticket.Subject))
                title += " | " + ticket.Subject;
            titleTmp.text = title;
        }

        public void UpdateTicket(TicketDto ticket)
        {
            CurrentTicket = ticket;
            SetTitle(ticket);

            RemoveAllContent();
            Populate(ticket.Messages);
        }

        private void Populate(List<MessageDto> messages)
        {
            foreach (var message in messages)
            {
                var item = Object.Instantiate(messageItemViewPrefab, contentRoot, false);

                Action attachmentAction = null;
                if (!string.IsNullOrWhiteSpace(message.Attachment))
                {
                    string lastId = PlayfabAuthData.GetLastLoggedInId();
                    if (!string.IsNullOrWhiteSpace(lastId))
                    {
                        string path = DataSyncManager.GetLocalAttachmentFilePath(
                            lastId,
                            message.SyncHash,
                            DataSyncManager.GetExtensionFromDownloadUrl(message.Attachment),
                            message.FromUser
                        );

                        if (System.IO.File.Exists(path))
                        {
                            attachmentAction = () => _bigImagePreview.Show(path).Forget();
                        }
                    }
                }

                item.Init(
                    message.Text,
                    message.FromUser,
                    message.CreatedAtLocalTime,
                    attachmentAction
                );
            }

            ScrollToBottomWithDelay().Forget();
        }

        private void RemoveAllContent()
        {
            for (int i = contentRoot.childCount - 1; i >= 0; i--)
            {
                Destroy(contentRoot.GetChild(i).gameObject);
            }
        }

        private async UniTaskVoid ScrollToBottomWithDelay()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(contentScrollRect.GetComponent<RectTransform>());
            await UniTask.DelayFrame(2);
            contentScrollRect.verticalNormalizedPosition = 0;
        }

        public void Hide()
        {
            root.SetActive(false);
            _bigImagePreview.Hide();
        }
    }
}
