using System;
using Core.Common;
using Core.Helpdesk.Helpdesk;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Supyrb;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Communicator.Helpdesk
{
    public class NewTicketView : MonoBehaviour
    {
        public delegate void TicketSendDelegate(string subject, string message, Opt<string> attachmentLocalPath);

        [SerializeField] private GameObject root;
        [SerializeField] private TMP_InputField subjectInputField;
        [SerializeField] private TMP_InputField messageInputField;
        [SerializeField] private Button sendButton;
        [SerializeField] private Button backButton;

        [Header("Attachment preview")]
        [SerializeField] private GameObject attachmentPreviewRoot;
        [SerializeField] private Button attachmentRemoveButton;
        [SerializeField] private RectTransform attachmentContainer;
        [SerializeField] private RawImage attachmentPreviewImage;
        [SerializeField] private Button attachmentZoomButton;

        private BigImagePreview _bigImagePreview;

        private Opt<string> _previewLocalPath = Opt<string>.None();

        private Vector2 _attachmentContainerMaxSize;


        private void Awake()
        {
            subjectInputField.onValueChanged.AddListener(InputFieldListener);
            subjectInputField.onSelect.AddListener(_ => Supyrb.Signals.Get<KeyboardOpenSignal>()
                .Dispatch(subjectInputField.gameObject, KeyboardAnchorType.Top));

            messageInputField.onValueChanged.AddListener(InputFieldListener);
            messageInputField.onSelect.AddListener(_ => Supyrb.Signals.Get<KeyboardOpenSignal>()
                .Dispatch(messageInputField.gameObject, KeyboardAnchorType.Top));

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
            bool interactable = !string.IsNullOrWhiteSpace(subjectInputField.text) &&
                                (!string.IsNullOrWhiteSpace(messageInputField.text) || _previewLocalPath.IsSome());

            sendButton.interactable = interactable;
        }

        public void Init(TicketSendDelegate onTicketSend, Action onBackButtonPressed, BigImagePreview bigImagePreview)
        {
            _bigImagePreview = bigImagePreview;

            sendButton.onClick.RemoveAllListeners();
            sendButton.onClick.AddListener(() => onTicketSend?.Invoke(
                subjectInputField.text,
                messageInputField.text,
                _previewLocalPath));

            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(() => onBackButtonPressed?.Invoke());
        }

        public void Show(Opt<string> previewLocalPathOpt)
        {
            subjectInputField.text = string.Empty;
            messageInputField.text = string.Empty;
            root.SetActive(true);

            _previewLocalPath = previewLocalPathOpt;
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

        public void Hide()
        {
            root.SetActive(false);
            _bigImagePreview.Hide();
        }
    }
}
