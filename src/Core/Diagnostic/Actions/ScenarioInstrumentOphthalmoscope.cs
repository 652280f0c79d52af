/*
 * Drives the ophthalmoscope step of a diagnostic scenario. Activation puts the scene's
 * ophthalmoscope in the doctor's hands, unmarks the other instruments and builds the result once
 * in the shared right data window. The checkup shown is the first child of runtime checkup "7805"
 * when one exists, otherwise the reference entry. GenerateResult loads that checkup's optional
 * image and text, then ShowResult displays them, and later activations toggle the same elements on
 * and off.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books.V2;
using Core.Diagnostic.ScenarioUI.Components.DataWindowUniversal;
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
    public class ScenarioInstrumentOphthalmoscope : ScenarioInstrument
    {
        private readonly List<GameObject> _elementsUI = new();
        private readonly InstrumentButton _instrumentButton;
        private readonly DataWindowUniversal _rightWindow ;
        // ссылка на актор в реальном мире
        private Ophthalmoscope _instrument;
        private bool _isUIGenerated;
        private RawImage _lastEmptyRawImageComponent;
        private Texture _loadedRawTexture;

        private RawImage _rawImage;

        public ScenarioInstrumentOphthalmoscope(InstrumentButton instrumentButton, DiagnosticController diagnosticController)
            : base(diagnosticController)
        {

            _instrumentButton = instrumentButton;
            // The element list is still empty here, so Reset only disables the button before
            // Enable below turns it back on.
            Reset();

            _rightWindow = DiagnosticController.GetDataWindowUniversal_Right();
            _instrumentButton.Enable();
        }

        override public void Activate()
        {
            if (!DiagnosticController.IsRunning())
                return;

            DiagnosticController.assets.ReturnItemInHands();  // остановлен текст расскзывающий о действиях с этим инструментом

            // The scene object is searched for at activation and cached; it is retried on each
            // activation until it is found.
            if (_instrument == null)  // удалось найти актора?
                _instrument = Object.FindFirstObjectByType<Ophthalmoscope>();   // ищем на этапе работы

            if (_instrument != null)     // Если там есть соответствующие инструмент
                _instrument.AttachToHands();     // присоединяем его к рукам врача
            // конец подготовки окружения

            DiagnosticController.physicalExamController.StopAudio();   // глушим звуки

            _instrumentButton.SetVisitedState(true);
            // отключаем остальные инструменты
            foreach (var btnInstr in DiagnosticController.GetAllInstrumentButtons())
            {
                // Null entries in the button list are skipped; every other marked button except
                // this one is unchosen.
                if (btnInstr == null) continue;
                if (btnInstr.IsMarked() && btnInstr != _instrumentButton)
                    btnInstr.SetChoosen(false);
            }
            GenerateOrShowResult();
            
            Supyrb.Signals.Get<ToggleCursorSignal>().Dispatch(true);
        }
        
        private void GenerateOrShowResult()
        {
            // Without a running diagnostic or runtime vitals nothing happens; otherwise the first
            // call builds asynchronously and later calls toggle the window.
            if (!DiagnosticController.IsRunning() || DiagnosticController.RuntimeData?.Vitals == null)
                return;
            
            if (!_isUIGenerated)
                GenerateResult().Forget();
            else
                ShowResult();
        }

        private async UniTaskVoid GenerateResult()
        {
            // Set before the await, so an Activate during the media load goes to ShowResult
            // instead of starting a second build.
            _isUIGenerated = true;
            // The title is always the reference name of "7805", even when a chosen child supplies
            // the result.
            _elementsUI.Add(_rightWindow.GenerateTitle(DBRef.CheckUpsRef.CheckUpsById["7805"].Name));

            // When the player's runtime checkup has children, the first child becomes the result;
            // otherwise the reference entry is used.
            if (DiagnosticController.RuntimeData.CheckUpsById.TryGetValue("7805", out var search) && search.Children.Any())
            {
                search = search.Children.First(); 
            } else {
                search = DBRef.CheckUpsRef.CheckUpsById["7805"];
            }

            if (search.MediaFile.IsSome(out var mediaFile))
            {
                var result = await DiagnosticController.MediaWarmupService.Get(mediaFile);
                // On load failure only the error is logged, and the text element below is still
                // added.
                if (result.IsErr(out var error, out Object warmedResource))
                {
                    Debug.LogError($"[{nameof(ScenarioInstrumentOphthalmoscope)}] Failed to load image, will show text result. Error: {error}");
                }
                else
                {
                    if (_rawImage == null)
                        _rawImage = _rightWindow.GenerateEmptyRawImage();

                    _elementsUI.Add(_rawImage.gameObject);

                    var texture = (Texture2D)warmedResource;
                    _rawImage.texture = texture;

                    // Width stays 550 and height follows the ratio: an 800 x 1200 texture gives
                    // aspect 0.667 and height 825.
                    float aspect = (float)texture.width / texture.height;
                    float height = 550f / aspect; // сохраняем ширину, высота по пропорции
                    _rawImage.GetComponent<RectTransform>().sizeDelta = new Vector2(550f, height);
                }
            }
            else
            {
                Debug.Log($"[ScenarioInstrumentOphthalmoscope] No media specified for checkup with id = {search.Id}");
            }

            // Only the reference entry shows its Details, falling back to Name when they are
            // absent; a chosen child shows just its Name.
            if (search.Id == "7805")
            {
                // В определенных документах досматриваем дальше получением Detail
                var stringToShow = search.Details.OrElse(search.Name);
                _elementsUI.Add(_rightWindow.GenerateText(stringToShow));
            }
            else
            {
                _elementsUI.Add(_rightWindow.GenerateText(search.Name));
            }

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
                // elements are switched on, so no other instrument's content stays visible; if
                // this instrument already owns the visible window, the branch above hides it.
                _rightWindow.LastSender = this;
                _rightWindow.DeactivateAllElementsInRoot();
                _rightWindow.DeactivateAllExamButtons();
                ShowUIelementsForChosenCheckup_rightWindow();
                _rightWindow.SetTopPanelStatus(true);
                _rightWindow.SetVisibility(true, this);


            }
        }

        /// <summary>
        /// Only switches elements off; hiding the window itself is left to the caller, as
        /// Deactivate does.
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
        /// Destroys the non-null generated elements, clears the list and the build flag, then
        /// disables the button.
        /// </summary>
        private void Reset()
        {
            _isUIGenerated = false;

            foreach (var item in _elementsUI.Where(item => item != null))
            {
                Object.Destroy(item);
            }

            _elementsUI.Clear();
            Disable();
        }


        /// <summary>
        /// No lock flag is kept: Unlock enables the button whatever its state was before Lock.
        /// </summary>
        public override void Lock() => _instrumentButton.Disable(false);
        public override void Unlock() => _instrumentButton.Enable();
    }
}
