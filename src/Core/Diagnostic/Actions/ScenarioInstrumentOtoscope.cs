/*
 * Drives the otoscope step of a diagnostic scenario. Activation puts the scene's otoscope in the
 * doctor's hands, unmarks the other instruments and builds the result once in the shared right
 * data window. The checkup shown is the first child of runtime checkup "7762" when one exists,
 * otherwise the reference entry. GenerateResult adds the title, optional image and text, then
 * shows them, and later activations toggle these elements. An in-progress flag blocks a second
 * build during the media load, and a lock flag pairs Lock with Unlock.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books.V2;
using Core.Diagnostic.ScenarioUI.Components.DataWindowUniversal;
using Core.Diagnostic.ScenarioUI.Components.IpadUniversal;
using Core.Diagnostic.ScenarioUI.Components.PanelInstruments;
using Core.Diagnostic.InteractableAssets;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Supyrb;
using UnityEngine;
using UnityEngine.UI;

using Core.Diagnostic;
using Object = UnityEngine.Object;

namespace Core.Diagnostic.Actions
{
    public class ScenarioInstrumentOtoscope : ScenarioInstrument
    {
        private readonly List<GameObject> _elementsUI = new();
        private readonly InstrumentButton _instrumentButton;
        private readonly DataWindowUniversal _rightWindow;

        // ссылка на актор в реальном мире
        private Otoscope _instrument;
        private bool _isLocked;
        private bool _isUIGenerated;
        private bool _isGenerating;
        private RawImage _lastEmptyRawImageComponent;

        private Texture _loadedRawTexture;
        private RawImage _rawImage;

        public ScenarioInstrumentOtoscope(InstrumentButton instrumentButton,
            DiagnosticController diagnosticController)
            : base(diagnosticController)
        {
            _instrumentButton = instrumentButton;
            // The element list is empty at this point, so Reset only disables the button before
            // Enable below turns it back on.
            Reset();

            _rightWindow = DiagnosticController.GetDataWindowUniversal_Right();
            DiagnosticController.GetIPadUniversal();

            _instrumentButton.Enable();
        }


        public override void Activate()
        {
            if (!DiagnosticController.IsRunning())
                return;

            DiagnosticController.assets
                .ReturnItemInHands(); // остановлен текст расскзывающий о действиях с этим инструментом

            // The scene object is searched for at activation and cached; without one the rest of
            // Activate still runs.
            if (_instrument == null)
                // удалось найти актора?
                _instrument = Object.FindFirstObjectByType<Otoscope>(); // ищем на этапе работы

            if (_instrument != null) // Если там есть соответствующие инструмент
                _instrument.AttachToHands(); // присоединяем его к рукам врача
            // конец подготовки окружения

            DiagnosticController.physicalExamController.StopAudio(); // глушим звуки

            _instrumentButton.SetVisitedState(true);

            // отключаем остальные инструменты
            foreach (var btnInstr in DiagnosticController.GetAllInstrumentButtons())
                if (btnInstr.IsMarked() && btnInstr != _instrumentButton)
                    btnInstr.SetChoosen(false);

            GenerateOrShowResult();
            
            Supyrb.Signals.Get<ToggleCursorSignal>().Dispatch(true);
        }
        
        private void GenerateOrShowResult()
        {
            // Nothing happens without a running diagnostic and runtime vitals.
            if (!DiagnosticController.IsRunning() || DiagnosticController.RuntimeData?.Vitals == null)
                return;
            
            if (!_isUIGenerated)
            {
                // While a build is running, repeated calls return early; the flag is raised here,
                // before the fire-and-forget call, and cleared at the end of GenerateResult.
                if (_isGenerating)
                    return;
                _isGenerating = true;
                GenerateResult().Forget();
            }
            else
                ShowResult();
        }

        private async UniTaskVoid GenerateResult()
        {
            // The title is always the reference name of "7762", even when a chosen child supplies
            // the result.
            _elementsUI.Add(_rightWindow.GenerateTitle(DBRef.CheckUpsRef.CheckUpsById["7762"].Name));
            // When the runtime checkup has children, the first child becomes the result; otherwise
            // the reference entry is used.
            if (DiagnosticController.RuntimeData.CheckUpsById.TryGetValue("7762", out var otosearch) && otosearch.Children.Any())
            {
                otosearch = otosearch.Children.First();
            }
            else
            {
                otosearch = DBRef.CheckUpsRef.CheckUpsById["7762"];
            }
                

            if (otosearch.MediaFile.IsSome(out var mediaFile))
            {
                var result = await DiagnosticController.MediaWarmupService.Get(mediaFile);
                // On load failure only the error is logged, and the text element below is still
                // added.
                if (result.IsErr(out var error, out Object warmedResource))
                {
                    Debug.LogError($"[{nameof(ScenarioInstrumentOtoscope)}] Failed to load image, will show text result. Error: {error}");
                }
                else
                {
                    if (_rawImage == null)
                        _rawImage = _rightWindow.GenerateEmptyRawImage();

                    _elementsUI.Add(_rawImage.gameObject);

                    var texture = (Texture2D)warmedResource;
                    _rawImage.texture = texture;

                    // Width stays 550 and height follows the ratio: a 1000 x 500 texture gives
                    // aspect 2 and height 275.
                    float aspect = (float)texture.width / texture.height;
                    float height = 550f / aspect; // сохраняем ширину, высота по пропорции
                    _rawImage.GetComponent<RectTransform>().sizeDelta = new Vector2(550f, height);
                }
            }

            // Only the reference entry shows its Details, falling back to Name when they are
            // absent; a chosen child shows just its Name.
            if (otosearch.Id == "7762")
            {
                // В определенных документах досматриваем дальше получением Detail
                var stringToShow = otosearch.Details.OrElse(otosearch.Name);
                _elementsUI.Add(_rightWindow.GenerateText(stringToShow));
            }
            else
            {
                _elementsUI.Add(_rightWindow.GenerateText(otosearch.Name));
            }

            // Marked as built only after every element exists, so the next Activate toggles a
            // complete set.
            _isUIGenerated = true;
            _isGenerating = false;

            ShowResult();
        }

        // Метод вывода UI
        private void ShowResult()
        {
            // Если окно уже отображается именно для этого инструмента — скрываем его
            if (_rightWindow.IsVisible && _rightWindow.LastSender == this)
            {
                _rightWindow.DeactivateAllElementsInRoot();
                _rightWindow.SetVisibility(false, this);
            }
            else
            {
                // LastSender is claimed and the shared window cleared before this instrument's
                // elements are switched on; if this instrument already owns the visible window,
                // the branch above hides it, so repeated activation toggles.
                _rightWindow.LastSender = this;
                _rightWindow.DeactivateAllElementsInRoot();
                _rightWindow.DeactivateAllExamButtons();
                ShowUIelementsForChosenCheckup_rightWindow();
                _rightWindow.SetTopPanelStatus(true);
                _rightWindow.SetVisibility(true, this);
            }
        }

        /// <summary>
        /// Only switches elements off; Deactivate hides the window itself afterwards.
        /// </summary>
        public void HideAllUIelements_rightWindow()
        {
            foreach (var i in _elementsUI)
                if (i != null)
                    i.SetActive(false);
        }

        private void ShowUIelementsForChosenCheckup_rightWindow()
        {
            foreach (var i in _elementsUI)
                if (i != null)
                    i.SetActive(true);
        }

        public override UniTask Deactivate()
        {
            HideAllUIelements_rightWindow();
            _rightWindow.SetVisibility(false, this);
            return UniTask.CompletedTask;
        }

        private void Disable()
        {
            _instrumentButton.Disable(true);
        }

        /// <summary>
        /// Destroys the generated elements, clears the list and the lock and build flags, then
        /// disables the button; the constructor re-enables it afterwards.
        /// </summary>
        private void Reset()
        {
            _isLocked = false;
            _isUIGenerated = false;

            foreach (var item in _elementsUI) 
                Object.Destroy(item);

            _elementsUI.Clear();
            Disable();
        }

        public override void Lock()
        {
            // Disables the button only if it is enabled and not already locked, so Unlock
            // re-enables only what Lock turned off.
            if (!_isLocked && _instrumentButton.IsEnabled)
            {
                _instrumentButton.Disable(false);
                _isLocked = true;
            }
        }

        public override void Unlock()
        {
            if (_isLocked)
            {
                _instrumentButton.Enable();
                _isLocked = false;
            }
        }
    }
}
