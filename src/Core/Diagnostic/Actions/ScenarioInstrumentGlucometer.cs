/*
 * Drives the glucometer step of a diagnostic scenario. Activating it puts the scene's glucometer
 * in the doctor's hands, unmarks the other instruments and, on first use, builds the result in the
 * shared right data window and on the iPad. The result text is fixed in the constructor from the
 * default checkup and the runtime checkup tree. GenerateResult then loads the optional image, adds
 * the text, shows the window and records the checkup in the disease history. Later activations
 * only toggle the built elements through ShowResult, while Reset, Lock and Unlock manage the
 * instrument button and the generated UI.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books;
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

namespace Core.Diagnostic.Actions
{
    /// <summary>
    /// Класс для прибора Глюкометр. Так как он не требует реакции на нажатия, то тут только хранение переменных и генерация результата
    /// </summary>
    public class ScenarioInstrumentGlucometer : ScenarioInstrument
    {
        // Ид чекапа, за которым скорее всего будет находиться результат
        private readonly List<string> _checkUpIds;

        // Котейнер с UI элементами
        private readonly List<GameObject> _elementsUI;

        // Результат - значение глюкометра
        private readonly string _glucometerResult;

        private readonly IpadUniversal _iIpadUniversal;
        private readonly InstrumentButton _instrumentButton;

        // List to store IPad UI elements
        private readonly List<GameObject> _iPadUIelements;
        private readonly DataWindowUniversal _rightWindow;
        // ссылка на актор в реальном мире
        private Glucometer _instrument;
        /// <summary>
        /// True only while Lock itself has disabled the button, so Unlock re-enables just what Lock
        /// turned off.
        /// </summary>
        private bool _isLocked;
        /// <summary>
        /// Set once GenerateResult has built every element; after that Activate only toggles
        /// visibility instead of building again.
        /// </summary>
        private bool _isUIGenerated;
        /// <summary>
        /// True while GenerateResult awaits the media load, so a repeated Activate in that time
        /// returns without starting a second build or showing the half-built set.
        /// </summary>
        private bool _isGenerating;

        /// <summary>
        /// Created on the first successful image load and reused by later builds, so this
        /// instrument keeps a single raw image.
        /// </summary>
        private RawImage _rawImage;

        public ScenarioInstrumentGlucometer(InstrumentButton instrumentButton, DiagnosticController diagnosticController)
            : base(diagnosticController)
        {
            // A one-entry id list, passed to GetDefaultCheckUps and matched against runtime
            // children in AddToDiseaseHistory.
            _checkUpIds = new List<string> { "7787" };

            _elementsUI = new List<GameObject>();
            _iPadUIelements = new List<GameObject>();

            _instrumentButton = instrumentButton;
            // Reset runs before the window references are fetched; the lists are still empty here,
            // so its only effect is disabling the button, which Enable below turns back on.
            Reset();

            _rightWindow = DiagnosticController.GetDataWindowUniversal_Right();
            _iIpadUniversal = DiagnosticController.GetIPadUniversal();
            _instrumentButton.Enable();

            // Computed once from the runtime data present at construction and reused by both the
            // right window text and the iPad line.
            _glucometerResult = GetResult();
        }

        /// <summary>
        /// Does nothing unless the diagnostic is running; the environment is prepared (held item
        /// returned, glucometer attached, audio stopped) before the button state changes and the
        /// result is built or toggled.
        /// </summary>
        override public void Activate()
        {
            if (!DiagnosticController.IsRunning())
                return;

            DiagnosticController.assets.ReturnItemInHands();  // остановлен текст расскзывающий о действиях с этим инструментом

            // The scene lookup runs at activation, not construction, and is retried on each
            // activation until an instance is found; without one the rest of Activate still runs.
            if (_instrument == null)  // удалось найти актора?
                _instrument = Object.FindFirstObjectByType<Glucometer>();   // ищем на этапе работы

            if (_instrument != null)     // Если там есть соответствующие инструмент
                _instrument.AttachToHands();     // присоединяем его к рукам врача
            // конец подготовки окружения

            DiagnosticController.physicalExamController.StopAudio();   // глушим звуки

            _instrumentButton.SetVisitedState(true);

            // отключаем остальные инструменты
            var activeButtons = DiagnosticController.GetAllInstrumentButtons()
                .Where(btnInstr => btnInstr != null)
                .Where(btnInstr => btnInstr.IsMarked() && btnInstr != _instrumentButton);

            // Only one instrument stays marked: every other marked, non-null button is unchosen.
            foreach (var btnInstr in activeButtons)
            {
                btnInstr.SetChoosen(false);
            }

            GenerateOrShowResult();

            // The cursor is turned on after the build has been started or the window toggled.
            Supyrb.Signals.Get<ToggleCursorSignal>().Dispatch(true);
        }
        private void GenerateOrShowResult()
        {
            // Without a running diagnostic or runtime vitals nothing is built or shown, even on
            // the first activation.
            if (!DiagnosticController.IsRunning() || DiagnosticController.RuntimeData?.Vitals == null)
                return;
            
            if (_isGenerating)
                return;

            // The first call builds asynchronously as fire-and-forget; every later call goes to
            // ShowResult, which toggles the window.
            if (!_isUIGenerated)
                GenerateResult().Forget();
            else
                ShowResult();
        }

        /// <summary>
        /// Starts from a fallback text, replaces it with the default checkup's name when one is
        /// found, and finally with the name of the first child of runtime checkup "7787" when that
        /// checkup has children; the child's name is read from the reference table by its Id.
        /// Example: with a default checkup and a runtime "7787" holding two children, the first
        /// child's reference name is returned.
        /// </summary>
        private string GetResult()
        {
            CheckUpRef root = GetDefaultCheckUps(_checkUpIds, -1).Item1;
            string glucometerResult = "Default parameter isn't set";

            if (root != null)
            {
                glucometerResult = root.Name;
            }

            // Если игроком выбрано попадание чекапом то берем результат первого из его дочерних чекапов
            if (DiagnosticController.RuntimeData.CheckUpsById.TryGetValue("7787", out var battleFieldCheckUp) && battleFieldCheckUp.Children.Any())
            {
                var chosenGlucometerResult = battleFieldCheckUp.Children.First();
                glucometerResult = DBRef.CheckUpsRef.CheckUpsById[chosenGlucometerResult.Id].Name;
            }

            return glucometerResult;
        }

        public async UniTaskVoid GenerateResult()
        {
            // Raised first so that GenerateOrShowResult ignores calls made while the media load
            // below is awaited.
            _isGenerating = true;

            _elementsUI.Add(_rightWindow.GenerateTitle(Core.Books.TextData.Get(384)));

            // The image always comes from the reference entry "7787", whichever child supplied the
            // result text.
            if (DBRef.CheckUpsRef.CheckUpsById["7787"].MediaFile.IsSome(out var mediaFile))
            {
                var result = await DiagnosticController.MediaWarmupService.Get(mediaFile);
                // On failure only the error is logged; the text element below is still added.
                if (result.IsErr(out var error, out Object warmedResource))
                {
                    Debug.LogError($"[{nameof(ScenarioInstrumentGlucometer)}] Failed to load default image, will show text result. Error: {error}");
                }
                else
                {
                    if (_rawImage == null)
                        _rawImage = _rightWindow.GenerateEmptyRawImage();

                    _elementsUI.Add(_rawImage.gameObject);

                    var texture = (Texture2D)warmedResource;
                    _rawImage.texture = texture;

                    // Width is fixed at 550 and height follows the texture ratio: a 1100 x 825
                    // texture gives aspect 1.333 and height 412.5, so sizeDelta becomes (550,
                    // 412.5).
                    float aspect = (float)texture.width / texture.height;
                    float height = 550f / aspect; // сохраняем ширину, высота по пропорции
                    _rawImage.GetComponent<RectTransform>().sizeDelta = new Vector2(550f, height);
                }
            }
            
            _elementsUI.Add(_rightWindow.GenerateText(_glucometerResult ?? ""));

            GenerateIPadUI();

            // Both flags change only after every element exists, so ShowResult and later
            // activations work on a complete set.
            _isUIGenerated = true;
            _isGenerating = false;

            DiagnosticController.HideHistoryB();

            ShowResult();

            // Runs only on a building pass, so toggling the window later does not register the
            // checkup again.
            AddToDiseaseHistory();
        }

        /// <summary>
        /// Добавление выбранного чекапа в историю заболеваний
        /// </summary>
        private void AddToDiseaseHistory()
        {
            // Begins with the default checkup and its norm flag, which is false when no default
            // checkup was found.
            CheckUpRef root = GetDefaultCheckUps(_checkUpIds, -1).Item1;
            bool isNorm = root?.IsNorm ?? false;

            // Если игроком выбрано попадание чекапом то берем результат первого из его дочерних чекапов
            if (DiagnosticController.RuntimeData.CheckUpsById.TryGetValue("7765", out var vitalSignCheckUp))
            {
                // Looks for a child of runtime checkup "7765" whose Id is in _checkUpIds; only
                // when that child has children of its own does its first child replace root and
                // decide the norm flag.
                CheckUpRef isGlycocuriaInCheckup = vitalSignCheckUp.Children.FirstOrDefault(x => _checkUpIds.Contains(x.Id));
                
                if (isGlycocuriaInCheckup != null)
                {
                    if (isGlycocuriaInCheckup.Children.Count > 0)
                    {
                        root = isGlycocuriaInCheckup.Children[0];
                        isNorm = isGlycocuriaInCheckup.Children[0].IsNorm;
                    }
                }
            }
            
            PhysicalPointAnswerType answer = isNorm ? PhysicalPointAnswerType.Norm : PhysicalPointAnswerType.NotNorm;
            // Registered without awaiting; root is passed as is, null included, when neither
            // lookup found a checkup.
            DiagnosticController.physicalExamController.RegisterVitalCheckUps(root, answer, true).Forget();
        }

        // Метод для вывод текста с ответом в чат, на iPad.
        private void GenerateIPadUI()
        {
            // A single iPad line joins the title text and the result with a space; it is kept in
            // _iPadUIelements so that Reset can destroy it.
            var resultLine = Core.Books.TextData.Get(384) + " " + _glucometerResult;
            var iPadElements = _iIpadUniversal.GenerateText(resultLine, "CommonInfo", false);
            _iPadUIelements.Add(iPadElements);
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
                // The window is shared by instruments: claiming LastSender and clearing exam
                // buttons and root elements first leaves only this instrument's elements switched
                // on. When this instrument already owns the visible window, the branch above hides
                // it instead, so repeated activation toggles.
                _rightWindow.LastSender = this;
                _rightWindow.DeactivateAllExamButtons();
                _rightWindow.DeactivateAllElementsInRoot();
                foreach (var i in _elementsUI)
                {
                    if (i != null)
                        i.SetActive(true);
                }

                _rightWindow.SetTopPanelStatus(true);
                _rightWindow.SetVisibility(true, this);
            }
        }

        /// <summary>
        /// Hides the window and switches off this instrument's elements without destroying them, so
        /// a later Activate can show them again.
        /// </summary>
        public void HidePanelTextUI()
        {
            _rightWindow.SetVisibility(false, this);
            foreach (var i in _elementsUI)
            {
                if (i != null)
                    i.SetActive(false);
            }
        }

        public override UniTask Deactivate()
        {
            HidePanelTextUI();

            return UniTask.CompletedTask;
        }

        private void Disable()
        {
            _instrumentButton.Disable(true);
        }

        /// <summary>
        /// Destroys all right-window and iPad elements, clears both lists and the lock and build
        /// flags, then disables the button; the caller must Enable it afterwards, as the
        /// constructor does.
        /// </summary>
        private void Reset()
        {
            _isLocked = false;
            _isUIGenerated = false;

            foreach (var item in _elementsUI)
            {
                if (item != null)
                    Object.Destroy(item);
            }

            if (_iPadUIelements.Any())
            {
                foreach (var item in _iPadUIelements)
                {
                    if (item != null)
                        Object.Destroy(item);
                }
            }
            _elementsUI.Clear();
            _iPadUIelements.Clear();
            Disable();
        }

        public override void Lock()
        {
            // Disables the button only if it is enabled and not already locked, so a button that
            // was disabled for another reason stays disabled after Unlock.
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
