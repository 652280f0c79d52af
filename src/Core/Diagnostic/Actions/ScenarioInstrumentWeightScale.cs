/*
 * Runs the weight-scale instrument of a diagnostic scenario. On activation it hides the scene
 * behind a blackout, clears the marks on other instrument buttons and leaves the current
 * examination mode. It then moves the patient onto the scale, records a weight entry among the
 * passed vital answers and shows height, weight and BMI in the right data window. The window and
 * iPad text elements are built once per Reset and reused on later activations. Deactivate only
 * hides the window elements, while Lock, Unlock and Reset act on the instrument button.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Core.Blackout;
using Core.Books;
using Core.Diagnostic.Characters.Patient;
using Core.Diagnostic.ScenarioUI.Components.IpadUniversal;
using Core.Diagnostic.ScenarioUI.Components.PanelInstruments;
using Core.Signals;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.Diagnostic.Actions
{
    /// <summary>
    /// Класс прибора для измерения веса
    /// </summary>
    public class ScenarioInstrumentWeightScale : ScenarioInstrument
    {
        private readonly IBlackout? _blackout;
        private readonly IpadUniversal? _iIpadUniversal;
        private readonly InstrumentButton? _instrumentButton;
        private readonly PatientController? _patientController;
        /// <summary>
        /// Left unset when the constructor returns at the scene check, which is why HidePanelTextUI
        /// tests it for null.
        /// </summary>
        private readonly Diagnostic.ScenarioUI.Components.DataWindowUniversal.DataWindowUniversal _rightWindow;

        /// <summary>
        /// Objects made in GenerateIPadUI and GeneratePanelTextUI, kept so that Reset can destroy
        /// them and ShowPanelTextUI can activate them again.
        /// </summary>
        private readonly List<GameObject?> _iPadUIelements = new();
        private readonly List<GameObject?> _panelOnlyTextUIelements = new();
        /// <summary>
        /// Set after the first generation so that later activations reuse the same objects instead
        /// of adding duplicates; Reset clears it.
        /// </summary>
        private bool _isUIGenerated;

        /// <inheritdoc />
        public ScenarioInstrumentWeightScale(
            InstrumentButton? instrumentButton,
            IBlackout? blackout,
            DiagnosticController diagnosticController) : base(diagnosticController)
        {
            _blackout = blackout;
            _instrumentButton = instrumentButton;

            // The lists are still empty here, so Reset only clears the flag and disables the
            // button; the button is enabled again below only if the scene check passes.
            Reset();

            // If no GameObject named VA306 is found, construction stops with the button disabled
            // and the patient controller, right window and iPad references unset.
            if (GameObject.Find("VA306") == null)
            {
                return;
            }

            _patientController = DiagnosticController.assets.patientController;
            _rightWindow = DiagnosticController.GetDataWindowUniversal_Right();
            _iIpadUniversal = DiagnosticController.GetIPadUniversal();

            _instrumentButton!.Enable();
        }

        /// <inheritdoc />
        public override void Activate()
        {
            // Activation is ignored while the diagnostic is not running or is in table mode.
            if (!DiagnosticController.IsRunning() || DiagnosticController.SelectorData.IsTableMode())
            {
                return;
            }

            try
            {
                DiagnosticController.assets.ReturnItemInHands();
                DiagnosticController.GetSystemsWindow().SetVisibility(false);

                DiagnosticController.physicalExamController.StopAudio();

                _instrumentButton!.SetVisitedState();

                // If the patient already stands at the scale point, only the button's chosen mark
                // is cleared and nothing is played again.
                if (_patientController!.LastActionPoint == PatientActionPoint.WeightScalePoint)
                {
                    _instrumentButton!.SetChoosen(false);

                    return;
                }


                // Forget starts ActivateAsync without awaiting it, so Activate returns while the
                // blackout and the animations are still running.
                ActivateAsync().Forget();
            }
            catch (Exception e)
            {
                Debug.LogError($"[WeightScale] Can't activate instrument: {e}");
            }
        }

        private async UniTask ActivateAsync(CancellationToken token = default)
        {
            // The UI stays locked until UnlockUI near the end; FireOperation on the handle from
            // ShowAndGetHideTask is called just before that, after the patient is placed and the
            // buttons are updated.
            DiagnosticController.LockUI();

            var signals = await _blackout!.ShowAndGetHideTask();
            DiagnosticController.physicalExamController.SwitchCamera(ChangePlayerManagerCameraType.Type.Default);

            // убрать выделние на остальных инструментах
            var allButtons = DiagnosticController.GetAllInstrumentButtons().Where(
                    btnInstr => btnInstr != null)
                .Where(btnInstr => btnInstr!.IsMarked() && btnInstr != _instrumentButton);

            foreach (var btnInstr in allButtons)
            {
                btnInstr.SetChoosen(false);
            }

            // OnModeExit is awaited before the examination is reset and the right window is
            // cleared, so the previous mode has finished leaving first.
            await DiagnosticController.physicalExamController.OnModeExit(
                false,
                ChangePlayerManagerCameraType.Type.Default);

            DiagnosticController.ResetLastExamination();

            // сбрасываем выделение всех объектов на правом окне 
            _rightWindow.DeactivateAllElementsInRoot();

            // Генерация текста для исследования
            if (!_isUIGenerated)
            {
                // The panel elements must exist before ShowPanelTextUI runs, because that method
                // only activates objects that are already there.
                GeneratePanelTextUI();
                GenerateIPadUI();
                _isUIGenerated = true;
            }

            // ставим пациента на весы
            if (DiagnosticController.assets.patientController.CurrentPositionHands != "HandsDown")
            {
                // The hands animation runs first unless CurrentPositionHands is already HandsDown;
                // the same token is passed to both patient calls.
                await _patientController!.ActivateAnimCommand(PatientAnimCommands.HandsWeightScales, false, token);
            }

            await _patientController!.StandOnWeightScale(token);

            // Добавляем вес пациента в добавленные результаты
            var passedVitalAnswers = DiagnosticController.physicalExamController.PassedVitalAnswers;

            // The ContainsKey check stops a second visit from adding the weight key again; a new
            // entry starts as NoAnswer.
            if (!passedVitalAnswers.ContainsKey("weight"))
            {
                passedVitalAnswers.Add("weight", PhysicalPointAnswerType.NoAnswer);
            }

            _instrumentButton!.SetChoosen(false);
            _instrumentButton!.SetVisitedState();
            DiagnosticController.View.Stage4Commands.CheckPositionButtonsIfWeightscale();

            signals.FireOperation();

            DiagnosticController.UnlockUI(true);

            // Показать текст
            ShowPanelTextUI();

            Supyrb.Signals.Get<ToggleCursorSignal>().Dispatch(true);
        }

        // Создать элементы UI (текст о весе пациента)
        private void GeneratePanelTextUI()
        {
            var patient = DiagnosticController.RuntimeData.Patient;
            // bmi is read once and written with the invariant culture, so a fractional value such
            // as 23.5 keeps a dot separator under any locale.
            var bmi = patient.BMI;

            // Создание и настройка заголовка
            _panelOnlyTextUIelements.Add(_rightWindow.GenerateTitle(TextData.Get(91)));

            // Данные о росте
            _panelOnlyTextUIelements.Add(_rightWindow.GenerateText(patient.Height));

            // Создание и настройка заголовка
            _panelOnlyTextUIelements.Add(_rightWindow.GenerateTitle(TextData.Get(93)));

            // Данные о весе
            _panelOnlyTextUIelements.Add(_rightWindow.GenerateText(patient.Weight));

            // Создание и настройка заголовка
            _panelOnlyTextUIelements.Add(_rightWindow.GenerateTitle(TextData.Get(95)));

            // Данные об индексе массы тела
            _panelOnlyTextUIelements.Add(_rightWindow.GenerateText(bmi.ToString(CultureInfo.InvariantCulture)));
        }

        private void GenerateIPadUI()
        {
            // Builds three CommonInfo lines that pair text IDs 91, 93 and 95 with height, weight
            // and BMI, then stores the BMI on the patient controller before calling ShowCkDinIPad.
            var patient = DiagnosticController.RuntimeData.Patient;
            var bmi = patient.BMI;

            _iPadUIelements.Add(_iIpadUniversal!.GenerateText(
                TextData.Get(91) + " " + patient.Height,
                "CommonInfo",
                false));

            _iPadUIelements.Add(_iIpadUniversal!.GenerateText(
                TextData.Get(93) + " " + patient.Weight,
                "CommonInfo",
                false));

            _iPadUIelements.Add(_iIpadUniversal!.GenerateText(
                TextData.Get(95) + ": " + bmi,
                "CommonInfo",
                false));

            DiagnosticController.assets.patientController.CurrentPatientBMI = bmi;

            DiagnosticController.assets.patientController.ShowCkDinIPad();
        }

        /// <summary>
        /// Показать элементы UI (текст о весе пациента)
        /// </summary>
        private void ShowPanelTextUI()
        {
            // Clearing the root first leaves only this instrument's six elements active; null
            // entries are skipped because destroyed Unity objects compare equal to null.
            _rightWindow.DeactivateAllElementsInRoot();

            // Активация панелей
            foreach (var item in _panelOnlyTextUIelements)
            {
                if (item != null)
                {
                    item.SetActive(true);
                }
            }

            DiagnosticController.HideHistoryB();
            _rightWindow.DeactivateAllExamButtons();
            _rightWindow.SetTopPanelStatus(true);
            // The window receives this instrument as owner, and HidePanelTextUI passes it again
            // when hiding.
            _rightWindow.SetVisibility(true, this);
        }

        private void HidePanelTextUI()
        {
            foreach (var item in _panelOnlyTextUIelements.Where(item => item != null))
            {
                item!.SetActive(false);
            }

            if (_rightWindow == null)
                return;

            _rightWindow.SetTopPanelStatus(false);
            _rightWindow.SetVisibility(false, this);
        }

        /// <inheritdoc />
        public override UniTask Deactivate()
        {
            // Hiding happens synchronously, so an already completed task is returned.
            HidePanelTextUI();
            return UniTask.CompletedTask;
        }

        private void Disable()
        {
            _instrumentButton!.Disable();
        }

        private void Reset()
        {
            // The flag and both lists are cleared together, so the next ActivateAsync builds fresh
            // elements.
            _isUIGenerated = false;

            foreach (var item in _panelOnlyTextUIelements.Where(item => item != null))
            {
                UnityEngine.Object.Destroy(item);
            }

            foreach (var item in _iPadUIelements.Where(item => item != null))
            {
                UnityEngine.Object.Destroy(item);
            }

            _panelOnlyTextUIelements.Clear();
            _iPadUIelements.Clear();
            // Reset always ends with the instrument button disabled.
            Disable();
        }

        public override void Lock()
        {
            _instrumentButton!.Disable(false);
        }

        public override void Unlock()
        {
            _instrumentButton!.Enable();
        }
    }
}
