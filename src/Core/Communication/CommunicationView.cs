/*
 * Drives the communication screen's canvas. On launch it tries to set up the AI chat, shows the
 * canvas and fills the disease history; on finish it clears the panels and hides everything.
 * ToggleAiChatCounterButtons picks the dialog mode: true builds the universal panel's dialogs and
 * false shows the AI chat. _aiChatWasEnabled records whether AI chat may be used in this scenario.
 * Connection changes switch modes only while that flag is set, and a disable request from the chat
 * clears it until the next launch.
 */
using System;
using System.Threading;
using Core.Diagnostic.Data.AiChat;
using Core.ArtificialIntelligence;
using Core.Blackout;
using Core.Common;
using Core.Signals;
using Core.SpeechKit;
using Core.UI;
using Core.UI.DiseaseHistoryTablet;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;
using Object = UnityEngine.Object;

namespace Core.Communication
{
    public class CommunicationView : MonoBehaviour
    {
        /// <summary>
        /// Unwrap expects the modules option to be set, which is why OnConnection checks IsNone
        /// before it reaches them.
        /// </summary>
        private CommunicationModules Modules => _modulesProvider.CommunicationModules.Unwrap();

        [Inject] private readonly CommunicationModulesProvider _modulesProvider;
        [Inject] private readonly Language _language;
        [Inject] private readonly IBlackout _blackout;
        [SerializeField] private GameObject canvas;

        [SerializeField] public UiButton homeButton;
        [SerializeField] public UiButton finishButton;

        [SerializeField] private CommunicationUniversalPanelViewController universalPanel;

        [SerializeField] private ToggleButton diseaseHistoryToggleButton;
        [SerializeField] public CommunicationDiseaseHistoryPanelViewController diseaseHistory;
        [SerializeField] public AiChatPanel aiChatPanel;

        private CommunicationRuntimeData Data => Modules.Data;

        private ConnectionSignal _connectionSignal;
        /// <summary>
        /// True only when AI chat initialised for this scenario and has not been disabled since;
        /// OnConnection switches modes only while it is set.
        /// </summary>
        private bool _aiChatWasEnabled;
        /// <summary>
        /// Current mode: true while the AI chat is shown, false while the panel dialogs are shown.
        /// </summary>
        private bool _aiChatEnabled;

        public bool IsVisible => canvas.activeSelf;

        private CancellationTokenSource _changeCameraCts;
        /// <summary>
        /// LockUI sets this during patient speech; UnlockUI clears it and also re-enables the
        /// cursor through ToggleCursorSignal.
        /// </summary>
        public bool IsBlocked { get; set; }

        private void Awake()
        {
            Supyrb.Signals.Get(out _connectionSignal);
            _connectionSignal.AddListener(OnConnection);

            // The canvas starts hidden; ScenarioLaunching shows it.
            SetCanvasStatus(false);

            diseaseHistoryToggleButton.AssignActions(
                () => diseaseHistory.ToggleVisibility(true),
                () => diseaseHistory.ToggleVisibility(false)
            );
            // Keeps the toggle button in step with the panel when the panel's visibility changes
            // through another path.
            diseaseHistory.OnChangeVisibility += visible =>
            {
                if (visible)
                {
                    diseaseHistoryToggleButton.Activate(true);
                }
                else
                {
                    diseaseHistoryToggleButton.Deactivate(true);
                }
            };

            aiChatPanel.OnRequestToDisable += DisableAiChatPanelUntilScenarioFinish;
            aiChatPanel.OnPatientSpeech += OnAiChatPanelPatientSpeech;
        }

        /// <summary>
        /// The UI stays locked for the whole patient speech and is unlocked in finally, so a failed
        /// speech still frees it; the error is logged and not rethrown.
        /// </summary>
        private async UniTask OnAiChatPanelPatientSpeech(LlmTtsDialog dialog)
        {
            LockUI();
            try
            {
                Modules.PatientController.SetSkipDialogModeEnabled(false);
                await Modules.PatientController.PatientAiSpeech(dialog);
            }
            catch (Exception e)
            {
                Debug.LogError("[AiChatPanel] Error PlayPatientSpeech: " + e.Message);
            }
            finally
            {
                UnlockUI();
            }
        }

        private void UniversalPanelExternalClose() => universalPanel.ExternalClose();

        public void SetCanvasStatus(bool status)
        {
            canvas.SetActive(status);
        }

        public void ScenarioLaunching(Res languagePackageProcessRes, bool olympiadMode)
        {
            // The AI chat is set up before the canvas is shown, so the dialog mode is already
            // chosen when the canvas appears.
            TryInitAiChatPanel(languagePackageProcessRes, olympiadMode);
            SetCanvasStatus(true);
            diseaseHistory.ShowCommonInfo(Data.ScenarioSelectorData, Data.ScenarioRuntimeData);
        }

        public void ScenarioFinishing()
        {
            // Cancels any pending camera change; the token source may still be null.
            _changeCameraCts?.Cancel();
            diseaseHistory.Clear();
            universalPanel.ClearScrollbarPositions();
            universalPanel.CleanContent();
            UniversalPanelExternalClose();
            diseaseHistoryToggleButton.Deactivate();
            SetCanvasStatus(false);
            aiChatPanel.Finish();
        }

        private void TryInitAiChatPanel(Res languagePackageProcessRes, bool olympiadMode)
        {
            if (aiChatPanel == null)
            {
                return;
            }

            // AI chat is disabled when the language package result is an error or the session
            // marks the network unstable (the flag defaults to stable); otherwise the result of
            // Init decides.
            if (languagePackageProcessRes.IsErr(out var initFailureReason))
            {
                _aiChatWasEnabled = false;
                Debug.Log($"[AiChatPanel] Unable to init: {initFailureReason}");
            } else if (!SessionData.Get(SessionData.Key.IsNetworkStable, true))
            {
                _aiChatWasEnabled = false;
                Debug.Log($"[AiChatPanel] Unable to init: network is unstable");
            }
            else
            {
                {
                    var patientVoiceConfig = Speaker.GetVoiceConfigFromLanguage(CharacterType.Patient,
                        Modules.Speaker.GetCharacterTypeGender(CharacterType.Patient), _language.CurrentLanguage);
                    // Init returns a result, and AI chat counts as enabled only when that result
                    // is not an error.
                    _aiChatWasEnabled = !aiChatPanel.Init(
                        new ReportCheckTableExecutor(_modulesProvider.CommunicationModules.Unwrap()),
                        new PatientActionExecutor(_blackout, _modulesProvider.CommunicationModules.Unwrap()),
                        Data.CheckTableTracker.CheckTable, Data.ScenarioRuntimeData, patientVoiceConfig, olympiadMode).IsErr(out var aiChatInitFailureReason);
                    if (!_aiChatWasEnabled)
                    {
                        Debug.Log($"[AiChatPanel] Unable to init: {aiChatInitFailureReason}");
                    }
                }
            }

            // The chat is hidden first; ToggleAiChatCounterButtons then shows it again when AI
            // chat is enabled, or builds the panel dialogs when it is not.
            aiChatPanel.SetVisible(false);
            ToggleAiChatCounterButtons(!_aiChatWasEnabled);
        }

        /// <summary>
        /// Switches to the panel dialogs and clears _aiChatWasEnabled, so connection changes cannot
        /// bring the AI chat back until TryInitAiChatPanel runs on the next launch.
        /// </summary>
        private void DisableAiChatPanelUntilScenarioFinish()
        {
            ToggleAiChatCounterButtons(true);
            _aiChatWasEnabled = false;
        }

        /// <summary>
        /// Does nothing unless the UI is locked, so the cursor signal is sent once per lock.
        /// </summary>
        public void UnlockUI()
        {
            if (IsBlocked == false)
            {
                return;
            }

            Supyrb.Signals.Get<ToggleCursorSignal>()
                .Dispatch(true, "UnlockUI");
            IsBlocked = false;
        }

        /// <summary>
        /// Only sets the flag; locking sends no cursor signal.
        /// </summary>
        public void LockUI()
        {
            if (IsBlocked)
            {
                return;
            }

            IsBlocked = true;
        }

        private void OnConnection(bool connected)
        {
            if (_modulesProvider.CommunicationModules.IsNone())
            {
                return;
            }

            if (!_aiChatWasEnabled)
            {
                return;
            }

            // Losing the connection switches to the panel dialogs and regaining it returns to the
            // AI chat. For example, connected false gives status true, which runs
            // ActivatePanelDialogs.
            ToggleAiChatCounterButtons(!connected);
        }

        /// <summary>
        /// The argument is inverted: status true selects the panel dialogs and false selects the AI
        /// chat, and _aiChatEnabled stores the opposite of status.
        /// </summary>
        private void ToggleAiChatCounterButtons(bool status)
        {
            _aiChatEnabled = !status;

            if (_aiChatEnabled)
            {
                ActivateAiChat();
            }
            else
            {
                ActivatePanelDialogs();
            }
        }

        private void ActivatePanelDialogs()
        {
            UniversalPanelExternalClose();
            aiChatPanel.SetVisible(false);
            // The universal panel is closed and the chat hidden before the build, and
            // ActivatePanelDialogs itself is handed to the builder payload as a callback.
            UniversalPanelBuilderForDialogs.BuildDialogs(
                _modulesProvider.CommunicationModules.Unwrap(),
                new UniversalPanelDialogBuilderPayload(universalPanel, null, ActivatePanelDialogs)
            );
        }

        private void ActivateAiChat()
        {
            UniversalPanelExternalClose();
            aiChatPanel.SetVisible(true);
        }

        /// <summary>
        /// The hotkeys work only while the canvas is visible and the chat input has no focus, so
        /// typing P or Q into the chat does not trigger them.
        /// </summary>
        private void Update()
        {
            if (!canvas.activeSelf)
            {
                return;
            }
            if (aiChatPanel != null && aiChatPanel.IsInputFocused)
            {
                return;
            }
            if (Application.isEditor && Input.GetKeyDown(KeyCode.P))
            {
                // Passing the current mode flips it. While the AI chat is on, _aiChatEnabled is
                // true, so status true selects the panel dialogs, and the reverse. This works only
                // in the editor.
                ToggleAiChatCounterButtons(_aiChatEnabled);
            }
            if (Input.GetKeyDown(KeyCode.Q))
            {
                diseaseHistoryToggleButton.Activate();
            }
        }

        /// <summary>
        /// Cancels pending work and removes the signal listener and the chat event handlers added
        /// in Awake.
        /// </summary>
        private void OnDestroy()
        {
            _changeCameraCts?.Cancel();

            _connectionSignal?.RemoveListener(OnConnection);

            aiChatPanel.OnRequestToDisable -= DisableAiChatPanelUntilScenarioFinish;
            aiChatPanel.OnPatientSpeech -= OnAiChatPanelPatientSpeech;
        }
    }
}
