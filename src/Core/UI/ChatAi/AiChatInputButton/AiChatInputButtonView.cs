/*
 * Unity component that exposes the chat input area's buttons as plain C# events and switches which
 * of them is visible. Awake connects the send and skip clicks and the record button's pointer and
 * drag callbacks to these events, dropping the PointerEventData except for begin-drag and drag.
 * The states' Show calls then select exactly one of the four widgets through ChangeViewState.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Core.UI.ChatAi.AiChatInputButton
{
    public class AiChatInputButtonView : MonoBehaviour 
    {
        [SerializeField] public AiChatInputRecordButtonViewController recordButtonViewController;
        [SerializeField] public Button sendButton;
        [SerializeField] public GameObject loadIndicator;
        [SerializeField] public Button skipButton;

        public event Action OnSendButtonPressed;
        public event Action OnSkipButtonPressed;
        public event Action OnRecordButtonPressed;
        public event Action OnRecordButtonReleased;
        public event Action<PointerEventData> OnRecordButtonBeginDrag;
        public event Action<PointerEventData> OnRecordButtonDrag;
        public event Action OnRecordButtonEndDrag;

        #region Unity Event functions

        private void Awake()
        {
            sendButton.onClick.AddListener(() => OnSendButtonPressed?.Invoke());
            skipButton.onClick.AddListener(() => OnSkipButtonPressed?.Invoke());
            // The lambdas read this view's events when they fire, so subscribers added after Awake
            // still receive the record button's input.
            recordButtonViewController.OnPressed += _ => OnRecordButtonPressed?.Invoke();
            recordButtonViewController.OnReleased += _ => OnRecordButtonReleased?.Invoke();
            recordButtonViewController.OnStartDrag += e => OnRecordButtonBeginDrag?.Invoke(e);
            recordButtonViewController.OnDragging += e => OnRecordButtonDrag?.Invoke(e);
            recordButtonViewController.OnFinishDrag += _ => OnRecordButtonEndDrag?.Invoke();

        }

        private void OnDestroy()
        {
            // Clears every listener on the two buttons and the record button, including ones added
            // elsewhere, so nothing keeps calling into a destroyed view.
            sendButton.onClick?.RemoveAllListeners();
            skipButton.onClick?.RemoveAllListeners();
            recordButtonViewController.RemoveAllListeners();
        }

        #endregion
        
        /// <summary>
        /// Each widget is active only when its state matches, so exactly one of record, send,
        /// loading and skip shows; the record button toggles its parent object rather than itself.
        /// </summary>
        private void ChangeViewState(ViewState viewState)
        {
            recordButtonViewController.SetActive(viewState == ViewState.Record);
            sendButton.gameObject.SetActive(viewState == ViewState.Send);
            loadIndicator.gameObject.SetActive(viewState == ViewState.Loading);
            skipButton.gameObject.SetActive(viewState == ViewState.Skip);
        }
        
        public void ShowRecordButton()
        {
            ChangeViewState(ViewState.Record);
        }
        public void ShowSendButton()
        {
            ChangeViewState(ViewState.Send);
        }
        public void ShowLoading()
        {
            ChangeViewState(ViewState.Loading);
        }
        public void ShowSkipButton()
        {
            ChangeViewState(ViewState.Skip);
        }

        private enum ViewState
        {
            Record,
            Send,
            Loading,
            Skip
        }
    }
}
