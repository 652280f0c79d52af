/*
 * Builds a column of patient-command buttons on the left diagnostic panel for posture, hands, head
 * and clothing, and enables or disables them to match the patient's current state. The constructor
 * gathers the controllers and creates every button hidden. SetVisible shows the buttons and
 * recomputes which ones are enabled. A press hides the panel, locks the UI, and awaits either a
 * patient animation (ExecuteAction) or a blackout-covered clothing change (ClothesUp/ClothesOff).
 * It then unlocks and recomputes the enabled state for the next time the panel is shown. In table
 * mode only the lying buttons are shown, plus an extra knees button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Blackout;
using Core.Books;
using Core.Books.V2.Source;
using Core.Diagnostic.Characters.Patient;
using Core.Diagnostic.ScenarioUI.Components.PanelOnlyButtons;
using Core.Diagnostic.ScenarioUI.Components.PanelScenarioSteps;
using Core.Signals;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.Diagnostic.Actions
{
    public class ScenarioStageCommands : ScenarioStage
    {
        /// <summary>
        /// Holds the GameObject of every generated button in creation order. SetVisible,
        /// DeactivateAllButtons, CheckPositionButtonsIfWeightscale and ResetUI all loop over this
        /// list, so a button missing from it would not be shown, hidden, enabled or destroyed with
        /// the rest.
        /// </summary>
        private readonly List<GameObject> _allCommandButtons = new();
        private readonly IBlackout _blackout;
        private readonly DiagnosticController _diagnosticController;
        private readonly PanelButtons _panelButtonsLeft;
        private readonly PatientController _patientController;
        private readonly ScenarioStageButton _scenarioStepButton;
        /// <summary>
        /// The button fields are assigned once in GenerateUIElements. _btnLieWithKnees is created
        /// only in table mode and stays null otherwise; every use of it in
        /// EnableOrDisablePositionButtons sits inside the table-mode branch.
        /// </summary>
        private PanelButton _btnClothesOff;

        private PanelButton _btnClothesUp;
        private PanelButton _btnHandsDown;
        private PanelButton _btnHandsOnChest;
        private PanelButton _btnHandsPalmsDown;
        private PanelButton _btnHandsPalmsUp;
        private PanelButton _btnHandsUp;
        private PanelButton _btnHeadLeft;
        private PanelButton _btnHeadRight;
        private PanelButton _btnHeadStraight;
        private PanelButton _btnLieDown;
        private PanelButton _btnLieLeftSide;
        private PanelButton _btnLieRightSide;
        private PanelButton _btnLieWithKnees;
        private PanelButton _btnSitDown;
        private PanelButton _btnSitForward;
        private PanelButton _btnStand;
        /// <summary>
        /// True only between a Lock call that actually disabled the stage button and the next
        /// Unlock, Disable or Reset. This lets Unlock re-enable only a button that Lock itself
        /// disabled.
        /// </summary>
        private bool _isLocked;

        public ScenarioStageCommands(ScenarioStageButton scenarioStepButton, IBlackout blackout,
            DiagnosticController diagnosticController)
        {
            // Any exception during setup is logged rather than rethrown, so the object still gets
            // constructed, possibly with some fields unset and no buttons generated.
            try
            {
                _diagnosticController = diagnosticController;
                _blackout = blackout;
                // Cached here; ExecuteAction and EnableOrDisablePositionButtons return early when
                // it is null.
                _patientController = _diagnosticController.assets.patientController;
                _scenarioStepButton = scenarioStepButton;
                _scenarioStepButton.Enable();
                _panelButtonsLeft = _diagnosticController.GetPanelButtons_Left();
                // Must run last, because it needs _panelButtonsLeft, _scenarioStepButton and
                // _diagnosticController to be assigned already.
                GenerateUIElements();
            }
            catch (Exception e)
            {
                Debug.LogError("[ScenarioStageCommands] Unexpected exception. Check next logs...: " + e);
            }
        }

        /// <summary>
        /// Activates or deactivates every generated button, then the panel itself. The
        /// enabled-state refresh runs after the loop because in table mode it deactivates all
        /// buttons again and reactivates only the lying ones, overriding the loop.
        /// </summary>
        public override void SetVisible(bool val)
        {
            foreach (GameObject btn in _allCommandButtons)
                btn.SetActive(val);

            if (val)
            {
                EnableOrDisablePositionButtons();
                EnableOrDisableChothes();
            }

            _panelButtonsLeft.SetVisibility(val);
        }

        private void GenerateUIElements()
        {
            // Each button below takes its label from TextData by numeric id. Its onPress lambda
            // starts the async action with Forget, so the press handler returns at once while the
            // animation continues. Each lambda reads its own field, which is already assigned
            // before any press can happen.
            _scenarioStepButton.ResetChoosenStatus();

            _btnStand = _panelButtonsLeft.GenerateButton(TextData.Get(104));
            _btnStand.onPress = () =>
            {
                // resetHands is true here and for SitDown, SitForward, LieDown and LieLeftSide, so
                // raised hands are lowered before the posture changes. LieRightSide and the hand
                // and head buttons leave the hands as they are.
                ExecuteAction(PatientAnimCommands.Stand, _btnStand, true).Forget();
            };
            _allCommandButtons.Add(_btnStand.gameObject);


            _btnSitDown = _panelButtonsLeft.GenerateButton(TextData.Get(105));
            _btnSitDown.onPress = () =>
            {
                ExecuteAction(PatientAnimCommands.SitDown, _btnSitDown, true).Forget();
            };
            _allCommandButtons.Add(_btnSitDown.gameObject);

            _btnSitForward = _panelButtonsLeft.GenerateButton(TextData.Get(192));
            _btnSitForward.onPress = () =>
            {
                ExecuteAction(PatientAnimCommands.SitLeanForward, _btnSitForward, true).Forget();
            };
            _allCommandButtons.Add(_btnSitForward.gameObject);


            string btnLieDownText = TextData.Get(429);
            _btnLieDown = _panelButtonsLeft.GenerateButton(btnLieDownText);
            _btnLieDown.onPress = () =>
            {
                ExecuteAction(PatientAnimCommands.LieDown, _btnLieDown, true).Forget();
            };
            _allCommandButtons.Add(_btnLieDown.gameObject);

            _btnLieLeftSide = _panelButtonsLeft.GenerateButton(TextData.Get(191));
            _btnLieLeftSide.onPress = () =>
            {
                ExecuteAction(PatientAnimCommands.LieLeftSide, _btnLieLeftSide, true).Forget();
            };
            _allCommandButtons.Add(_btnLieLeftSide.gameObject);

            _btnLieRightSide = _panelButtonsLeft.GenerateButton(TextData.Get(430));
            _btnLieRightSide.onPress = () =>
            {
                ExecuteAction(PatientAnimCommands.LieRightSide, _btnLieRightSide).Forget();
            };
            _allCommandButtons.Add(_btnLieRightSide.gameObject);


            _btnHandsDown = _panelButtonsLeft.GenerateButton(TextData.Get(96));
            _btnHandsDown.onPress = () =>
            {
                ExecuteAction(PatientAnimCommands.HandsDown, _btnHandsDown).Forget();
            };
            _allCommandButtons.Add(_btnHandsDown.gameObject);

            _btnHandsUp = _panelButtonsLeft.GenerateButton(TextData.Get(97));
            _btnHandsUp.onPress = () =>
            {
                ExecuteAction(PatientAnimCommands.HandsBehindHead, _btnHandsUp).Forget();
            };
            _allCommandButtons.Add(_btnHandsUp.gameObject);


            _btnHandsPalmsUp = _panelButtonsLeft.GenerateButton(TextData.Get(98));
            _btnHandsPalmsUp.onPress = () =>
            {
                ExecuteAction(PatientAnimCommands.HandsForwardPalmsUp, _btnHandsPalmsUp).Forget();
            };
            _allCommandButtons.Add(_btnHandsPalmsUp.gameObject);


            _btnHandsPalmsDown = _panelButtonsLeft.GenerateButton(TextData.Get(99));
            _btnHandsPalmsDown.onPress = () =>
            {
                ExecuteAction(PatientAnimCommands.HandsForwardPalmsDown, _btnHandsPalmsDown).Forget();
            };
            _allCommandButtons.Add(_btnHandsPalmsDown.gameObject);

            _btnHandsOnChest = _panelButtonsLeft.GenerateButton(TextData.Get(100));
            _btnHandsOnChest.onPress = () =>
            {
                ExecuteAction(PatientAnimCommands.HandsOnChest, _btnHandsOnChest).Forget();
            };
            _allCommandButtons.Add(_btnHandsOnChest.gameObject);

            _btnHeadStraight = _panelButtonsLeft.GenerateButton(TextData.Get(101));
            _btnHeadStraight.onPress = () =>
            {
                ExecuteAction(PatientAnimCommands.HeadStraight, _btnHeadStraight).Forget();
            };
            _allCommandButtons.Add(_btnHeadStraight.gameObject);


            _btnHeadRight = _panelButtonsLeft.GenerateButton(TextData.Get(102));
            _btnHeadRight.onPress = () =>
            {
                ExecuteAction(PatientAnimCommands.HeadRight, _btnHeadRight).Forget();
            };
            _allCommandButtons.Add(_btnHeadRight.gameObject);

            _btnHeadLeft = _panelButtonsLeft.GenerateButton(TextData.Get(103));
            _btnHeadLeft.onPress = () =>
            {
                ExecuteAction(PatientAnimCommands.HeadLeft, _btnHeadLeft).Forget();
            };
            _allCommandButtons.Add(_btnHeadLeft.gameObject);


            // The clothing buttons bypass ExecuteAction and use their own blackout-covered flows.
            _btnClothesOff = _panelButtonsLeft.GenerateButton(TextData.Get(118));
            _btnClothesOff.onPress = () =>
            {
                ClothesOff(_btnClothesOff).Forget();
            };
            _allCommandButtons.Add(_btnClothesOff.gameObject);


            _btnClothesUp = _panelButtonsLeft.GenerateButton(TextData.Get(119));
            _btnClothesUp.onPress = () =>
            {
                ClothesUp(_btnClothesUp).Forget();
            };
            _allCommandButtons.Add(_btnClothesUp.gameObject);

            // The knees button exists only in table mode and is appended last, so it sits at the
            // end of _allCommandButtons.
            if (_diagnosticController.SelectorData.IsTableMode())
            {
                _btnLieWithKnees = _panelButtonsLeft.GenerateButton(TextData.Get(431));
                _btnLieWithKnees.onPress = () =>
                {
                    ExecuteAction(PatientAnimCommands.LieWithKnees, _btnLieWithKnees).Forget();
                };
                _allCommandButtons.Add(_btnLieWithKnees.gameObject);
            }

            // Leaves the stage hidden after creation. With false, SetVisible skips the
            // enabled-state refresh, so the buttons keep whatever state GenerateButton gave them.
            SetVisible(false);
        }

        /// <summary>
        /// Keeps exactly one clothing button enabled: when the patient is naked only ClothesUp is
        /// usable, otherwise only ClothesOff.
        /// </summary>
        private void EnableOrDisableChothes()
        {
            if (_diagnosticController.assets.patientController.IsNaked)
            {
                _btnClothesUp.Enable();
                _btnClothesOff.Disable();
                return;
            }

            _btnClothesUp.Disable();
            _btnClothesOff.Enable();
        }


        /// <summary>
        /// Enables every generated button through its PanelButton component (objects without one
        /// are skipped by the null-conditional). It then applies the clothing rule and disables all
        /// hand and head buttons, so at the weight scale only posture and clothing commands stay
        /// usable.
        /// </summary>
        public void CheckPositionButtonsIfWeightscale()
        {
            foreach (GameObject btn in _allCommandButtons)
                btn.GetComponent<PanelButton>()?.Enable();
            EnableOrDisableChothes();
            _btnHandsDown.Disable();
            _btnHandsUp.Disable();
            _btnHeadLeft.Disable();
            _btnHeadRight.Disable();
            _btnHeadStraight.Disable();
            _btnHandsOnChest.Disable();
            _btnHandsPalmsDown.Disable();
            _btnHandsPalmsUp.Disable();
        }

        /// <summary>
        /// Only deactivates the objects; each PanelButton keeps its enabled or disabled state.
        /// </summary>
        private void DeactivateAllButtons()
        {
            foreach (GameObject btn in _allCommandButtons)
                btn.gameObject.SetActive(false);
        }

        /// <summary>
        /// Works in three passes: posture, then hands, then head. In each pass the button matching
        /// the current state is disabled so the same command cannot be issued twice. For example, a
        /// non-table patient in LieLeftSide gets LieLeftSide and HandsUp disabled and Stand,
        /// SitDown, SitForward, LieDown and LieRightSide enabled.
        /// </summary>
        private void EnableOrDisablePositionButtons()
        {
            if (_patientController == null)
                return;

            // Set to true first; only the non-table SitDown case turns it back to false, so every
            // other outcome leaves the Step10Ending sit-down button enabled.
            _diagnosticController.View.Step10Ending.SetSitDownButtonStatus(true);
            PatientPose poseState = _patientController.CurrentPosition;
            string handState = _patientController.CurrentPositionHands;
            string headState = _patientController.CurrentPositionHead;

            // Every case in this branch returns, so the hand and head passes below never run in
            // table mode. Those buttons stay hidden after DeactivateAllButtons.
            if (_diagnosticController.SelectorData.IsTableMode())
            {
                DeactivateAllButtons();
                _btnLieDown.gameObject.SetActive(true);
                _btnLieLeftSide.gameObject.SetActive(true);
                _btnLieRightSide.gameObject.SetActive(true);
                _btnLieWithKnees.gameObject.SetActive(true);
                switch (poseState)
                {
                    case PatientPose.LieDown:
                        _btnLieDown.Disable();
                        _btnLieLeftSide.Enable();
                        _btnLieRightSide.Enable();
                        _btnLieWithKnees.Enable();
                        return;
                    // LieFlat is handled the same as LieDown: the plain lie button is the one
                    // disabled.
                    case PatientPose.LieFlat:
                        _btnLieDown.Disable();
                        _btnLieLeftSide.Enable();
                        _btnLieRightSide.Enable();
                        _btnLieWithKnees.Enable();
                        return;
                    case PatientPose.LieLeftSide:
                        _btnLieLeftSide.Disable();
                        _btnLieDown.Enable();
                        _btnLieRightSide.Enable();
                        _btnLieWithKnees.Enable();
                        return;
                    case PatientPose.LieRightSide:
                        _btnLieRightSide.Disable();
                        _btnLieDown.Enable();
                        _btnLieLeftSide.Enable();
                        _btnLieWithKnees.Enable();
                        return;
                    case PatientPose.LieWithKnees:
                        _btnLieWithKnees.Disable();
                        _btnLieDown.Enable();
                        _btnLieRightSide.Enable();
                        _btnLieLeftSide.Enable();
                        return;
                    default:

                        _btnLieDown.Enable();
                        _btnLieLeftSide.Enable();
                        _btnLieRightSide.Enable();
                        _btnLieWithKnees.Enable();

                        return;
                }
            }
            else
            {
                // At the weight scale, the fixed rule in CheckPositionButtonsIfWeightscale
                // replaces all three passes.
                if (_patientController.LastActionPoint == PatientActionPoint.WeightScalePoint)
                {
                    CheckPositionButtonsIfWeightscale();
                    return;
                }

                // Buttons not named in a case keep their previous enabled state. HandsUp is
                // disabled for every lying pose, matching the rule ExecuteAction applies before an
                // animation starts.
                switch (poseState)
                {
                    case PatientPose.Stand:
                        _btnStand.Disable();
                        _btnSitDown.Enable();
                        _btnSitForward.Enable();
                        _btnLieDown.Enable();
                        _btnLieLeftSide.Enable();
                        _btnHandsUp.Enable();
                        _btnLieRightSide.Enable();
                        break;

                    case PatientPose.SitDown:
                        _btnStand.Enable();
                        _btnSitForward.Enable();
                        _btnLieDown.Enable();
                        _btnLieLeftSide.Enable();
                        _btnHandsUp.Enable();

                        _btnHandsUp.Enable();
                        _btnLieRightSide.Enable();
                        _btnSitDown.Disable();
                        _diagnosticController.View.Step10Ending.SetSitDownButtonStatus(false);
                        break;

                    case PatientPose.SitLeanForward:
                        _btnStand.Enable();
                        _btnSitDown.Enable();
                        _btnLieDown.Enable();
                        _btnLieLeftSide.Enable();
                        _btnLieRightSide.Enable();
                        _btnHandsUp.Enable();
                        _btnSitForward.Disable();
                        break;

                    case PatientPose.LieDown:
                        _btnStand.Enable();
                        _btnSitDown.Enable();
                        _btnSitForward.Enable();
                        _btnLieLeftSide.Enable();
                        _btnLieRightSide.Enable();
                        _btnLieDown.Disable();
                        _btnHandsUp.Disable();
                        break;

                    case PatientPose.LieFlat:
                        _btnStand.Enable();
                        _btnSitDown.Enable();
                        _btnSitForward.Enable();
                        _btnLieLeftSide.Enable();
                        _btnLieRightSide.Enable();
                        _btnLieDown.Disable();
                        _btnHandsUp.Disable();
                        break;

                    case PatientPose.LieLeftSide:
                        _btnStand.Enable();
                        _btnSitDown.Enable();
                        _btnSitForward.Enable();
                        _btnLieDown.Enable();
                        _btnLieRightSide.Enable();
                        _btnLieLeftSide.Disable();
                        _btnHandsUp.Disable();
                        break;

                    case PatientPose.LieRightSide:
                        _btnStand.Enable();
                        _btnSitDown.Enable();
                        _btnSitForward.Enable();
                        _btnLieDown.Enable();
                        _btnLieLeftSide.Enable();
                        _btnLieRightSide.Disable();
                        _btnHandsUp.Disable();
                        break;
                    default:
                        _btnStand.Enable();
                        _btnSitDown.Enable();
                        _btnSitForward.Enable();
                        _btnLieDown.Enable();
                        _btnLieLeftSide.Enable();
                        _btnLieRightSide.Enable();
                        _btnHandsUp.Enable();
                        break;
                }
            }

            // Compares the hand state string from the patient controller. Only the HandsBehindHead
            // case touches _btnHandsUp; in the other cases, including default, it keeps the state
            // set by the posture pass. For example, "HandsOnChest" disables the chest button and
            // enables down, palms up and palms down.
            switch (handState)
            {
                case "HandsBehindHead":
                    _btnHandsUp.Disable();
                    _btnHandsDown.Enable();
                    _btnHandsPalmsUp.Enable();
                    _btnHandsPalmsDown.Enable();
                    _btnHandsOnChest.Enable();
                    break;

                case "HandsForwardPalmsDown":
                    _btnHandsPalmsDown.Disable();
                    _btnHandsDown.Enable();
                    _btnHandsPalmsUp.Enable();
                    _btnHandsOnChest.Enable();
                    break;

                case "HandsForwardPalmsUp":
                    _btnHandsPalmsUp.Disable();
                    _btnHandsDown.Enable();
                    _btnHandsPalmsDown.Enable();
                    _btnHandsOnChest.Enable();
                    break;

                case "HandsOnChest":
                    _btnHandsOnChest.Disable();
                    _btnHandsDown.Enable();
                    _btnHandsPalmsUp.Enable();
                    _btnHandsPalmsDown.Enable();
                    break;

                case "HandsDown":
                    _btnHandsDown.Disable();
                    _btnHandsPalmsUp.Enable();
                    _btnHandsPalmsDown.Enable();
                    _btnHandsOnChest.Enable();
                    break;
                default:
                    _btnHandsDown.Enable();
                    _btnHandsPalmsUp.Enable();
                    _btnHandsPalmsDown.Enable();
                    _btnHandsOnChest.Enable();
                    break;
            }

            // Any value other than "HeadLeft" or "HeadRight", including "HeadStraight" or null, is
            // treated as a straight head, so the straight button is disabled.
            switch (headState)
            {
                case "HeadLeft":
                    _btnHeadLeft.Disable();
                    _btnHeadStraight.Enable();
                    _btnHeadRight.Enable();
                    break;

                case "HeadRight":
                    _btnHeadRight.Disable();
                    _btnHeadStraight.Enable();
                    _btnHeadLeft.Enable();
                    break;

                default:
                    _btnHeadStraight.Disable();
                    _btnHeadRight.Enable();
                    _btnHeadLeft.Enable();
                    break;
            }
        }

        /// <summary>
        /// Runs one patient command. withRegister is passed to the main animation, withLock
        /// controls the UI lock, and resetHands lowers the hands first.
        /// </summary>
        private async UniTask ExecuteAction(PatientAnimCommands command,
            PanelButton button,
            bool resetHands = false,
            bool withLock = true,
            bool withRegister = true,
            CancellationToken token = default)
        {
            // The panel is hidden first and stays hidden after the command; if the patient
            // controller is missing, the method returns with the panel still hidden.
            SetVisible(false);
            if (_patientController == null)
                return;

            // Sets HandsUp for the coming pose: disabled before any lying command, enabled
            // otherwise. EnableOrDisablePositionButtons recomputes it at the end.
            if (command == PatientAnimCommands.LieDown ||
                command == PatientAnimCommands.LieLeftSide ||
                command == PatientAnimCommands.LieRightSide ||
                command == PatientAnimCommands.LieWithKnees)
                _btnHandsUp.Disable();
            else
                _btnHandsUp.Enable();

            _scenarioStepButton.ResetChoosenStatus();
            button.Disable();
            // The hand state is read before any animation runs, so the reset decision uses the
            // state at the moment of the press.
            string allowedHands = _patientController.CurrentPositionHands;

            if (withLock)
                _diagnosticController.LockUI();

            // The preliminary HandsDown animation runs with registration off, so only the
            // requested command is registered. It is skipped when the hands are already
            // "HandsDown".
            if (resetHands && allowedHands != "HandsDown")
            {
                await _patientController.ActivateAnimCommand(PatientAnimCommands.HandsDown, false, token);
            }

            await _patientController.ActivateAnimCommand(command, withRegister, token);

            // Head commands update CurrentPositionHead here, because the head pass of
            // EnableOrDisablePositionButtons reads that string; other commands leave it unchanged.
            switch (command)
            {
                case PatientAnimCommands.HeadLeft:
                    _patientController.CurrentPositionHead = "HeadLeft";
                    break;

                case PatientAnimCommands.HeadRight:
                    _patientController.CurrentPositionHead = "HeadRight";
                    break;

                case PatientAnimCommands.HeadStraight:
                    _patientController.CurrentPositionHead = "HeadStraight";
                    break;
            }

            // Waits one frame after the animation before unlocking the UI and refreshing the
            // buttons.
            await UniTask.Yield();

            if (withLock)
                _diagnosticController.UnlockUI(true);
            // Refreshes enabled states while the panel is still hidden, so they are correct the
            // next time SetVisible(true) runs. Restoring the last examination is started without
            // awaiting it.
            EnableOrDisablePositionButtons();
            ActivateLastExam(token).Forget();
        }

        /// <summary>
        /// Stands the patient up with hands lowered, without locking the UI and without registering
        /// the action. Callers await the whole animation, but not the ActivateLastExam it starts.
        /// </summary>
        public async UniTask MovePatientInCenter(CancellationToken token = default)
        {
            await ExecuteAction(PatientAnimCommands.Stand, _btnStand, true, false, false, token);
        }

        /// <summary>
        /// Polls every Update until the diagnostic controller is no longer blocked, waits one extra
        /// frame, then restores the last examination state. A cancelled token ends the wait before
        /// the restore.
        /// </summary>
        private async UniTask ActivateLastExam(CancellationToken token = default)
        {
            await UniTask.WaitUntil(() => !_diagnosticController.IsBlocked,
                PlayerLoopTiming.Update, token);
            await UniTask.Yield(token);
            _diagnosticController.ActivateLastExaminationState();
        }


        /// <summary>
        /// Order: lock, hide, register the "PatientInClothes" trigger, wait 0.2 s of scaled time,
        /// play any matching speech, leave the physical-exam mode, then show the blackout. The
        /// clothes change and camera switch happen under the blackout before its signals are fired
        /// and the UI is unlocked.
        /// </summary>
        private async UniTask ClothesUp(PanelButton button)
        {
            _diagnosticController.LockUI();
            _scenarioStepButton.ResetChoosenStatus();
            SetVisible(false);

            _diagnosticController.checkTableController.RegisterTriggerInvoke("PatientInClothes", true, true, true);
            await UniTask.Delay(TimeSpan.FromSeconds(0.2f), ignoreTimeScale: false,
                PlayerLoopTiming.Update);
            await PlaySpeakingIfExists();

            await _diagnosticController.physicalExamController.OnModeExit(false, ChangePlayerManagerCameraType.Type.V2);
            // The returned signals are kept so FireOperation can be called after the work hidden
            // by the blackout has finished.
            BlackoutSignals signals = await _blackout.ShowAndGetHideTask();

            await _patientController.ShowClothes(true, default);
            _diagnosticController.physicalExamController.SwitchCamera(ChangePlayerManagerCameraType.Type.V2);
            await UniTask.Yield();

            signals.FireOperation();

            button.Disable();
            _scenarioStepButton.Unpress();

            signals.FireOperation();
            _diagnosticController.UnlockUI(true);
        }

        /// <summary>
        /// Unlike ClothesUp, registers no trigger and plays no speech; it only runs the
        /// ObjectiveExamination animation under the blackout and then unlocks.
        /// </summary>
        private async UniTask ClothesOff(PanelButton button)
        {
            _diagnosticController.LockUI();
            _scenarioStepButton.ResetChoosenStatus();
            SetVisible(false);
            BlackoutSignals signals = await _blackout.ShowAndGetHideTask();
            await _patientController.ActivateAnimCommand(PatientAnimCommands.ObjectiveExamination);

            button.Disable();
            _scenarioStepButton.Unpress();

            signals.FireOperation();
            _diagnosticController.UnlockUI(true);
        }

        /// <summary>
        /// Finds the first section that has an action whose ActionTriggers contains
        /// "PatientInClothes". FirstOrDefault on the non-nullable pair returns a default pair with
        /// a null list when none matches. The nullable therefore always has a value, and the null
        /// check on curActions handles the no-match case. For example, with sections {1: [a], 2: [b
        /// carrying the trigger]}, section 2 and action b are chosen and b's speech is played.
        /// </summary>
        private async UniTask PlaySpeakingIfExists(CancellationToken token = default)
        {
            KeyValuePair<int, List<CheckTableAction>>? nakedSection =
                _diagnosticController.CurrentScenarioModel.ActionsBySection.FirstOrDefault(x =>
                    x.Value.FirstOrDefault(a => a.ActionTriggers.IsSomeAnd(actionTriggers =>
                        actionTriggers.Any(t => t == "PatientInClothes"))) != null);

            List<CheckTableAction> curActions = nakedSection.Value.Value;

            if (curActions != null && curActions.Count > 0)
            {
                CheckTableAction specialAction = nakedSection.Value.Value
                    .FirstOrDefault(x => x.ActionTriggers.IsSomeAnd(actionTriggers =>
                                         actionTriggers.Any(t => t == "PatientInClothes")));
                // Speech is an option value; the dialog starts only when it holds one, and it is
                // awaited before ClothesUp continues.
                if (specialAction != null && specialAction.Speech.IsSome())
                {
                    await _patientController.StartDialogAsync(specialAction.RuntimeId,
                        specialAction.Speech.Unwrap(), string.Empty, true,
                        token);
                }
            }

            await UniTask.Yield();
        }

        /// <summary>
        /// Clears the lock flag without re-enabling anything, so a later Unlock does nothing until
        /// Lock runs again.
        /// </summary>
        public override void Disable()
        {
            _isLocked = false;
            _scenarioStepButton.Disable(true);
        }

        /// <summary>
        /// Clears the lock flag and destroys the generated buttons. After this the list is empty,
        /// so SetVisible and the other list loops no longer affect any buttons.
        /// </summary>
        public override void Reset()
        {
            _isLocked = false;
            ResetUI();
        }


        private void ResetUI()
        {
            foreach (GameObject btn in _allCommandButtons)
            {
                // Unity objects that were already destroyed compare equal to null, so they are
                // skipped rather than destroyed twice.
                if (btn != null)
                {
                    UnityEngine.Object.Destroy(btn);
                }
            }

            _allCommandButtons.Clear();
        }

        /// <summary>
        /// Repeated calls do nothing. It only acts when the stage button is currently enabled, and
        /// remembers that it disabled it.
        /// </summary>
        public override void Lock()
        {
            if (!_isLocked && _scenarioStepButton.IsEnabled)
            {
                _scenarioStepButton.Disable(false);
                _isLocked = true;
            }
        }

        /// <summary>
        /// Re-enables the stage button only when Lock had disabled it, leaving a button that was
        /// already disabled before Lock unchanged.
        /// </summary>
        public override void Unlock()
        {
            if (_isLocked)
            {
                _scenarioStepButton.Enable();
                _isLocked = false;
            }
        }
    }
}
