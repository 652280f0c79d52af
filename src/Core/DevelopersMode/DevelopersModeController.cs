/*
 * Gates a developer mode behind a password prompt. A toggle signal opens the panel with empty
 * fields. Confirm compares the typed text against a title-data configuration value: a match hides
 * the panel and dispatches the enabled signal, and a mismatch shows a timed error. The view is
 * fetched with GetComponent, so it must sit on the same GameObject.
 */
using System;
using System.Threading;
using Core.Books;
using Core.PF.TitleData;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Supyrb;
using UnityEngine;
using Zenject;

namespace Core.DevelopersMode
{
    public class DevelopersModeController : MonoBehaviour
    {
        /// <summary>
        /// Holds the token for the pending error timeout. It is replaced on each error, so only the
        /// latest error hides the text.
        /// </summary>
        private CancellationTokenSource _warningCts;
        
        private DevelopersModeView _developersModeView;
        private ToggleDeveloperModePromptSignal _toggleDeveloperModePromptSignal;
        
        [Inject] private PlayfabTitleData _titleData;

        protected void Awake()
        {
            _developersModeView = GetComponent<DevelopersModeView>();
            
            _developersModeView.rejectButton.onClick.AddListener(HideWindow);
            _developersModeView.confirmButton.onClick.AddListener(ConfirmButtonPressed);

            Supyrb.Signals.Get(out _toggleDeveloperModePromptSignal);
            _toggleDeveloperModePromptSignal.AddListener(OnToggleDeveloperModePromptSignal);
        }

        private void OnToggleDeveloperModePromptSignal()
        {
            // Marks the signal consumed before the panel is reset and shown.
            _toggleDeveloperModePromptSignal.Consume();
            
            _developersModeView.passwordInput.text = "";
            _developersModeView.errorText.text = "";
            _developersModeView.SetActivePanel(true);
        }

        private void HideWindow()
        {
            _developersModeView.SetActivePanel(false);
        }

        private void ConfirmButtonPressed()
        {
            // If the key is absent, pass stays null and Equals returns false, so every entry is
            // rejected.
            _titleData.Configurations.TryGetValue("Developers_mode_pass", out string pass);
            bool result = _developersModeView.passwordInput.text.Equals(pass);
            if (result)
            {
                HideWindow();
                Supyrb.Signals.Get<DeveloperModeEnabledSignal>().Dispatch();
            }
            else
            {
                // An empty field and a wrong entry get different message ids. The text is read
                // here, before ClearPassword below empties it.
                ShowError(TextData.Get(string.IsNullOrEmpty(_developersModeView.passwordInput.text) ? 41 : 38)).Forget();
            }
            
            _developersModeView.ClearPassword();
        }

        private async UniTaskVoid ShowError(string description)
        {
            _warningCts?.Cancel();
            _warningCts = new CancellationTokenSource();
            
            _developersModeView.ShowErrorText(true, description);
            
            // Cancelling the previous source makes its pending Delay throw, so that older call
            // never reaches the hide line below.
            await UniTask.Delay(TimeSpan.FromSeconds(2f), cancellationToken: _warningCts.Token);
            
            _developersModeView.ShowErrorText(false);
        }
        
        private void OnDestroy()
        {
            // Cancelling here stops a pending delay from touching the view after destruction.
            _warningCts?.Cancel();
            _warningCts?.Dispose();
            _toggleDeveloperModePromptSignal?.RemoveListener(OnToggleDeveloperModePromptSignal);
        }
    }
}
