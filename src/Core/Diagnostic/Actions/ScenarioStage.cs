/*
 * Defines the contract shared by scenario stages (visibility, reset, disable, lock and unlock) and
 * the asepsis stage, which builds three buttons on the left panel for hand washing, putting on
 * gloves and disposing of gloves. Each button clears the stage button's chosen state, hides the
 * panel and starts a player-manager animation under a UI lock. When the animation ends it
 * registers a named trigger with the check table controller. Button states and the gloves lock
 * flag are switched so that the put-on and dispose buttons are never enabled by the same action.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.Diagnostic.Actions
{
    public abstract class ScenarioStage : ILockable
    {
        public abstract void SetVisible(bool val);
        public abstract void Reset();

        public abstract void Disable();

        public abstract void Lock();

        public abstract void Unlock();
    }

    public class ScenarioStageAsepsis : ScenarioStage
    {
        private readonly Diagnostic.ScenarioUI.Components.PanelOnlyButtons.PanelButtons _panelButtonsLeft;
        private readonly Diagnostic.ScenarioUI.Components.PanelScenarioSteps.ScenarioStageButton _scenarioStepButton;
        /// <summary>
        /// The buttons sit at index 0 for washing, 1 for putting on gloves and 2 for disposing; the
        /// SetStatus methods find them by these positions, so GenerateUIElements must keep this
        /// order.
        /// </summary>
        private readonly List<GameObject?> _elementsUI = new();
        private readonly DiagnosticController _diagnosticController;
        /// <summary>
        /// True only while this stage has disabled its step button through Lock.
        /// </summary>
        private bool _isLocked;
        private readonly Core.PlayerManager.IPlayerManager _playerManager;

        public ScenarioStageAsepsis(
            Diagnostic.ScenarioUI.Components.PanelScenarioSteps.ScenarioStageButton scenarioStepButton,
            DiagnosticController diagnosticController,
            Core.PlayerManager.IPlayerManager playerManager)
        {
            _diagnosticController = diagnosticController;
            _playerManager = playerManager;
            
            // An exception during setup is logged, and the stage is still constructed.
            try
            {
                _scenarioStepButton = scenarioStepButton;
                _scenarioStepButton.Enable();
                _panelButtonsLeft = _diagnosticController.GetPanelButtons_Left();
            
                GenerateUIElements();
            }
            catch (Exception ex)
            {
                Debug.LogError($"[ScenarioStageAsepsis] Unexpected exception. Check next logs: {ex}");
            }
        }

        public override void SetVisible(bool val)
        {
            foreach (var element in _elementsUI!)
            {
                element!.SetActive(val);
            }

            _panelButtonsLeft!.SetVisibility(val);
        }

        private void GenerateUIElements()
        {
            _scenarioStepButton!.ResetChoosenStatus();

            var washHandsButton = _panelButtonsLeft!.GenerateButton(Books.TextData.Get(369));
            washHandsButton.onPress += () => ExecuteAction();
            _elementsUI.Add(washHandsButton.gameObject);

            var putOnGlovesButton = _panelButtonsLeft.GenerateButton(Books.TextData.Get(373));
            putOnGlovesButton.onPress += () => Execute_PutOnGloves(putOnGlovesButton);
            _elementsUI.Add(putOnGlovesButton.gameObject);

            // кнопка утилизации
            var btnDisposeGloves = _panelButtonsLeft.GenerateButton(Books.TextData.Get(393));
            // The dispose button starts disabled and is enabled once gloves are put on.
            btnDisposeGloves.onPress += Execute_DisposeGloves;
            btnDisposeGloves.Disable();
            _elementsUI.Add(btnDisposeGloves.gameObject);

            // Generated buttons start hidden until SetVisible(true) is called.
            SetVisible(false);
        }

        public void SetStatusHandsWashAndGlovesButtons(bool status)
        {
            // true enables the wash and put-on buttons; false disables only the put-on button, so
            // hand washing stays available while gloves are on.
            if (status)
            {
                var buttonWash = _elementsUI[0]!.GetComponent<Diagnostic.ScenarioUI.Components.PanelOnlyButtons.PanelButton>();
                buttonWash.Enable();

                var buttonPickGloves = _elementsUI[1]!.GetComponent<Diagnostic.ScenarioUI.Components.PanelOnlyButtons.PanelButton>();
                buttonPickGloves.Enable();
            }
            else
            {
                var buttonPickGloves = _elementsUI[1]!.GetComponent<Diagnostic.ScenarioUI.Components.PanelOnlyButtons.PanelButton>();
                buttonPickGloves.Disable();
            }
        }

        public void SetStatusDisposeGlovesButton(bool status)
        {
            var buttonDisposeGloves = _elementsUI[2]!.GetComponent<Diagnostic.ScenarioUI.Components.PanelOnlyButtons.PanelButton>();

            if (status)
            {
                buttonDisposeGloves.Enable();
            }
            else
            {
                buttonDisposeGloves.Disable();
            }
        }

        private void ExecuteAction()
        {
            _scenarioStepButton!.ResetChoosenStatus();

            SetVisible(false);

            WashHands().Forget();
        }

        public void Execute_PutOnGloves(Diagnostic.ScenarioUI.Components.PanelOnlyButtons.PanelButton button)
        {
            try
            {
                // Gloves lock and button states are set here before the animation starts, and
                // PutOnGloves sets them again when it finishes.
                _diagnosticController.assets.gloves.SetLocked(true);

                SetStatusHandsWashAndGlovesButtons(false);
                SetStatusDisposeGlovesButton(true);

                _scenarioStepButton!.ResetChoosenStatus();
                SetVisible(false);
                PutOnGloves().Forget();
            }
            catch (Exception ex)
            {
                Debug.LogError(string.Format(
                    "Failed to Execute_PutOnGloves: {0}",
                    ex
                ));
            }
        }

        private void Execute_DisposeGloves()
        {
            SetStatusHandsWashAndGlovesButtons(true);
            SetStatusDisposeGlovesButton(false);

            _scenarioStepButton!.ResetChoosenStatus();
            SetVisible(false);
            // DisposeGloves runs synchronously up to its first await, so the unlock below happens
            // while the animation is still playing; DisposeGloves unlocks again when it is done.
            DisposeGloves().Forget();
            _diagnosticController.assets.gloves.SetLocked(false);
        }

        private async UniTask DisposeGloves(CancellationToken token = default)
        {
            _diagnosticController.LockUI();

            await _playerManager.DisposeGlovesAnimation(token);

            // The trigger is registered only after the animation has finished, with the same three
            // flags that every action of this stage passes.
            _diagnosticController.checkTableController.RegisterTriggerInvoke("PutOffGloves", true, true, true);

            SetStatusDisposeGlovesButton(false);
            SetStatusHandsWashAndGlovesButtons(true);
            _diagnosticController.UnlockUI(false);

            _diagnosticController.assets.gloves.SetLocked(false);
        }

        private async UniTask WashHands(CancellationToken token = default)
        {
            _diagnosticController.LockUI();


            await _playerManager.ActivateWashHandsAnimation(token);

            _diagnosticController.checkTableController.RegisterTriggerInvoke("HandsWashing", true, true, true);

            _diagnosticController.UnlockUI(false);
        }

        public async UniTask PutOnGloves(CancellationToken token = default)
        {
            try
            {
                _diagnosticController.assets.gloves.SetLocked(true);
                
                _diagnosticController.LockUI();

                await _playerManager.ActivateGlovesAnimation(token);

                _diagnosticController.checkTableController.RegisterTriggerInvoke("PutOnGloves", true, true, true);

                SetStatusDisposeGlovesButton(true);
                SetStatusHandsWashAndGlovesButtons(false);

                _diagnosticController.UnlockUI(false);
            }
            catch (Exception ex)
            {
                Debug.LogError($"[ScenarioStageAsepsis] Failed to PutOnGloves: {ex.Message})");
            }
        }

        public override void Disable()
        {
            _scenarioStepButton!.Disable(true);
        }

        public override void Reset()
        {
            // Reset destroys the buttons and empties the list, and the index-based SetStatus
            // methods throw on an empty list.
            _isLocked = false;
            ResetUI();
        }

        private void ResetUI()
        {
            foreach (var element in _elementsUI)
            {
                if (element != null)
                {
                    UnityEngine.Object.Destroy(element);
                }
            }

            _elementsUI.Clear();
        }

        public override void Lock()
        {
            // Lock acts only on an enabled button and records that it did so; if the button was
            // already disabled, _isLocked stays false and Unlock leaves the button disabled.
            if (!_isLocked && _scenarioStepButton!.IsEnabled)
            {
                _scenarioStepButton.Disable(false);
                _isLocked = true;
            }
        }

        public override void Unlock()
        {
            if (_isLocked)
            {
                _scenarioStepButton!.Enable();
                _isLocked = false;
            }
        }
    }
}
