/*
 * Drives the visual-inspection instrument of a diagnostic scenario across two data windows and an
 * iPad result list. The left window holds generated checkboxes for findings that have no contact
 * point, grouped by checkup. RegisterSelectedCheckboxes_leftWindow turns the marked ones into
 * passed answers, iPad lines and Norm/None registrations with the physical exam controller. The
 * right window answers point selections raised by physicalExamController: a single point gets a
 * cached or newly generated view with an optional image and a shuffled set of candidate findings,
 * while multi-measurement points get choice buttons. PrepareLeftWindowForExam, reached from
 * Activate or SetExaminationStatus(true), subscribes those handlers; Deactivate registers pending
 * selections before hiding everything, and Reset destroys generated objects so they can be
 * rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Assets;
using Core.Books;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.Diagnostic.Characters.Patient;
using Core.Diagnostic.ScenarioUI.Components.DataWindowUniversal;
using Core.Diagnostic.ScenarioUI.Components.General;
using Core.Diagnostic.ScenarioUI.Components.IpadUniversal;
using Core.Diagnostic.ScenarioUI.Components.PanelInstruments;
using Core.ReportViewer;
using Core.Signals;
using Cysharp.Threading.Tasks;
using ModestTree;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Core.Diagnostic.Actions
{
    /// <summary>
    /// Holds its own per-instance UI caches and generated objects; the only static members are
    /// SetFlashlightObjectStatus and GetMaxAnswersCountForNoPointCheckUp.
    /// </summary>
    public class ScenarioInstrumentVisualInspection : ScenarioInstrument
    {
        public readonly InstrumentButton InstrumentButton;
        
        private readonly DataWindowUniversal _dataWindowUniversalLeft;
        private readonly DataWindowUniversal _dataWindowUniversalRight;
        private readonly IpadUniversal _iIpadUniversal;
        
        /// <summary>
        /// Accumulates, per no-point checkup group, the selected ids that passed the count check in
        /// RegisterSelectedCheckboxes_leftWindow; unchecking a box removes its id here, and only
        /// Reset empties the map.
        /// </summary>
        public readonly Dictionary<CheckUpRef, List<string>> PassedAnswersLeftWindow = new Dictionary<CheckUpRef, List<string>>();
        
        /// <summary>
        /// Answer checkboxes generated for each point in the right window, keyed by that point;
        /// GenerateActionBigButtons_rightWindow wires them and
        /// RegisterAnswerAndCloseWindow_rightWindow reads their marks.
        /// </summary>
        private readonly Dictionary<CheckUpRef, List<CheckBoxBigButton>> _checkboxesBigButtonsRightWindow = new Dictionary<CheckUpRef, List<CheckBoxBigButton>>();
        /// <summary>
        /// Every left-window checkbox in creation order; each carries a (group checkup, chosen id)
        /// tuple as its Value.
        /// </summary>
        private readonly List<CheckBoxBigButton> _checkboxesLeftWindow = new List<CheckBoxBigButton>();
        
        /// <summary>
        /// Generated right-window objects per point. The presence of a key is what makes
        /// GenerateOrShowUIelements_rightWindow reuse objects instead of building them again.
        /// </summary>
        private readonly Dictionary<CheckUpRef, List<GameObject>> _elementsUIByKeyRightWindow = new Dictionary<CheckUpRef, List<GameObject>>();
        /// <summary>
        /// Choice buttons for multi-measurement points, keyed by the first tuple item passed to
        /// GenerateOrShowUIelementsMultiple_rightWindow; they are kept outside
        /// _elementsUIByKeyRightWindow, so separate loops hide them.
        /// </summary>
        private readonly Dictionary<string, List<Button>> _elementsUIChoiceButtonsRightWindow = new Dictionary<string, List<Button>>();
        private readonly List<GameObject> _elementsUILeftWindow = new List<GameObject>();
        private readonly List<GameObject> _elementsUIRightWindow = new List<GameObject>();
        /// <summary>
        /// iPad result line per point id, created by GenerateOrChangeResultTextIPad and destroyed
        /// by RemoveResultTextIPad.
        /// </summary>
        private readonly Dictionary<string, GameObject> _iPadUIelementsKeyAnswerText = new Dictionary<string, GameObject>();
        
        /// <summary>
        /// Left-window checkboxes currently marked; whether it holds any non-null entry decides if
        /// the register button is enabled.
        /// </summary>
        private readonly List<CheckBoxBigButton> _markedButtons = new List<CheckBoxBigButton>();
        private readonly PatientController _patientController;
        
        /// <summary>
        /// Both of these maps are replaced with fresh instances on every
        /// RegisterSelectedCheckboxes_leftWindow call, so they only describe the latest
        /// registration.
        /// </summary>
        private Dictionary<CheckUpRef, bool> _allSelectedAnswersByGroupID = new Dictionary<CheckUpRef, bool>();
        private Dictionary<CheckUpRef, List<string>> _allSelectedAnswersInLeftWindow = new Dictionary<CheckUpRef, List<string>>();

        // kods, kas glabā lietotāja izvēlēto atbildes tekstu, lai atspoguļotu to vēlāk atbildes vēsturē 
        public readonly Dictionary<string, string> UserSelectedAnswerTextByCheckUpId = new Dictionary<string, string>();

        /// <summary>
        /// iPad line per no-point group id; lines of groups that are no longer selected are
        /// destroyed on each registration.
        /// </summary>
        private Dictionary<string, GameObject> _ipadGroupElements = new Dictionary<string, GameObject>();
        
        private bool _isActive;
        /// <summary>
        /// Makes the shared iPad section title get created once, by whichever of the two iPad
        /// writers runs first.
        /// </summary>
        private bool _isIPadTitleGenerated;
        /// <summary>
        /// Set at the start of GenerateCheckboxes_leftWindow and cleared only by Reset.
        /// </summary>
        private bool _isUIGeneratedLeftWindow;
        /// <summary>
        /// Point currently shown in the right window; null while a multi-measurement choice is
        /// shown. It feeds the early return of GenerateOrShowUIelements_rightWindow and the check
        /// after the image load.
        /// </summary>
        private CheckUpRef _lastFullCheckUp;
        /// <summary>
        /// Cancelled and replaced on each new point selection. The image load in
        /// GenerateUIelementsForChosenCheckup_rightWindow observes its token unless its point is
        /// selected again.
        /// </summary>
        private CancellationTokenSource _cts;
        private readonly AssetRegistry _assetRegistry;

        /// <summary>
        /// Resolves both data windows and the iPad once from the controller and keeps them for the
        /// life of the instance; the instrument button starts enabled.
        /// </summary>
        public ScenarioInstrumentVisualInspection(InstrumentButton instrumentButton, DiagnosticController diagnosticController, AssetRegistry assetRegistry)
            : base(diagnosticController)
        {
            InstrumentButton = instrumentButton;
            _assetRegistry = assetRegistry;
            _patientController = DiagnosticController.assets.patientController;
            
            _dataWindowUniversalLeft = DiagnosticController.GetDataWindowUniversal_Left();
            _dataWindowUniversalRight = DiagnosticController.GetDataWindowUniversal_Right();
            _iIpadUniversal = DiagnosticController.GetIPadUniversal();

            InstrumentButton.Enable();
        }

        /// <summary>
        /// With true, rebuilds the left window state, shows the existing checkboxes and then
        /// replaces the right button handler so it closes the exam; with false, hides the left
        /// window's elements and every cached right-window element.
        /// </summary>
        public void SetExaminationStatus(bool status)
        {
            if (status)
                PrepareLeftWindowForExam();

            InstrumentButton.ButtonUI.SetChosenStatus(status);
            _dataWindowUniversalLeft.SetVisibility(status, this);
            SetRightWindowStatus(false);

            foreach (GameObject go in _elementsUILeftWindow.Where(item => item != null))
                go.SetActive(status);

            _dataWindowUniversalLeft.SetVisibilityLeftButton(!status);
            _dataWindowUniversalLeft.SetVisibilityRightButton(status);
            _dataWindowUniversalLeft.SetVisibilityRegisterVisualExButton(status);

            if (status)
            {
                CheckLeftRightButtonsStatus();
                _dataWindowUniversalLeft.SetVisibility(true, this);
                // Overwrites the three handlers PrepareLeftWindowForExam attached, so the right
                // button goes through CloseCurrentExam, whose Deactivate registers the selections
                // itself.
                _dataWindowUniversalLeft.OnPressRightButton = () => CloseCurrentExam().Forget();
            }
            else
            {
                HideAllUIelements_rightWindow();
            }
        }

        /// <summary>
        /// Deactivate is awaited before the window is hidden and the controller drops the last
        /// examination, so registration and the mode exit finish first.
        /// </summary>
        private async UniTask CloseCurrentExam()
        {
            await Deactivate();
            _dataWindowUniversalLeft.SetVisibility(false, this);
            DiagnosticController.ResetLastExamination();
        }

        /// <summary>
        /// Readies the left window for a session: un-marks other examination buttons, hides the
        /// flashlight, shows all generated checkboxes and titles, and rewires both left buttons and
        /// the physical exam callbacks.
        /// </summary>
        private void PrepareLeftWindowForExam()
        {
            DiagnosticController.UnmarkAllExaminationButtons();
            DiagnosticController.assets.ReturnItemInHands();

            InstrumentButton.SetChoosen(true);

            SetFlashlightObjectStatus(false, _assetRegistry);

            foreach (var uiElement in _elementsUILeftWindow)
                uiElement.SetActive(true);

            _dataWindowUniversalLeft.SetTitleRightButton(TextData.Get(219));
            _dataWindowUniversalLeft.SetTitleRegisterVisualExamButton(TextData.Get(391));
            _dataWindowUniversalLeft.SetVisibilityLeftButton(false);
            _dataWindowUniversalLeft.SetVisibilityRightButton(true);
            _dataWindowUniversalLeft.SetVisibilityRegisterVisualExButton(true);
            _dataWindowUniversalLeft.EnableRightButton();
            _dataWindowUniversalLeft.EnableRegisterVisualExButton();
            // Assigning null before the += calls drops handlers from earlier preparations, so
            // repeated activations do not stack them on the same press.
            _dataWindowUniversalLeft.OnPressRightButton = null;
            _dataWindowUniversalLeft.OnPressRightButton += () => RegisterSelectedCheckboxes_leftWindow();
            _dataWindowUniversalLeft.OnPressRightButton += () => _dataWindowUniversalLeft.SetVisibility(false, this);
            _dataWindowUniversalLeft.OnPressRightButton += () => InstrumentButton.Unpress();
            
            DiagnosticController.ResetPhysicalExamSubscribers();
            // Point selections arrive through these two events: single points go to the per-point
            // view, multi-measurement points to the choice-button view.
            DiagnosticController.physicalExamController.OnSetCheckupInfo += GenerateOrShowUIelements_rightWindow;
            DiagnosticController.physicalExamController.OnSetChoiceCheckupInfo += GenerateOrShowUIelementsMultiple_rightWindow;
            DiagnosticController.physicalExamController.ChangeAppGroupIdValue("");

            // The register button keeps the window open and also shows the iPad history, unlike
            // the right button's default handlers.
            _dataWindowUniversalLeft.OnPressRegisterVisualExButton = null;
            _dataWindowUniversalLeft.OnPressRegisterVisualExButton += () => RegisterSelectedCheckboxes_leftWindow(showIpadHistory: true);
            _patientController.ActivateExamination("5831").Forget();
        }

        /// <summary>
        /// Opens the instrument only while the diagnostic controller is running. The first
        /// activation marks the instrument active and presses its button if needed; later
        /// activations go through SetExaminationStatus(true), which prepares the window a second
        /// time.
        /// </summary>
        public override void Activate()
        {
            if (!DiagnosticController.IsRunning())
                return;

            DiagnosticController.assets.ReturnItemInHands();

            PrepareLeftWindowForExam();
            SetRightWindowStatus(status: false, topPanelStatus: true);

            DiagnosticController.contactPointManager.ActivateCurrentSetHelper(false, false);
            
            DiagnosticController.UnmarkAllExaminationButtons();

            DiagnosticController.SaveExaminationLastState("5831", string.Empty, InstrumentType.VisualInspection, this);

            if (_isActive)
            {
                SetExaminationStatus(status: true);
            }
            else
            {
                _isActive = true;
                
                if (!InstrumentButton.IsMarked())
                    InstrumentButton.PressRemotly();

                // Checkboxes exist only after GenerateCheckboxes_leftWindow has run; until then
                // the window is not shown here and the register button stays disabled.
                if (_elementsUILeftWindow.Any())
                {
                    _dataWindowUniversalLeft.SetVisibility(true, this);
                    _dataWindowUniversalLeft.OnPressRightButton = () => CloseCurrentExam().Forget();
                    CheckLeftRightButtonsStatus();
                }
                else
                {
                    _dataWindowUniversalLeft.DisableRegisterVisualExButton();
                }
            }
        }

        private void CloseCurrentHintIfExists()
        {
            DiagnosticController.messageHintController.SkipCurrentAction(false);
        }
        
        /// <summary>
        /// Handles a single point selection. A repeat of the point this instance already shows in
        /// the visible right window is ignored; otherwise the window is cleared, any pending image
        /// load is cancelled, and the point's cached objects are shown or generated.
        /// </summary>
        private void GenerateOrShowUIelements_rightWindow(CheckUpRef fullCheckUp, string checkUpId, string description, bool isVital, bool isNorm)
        {
            if (_lastFullCheckUp != null 
                && _lastFullCheckUp.Id == fullCheckUp.Id 
                && _dataWindowUniversalRight.IsVisible 
                && _dataWindowUniversalRight.LastSender == this)
            {
                return;
            }

            _lastFullCheckUp = fullCheckUp;

            _dataWindowUniversalRight.SetVisibility(false, this);
            _dataWindowUniversalRight.DeactivateAllElementsInRoot();
            HideAllUIelements_rightWindow();

            // A new source is created before the generator starts because
            // GenerateUIelementsForChosenCheckup_rightWindow reads _cts.Token synchronously on
            // entry.
            _cts?.Cancel();

            _cts = new CancellationTokenSource();

            // The generator adds the point's key before its first await, so selecting the same
            // point again during an image load takes the show branch and never reaches a second
            // Add for that key.
            if (_elementsUIByKeyRightWindow.ContainsKey(fullCheckUp))
                ShowUIelementsForChosenCheckup_rightWindow(fullCheckUp);
            else
                GenerateUIelementsForChosenCheckup_rightWindow(fullCheckUp, checkUpId).Forget();
        }

        /// <summary>
        /// Shows one button per measurement. Item1 keys the button cache, Item2 holds the click
        /// actions, Item3 the label texts and Item4 a pose name per button; Item5 is not read here.
        /// </summary>
        private void GenerateOrShowUIelementsMultiple_rightWindow((string, List<UnityAction>, List<string>, List<string>, List<CheckUpRef>) value)
        {
            _lastFullCheckUp = null;
            SetRightWindowStatus(status: false);

            string patientPoseName = DiagnosticController.assets.patientController.GetPatientPoseName();
            
            // izvēle starp vairākiem mērījumiem (parasti asinsspiediena reizes)
            HideAllUIelements_rightWindow();

            if (_elementsUIChoiceButtonsRightWindow.TryGetValue(value.Item1, out List<Button> choiceButtons))
            {
                int choiceButtonIndex = 0;

                foreach (Button button in choiceButtons)
                {
                    button.gameObject.SetActive(true);
                    // A button is clickable when its pose equals the patient's current pose or its
                    // pose string fails IsCorrect(); this is recomputed each time cached buttons
                    // are shown again.
                    if (value.Item4[choiceButtonIndex] == patientPoseName || value.Item4[choiceButtonIndex].IsCorrect() == false)
                    {
                        button.interactable = true;
                    }
                    else
                    {
                        button.interactable = false;
                    }

                    choiceButtonIndex++;
                }

            }
            else
            {
                // First visit for this key: buttons are generated once and cached. Item2, Item3
                // and Item4 are indexed together, so each must hold at least Item3.Count entries.
                _elementsUIChoiceButtonsRightWindow.Add(value.Item1, new List<Button>());
                
                for (int i = 0; i < value.Item3.Count; i++)
                {
                    string theText = DiagnosticController.FormatVitalSignVariables(value.Item3[i]);
                    Button button = _dataWindowUniversalRight.GenerateButton(theText, value.Item2[i]);
                    _elementsUIChoiceButtonsRightWindow[value.Item1].Add(button);
                    
                    if (value.Item4[i] != patientPoseName && value.Item4[i].IsCorrect())
                    {
                        button.interactable = false;
                    }
                }
            }

            // The top panel stays hidden for this view, and the history view is hidden while a
            // measurement is chosen.
            SetRightWindowStatus(status: true, topPanelStatus: false);
            DiagnosticController.HideHistoryB();
        }

        /// <summary>
        /// Builds the right-window view for one point. The title is created and cached at once, the
        /// optional image is loaded, then candidates are assembled from the real finding plus
        /// distractors. In learning mode, or when no image could be shown, the real finding is
        /// shown as text and registered automatically instead of asking the user.
        /// </summary>
        private async UniTaskVoid GenerateUIelementsForChosenCheckup_rightWindow(CheckUpRef fullCheckUp, string rightCheckUpID)
        {
            var isLearning = DiagnosticController.IsLearningMode;
            var token = _cts.Token;

            // rightCheckUpID names the real finding; when it is not a child of the point the point
            // itself is used, which counts as the normal finding. Example: children A and B with
            // rightCheckUpID B yields B; an id matching no child yields the point.
            var rightCheckUp = fullCheckUp.Children.FirstOrDefault(x => x.Id == rightCheckUpID) ?? fullCheckUp;

            bool isCheckUpSameWithRightCheckUp = rightCheckUp.Id == fullCheckUp.Id;

            string fullCheckUpName = DiagnosticController.FormatVitalSignVariables(fullCheckUp.Name);
            GameObject fullCheckupTitle = _dataWindowUniversalRight.GenerateTitle(fullCheckUpName);
            _elementsUIRightWindow.Add(fullCheckupTitle);

            _elementsUIByKeyRightWindow.Add(fullCheckUp, new List<GameObject>());
            _elementsUIByKeyRightWindow[fullCheckUp].Add(fullCheckupTitle);

            // The prompt text is created before the await and is later either kept or destroyed
            // once the candidate count is known.
            GameObject chooseAnswerObject = _dataWindowUniversalRight.GenerateText(TextData.Get(419));

            var imageShown = false;
            if (rightCheckUp.MediaFile.IsSome(out var mediaFileRef))
            {
                var guard = await DiagnosticController.MediaWarmupService.Get(mediaFileRef);
                // The token is not passed to the load; it is only checked afterwards, and the exit
                // also requires that another point is now current. On exit the partial objects and
                // the cache key are removed, so a later visit regenerates the view.
                if (token.IsCancellationRequested && _lastFullCheckUp != fullCheckUp)
                {
                    _elementsUIByKeyRightWindow.Remove(fullCheckUp);
                    _elementsUIRightWindow.Remove(fullCheckupTitle);
                    UnityEngine.Object.Destroy(fullCheckupTitle);
                    UnityEngine.Object.Destroy(chooseAnswerObject);
                    return;
                }
                // A failed load only logs and leaves imageShown false, which sends the flow to the
                // text-and-auto-register branch below.
                if (guard.IsErr(out var error, out var asset))
                {
                    Debug.LogError($"[{nameof(ScenarioInstrumentVisualInspection)}] Failed to load image, will show text result. Error: {error}");
                }
                else
                {
                    var image = _dataWindowUniversalRight.GenerateEmptyRawImage();
                    var texture = (Texture2D)asset;
                    
                    // Width is fixed at 550 and height follows the texture's aspect ratio; a
                    // 1100×825 texture has ratio about 1.333 and gets height 412.5.
                    var aspectRatio = (float)texture.width / texture.height;
                    var height = 550f / aspectRatio;
                    
                    image.texture = texture;
                    image.GetComponent<RectTransform>().sizeDelta = new Vector2(550f, height);
                    _elementsUIRightWindow.Add(image.gameObject);
                    _elementsUIByKeyRightWindow[fullCheckUp].Add(image.gameObject);
                    imageShown = true;
                }
            }

            // The normal finding is labelled with the point's Details text and a pathology with
            // its own Name; GenerateAnswerButtons labels the checkboxes by the same rule.
            var checkupName = isCheckUpSameWithRightCheckUp ? rightCheckUp.Details.OrElse(string.Empty) : rightCheckUp.Name;

            var allAnswers = new List<CheckUpRef>() { rightCheckUp };
            
            if (!isCheckUpSameWithRightCheckUp && !allAnswers.Contains(fullCheckUp))
                allAnswers.Add(fullCheckUp);
            
            // Pads the candidates with distractor children up to three entries. Example: a
            // pathology answer plus the point itself start at two, so one distractor is added; a
            // normal answer starts at one and can get two.
            AddDestructorsFromCheckUp(fullCheckUp, rightCheckUpID, allAnswers);
            
            // No choice is offered here: the prompt is destroyed, the finding text is shown and
            // the real finding is registered, which is why isCorrectCheckUp is passed as true.
            if (isLearning || !imageShown || allAnswers.IsEmpty())
            {
                UnityEngine.Object.Destroy(chooseAnswerObject);

                GameObject checkboxTitle = _dataWindowUniversalRight.GenerateText(checkupName);
                _elementsUIRightWindow.Add(checkboxTitle);

                _elementsUIByKeyRightWindow[fullCheckUp].Add(checkboxTitle);
                
                // Awaited before the window is shown, so it appears only after any active hint has
                // closed and the answer has been registered.
                await AutoRegisterCheckUp(fullCheckUp, rightCheckUp, true, isCheckUpSameWithRightCheckUp);
                SetRightWindowStatus(status: true, topPanelStatus: true);
                
                return;
            }

            // The list is shuffled here and again inside GenerateAnswerButtons; the order the user
            // sees comes from the second shuffle.
            var allAnswersShuffled = allAnswers.Shuffle().ToList();
            GenerateAnswerButtons(fullCheckUp, allAnswersShuffled, rightCheckUpID, isCheckUpSameWithRightCheckUp);

            // With a single candidate there is nothing to choose, so the prompt is dropped.
            if (allAnswersShuffled.Count > 1)
            {
                _elementsUIRightWindow.Add(chooseAnswerObject);
                _elementsUIByKeyRightWindow[fullCheckUp].Add(chooseAnswerObject);
            }
            else
            {
                UnityEngine.Object.Destroy(chooseAnswerObject);
            }
                

            GenerateActionBigButtons_rightWindow(fullCheckUp);
            SetRightWindowStatus(status: true, topPanelStatus: true);
        }

        /// <summary>
        /// Creates one checkbox per candidate, all in one new group, and caches them under the
        /// point. isRightNorma is true when the real finding is the point itself, the normal
        /// finding.
        /// </summary>
        private void GenerateAnswerButtons(CheckUpRef fullCheckUp, List<CheckUpRef> allAnswers, string rightCheckUpID, bool isRightNorma)
        {
            var checkboxesGroupId = _dataWindowUniversalRight.GenerateGroupId();

            _checkboxesBigButtonsRightWindow.Add(fullCheckUp, new List<CheckBoxBigButton>());

            allAnswers = allAnswers.Shuffle().ToList();
            
            foreach (CheckUpRef checkUp in allAnswers)
            {
                string checkupName = checkUp.Id == fullCheckUp.Id ? checkUp.Details.OrElse(string.Empty) : checkUp.Name;
                
                bool isRightCheckUp = checkUp.Id == rightCheckUpID;

                var checkbox = _dataWindowUniversalRight.GenerateCheckBox(checkupName, checkboxesGroupId, false, DataWindowUniversal.CheckBoxState.None, true, null);
                // Every checkbox carries whether the real finding is normal, so a wrong pick
                // scores as the opposite of the real finding.
                checkbox.Value = (isRightCheckUp, isRightNorma);

                _elementsUIRightWindow.Add(checkbox.gameObject);
                _checkboxesBigButtonsRightWindow[fullCheckUp].Add(checkbox);
                _elementsUIByKeyRightWindow[fullCheckUp].Add(checkbox.gameObject);
            }
        }

        /// <summary>
        /// Adds shuffled children of the point as found in DBRef, except the real finding and ids
        /// in the VisualExamPoints distractor filter, while the list has fewer than three entries.
        /// The TakeWhile predicate reads sourceList.Count as AddRange adds each item, so the list
        /// stops at three.
        /// </summary>
        private void AddDestructorsFromCheckUp(CheckUpRef fullCheckUp, string rightCheckUpId, List<CheckUpRef> sourceList)
        {
            if (sourceList.Count == 3)
                return;
            
            var childrenCheckUps = DBRef.CheckUpsRef.CheckUpsById[fullCheckUp.Id].Children.Where(x => x.Id != rightCheckUpId)
                .Shuffle().ToList();

            if (!childrenCheckUps.Any())
                return;

            var filterDistructors = new List<string>();
            // Without a filter named VisualExamPoints no child is excluded.
            var visualExamPointsFilter = DBRef.SourceLoader
                .DistractorFilterList
                .FirstOrDefault(df => df.Name.Equals("VisualExamPoints"));

            if (visualExamPointsFilter != null)
                filterDistructors.AddRange(visualExamPointsFilter.CheckupIds.Select(i => i.ToString()));
            
            var childrenIdsToPick = childrenCheckUps
                .Where(childCheckup => !filterDistructors.Contains(childCheckup.Id))
                .TakeWhile(_ => sourceList.Count < 3);
            
            sourceList.AddRange(childrenIdsToPick);
        }

        /// <summary>
        /// Hiding ignores the other arguments. Showing records this instance as LastSender, which
        /// the early return in GenerateOrShowUIelements_rightWindow checks, hides the side buttons
        /// by default and resets the scroll position.
        /// </summary>
        private void SetRightWindowStatus(bool status, bool topPanelStatus = true, bool leftAndRightButtonsStatus = false)
        {
            if (!status)
            {
                _dataWindowUniversalRight.SetVisibility(false, this);
                return;
            }

            _dataWindowUniversalRight.SetTopPanelStatus(topPanelStatus);
            _dataWindowUniversalRight.LastSender = this;
            _dataWindowUniversalRight.SetVisibilityLeftButton(leftAndRightButtonsStatus);
            _dataWindowUniversalRight.SetVisibilityRightButton(leftAndRightButtonsStatus);
            _dataWindowUniversalRight.SetVisibility(true, this);
            _dataWindowUniversalRight.SetScrollBarDefaultValue();
        }

        /// <summary>
        /// Activates the objects cached for the chosen point and deactivates those of every other
        /// point.
        /// </summary>
        private void ShowUIelementsForChosenCheckup_rightWindow(CheckUpRef fullCheckUp)
        {
            foreach (KeyValuePair<CheckUpRef, List<GameObject>> pair in _elementsUIByKeyRightWindow)
            {
                if (pair.Key == fullCheckUp)
                {
                    foreach (GameObject go in pair.Value)
                        go.SetActive(true);
                }
                else
                {
                    foreach (GameObject go in pair.Value)
                        go.SetActive(false);
                }
            }

            SetRightWindowStatus(status: true, topPanelStatus: true);
        }

        /// <summary>
        /// Deactivates every cached per-point object and every non-null choice button; the objects
        /// stay cached for later showing.
        /// </summary>
        private void HideAllUIelements_rightWindow()
        {
            foreach (GameObject go in _elementsUIByKeyRightWindow.SelectMany(pair => pair.Value))
                go.SetActive(false);

            if (!_elementsUIChoiceButtonsRightWindow.Any())
                return;

            foreach (Button button in _elementsUIChoiceButtonsRightWindow
                .SelectMany(keyValuePair => keyValuePair.Value, (keyValuePair, button) => new { keyValuePair, button })
                .Where(a => a.button != null)
                .Select(a => a.button))
            {
                button.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// A press on any answer checkbox registers the marked answer and closes the window; a
        /// press on a box that cannot be unchecked only hides the window.
        /// </summary>
        private void GenerateActionBigButtons_rightWindow(CheckUpRef fullCheckUp)
        {
            foreach (CheckBoxBigButton checkBox in _checkboxesBigButtonsRightWindow[fullCheckUp])
            {
                checkBox.OnPress += () => RegisterAnswerAndCloseWindow_rightWindow(fullCheckUp);
                checkBox.OnPressWhenCannotBeUnchecked += () => _dataWindowUniversalRight.SetVisibility(false, this);
            }
        }

        /// <summary>
        /// A correct normal finding gives Norm, a correct pathology gives Pathology, and a wrong
        /// pick gives the opposite of the real finding. The iPad line shows TextData entry 308 when
        /// the finding is the point itself, otherwise the finding's name.
        /// </summary>
        private async UniTask AutoRegisterCheckUp(CheckUpRef fullCheckUp, CheckUpRef rightCheckUp, bool isCorrectCheckUp, bool isNormaForCorrectCheckUp)
        {
            PhysicalPointAnswerType answer;

            if (isCorrectCheckUp)
                answer = isNormaForCorrectCheckUp ? PhysicalPointAnswerType.Norm : PhysicalPointAnswerType.Pathology;
            else
                answer = isNormaForCorrectCheckUp ? PhysicalPointAnswerType.Pathology : PhysicalPointAnswerType.Norm;

            var resultText = fullCheckUp.Id == rightCheckUp.Id ? $"{fullCheckUp.Name}: {TextData.Get(308)}" : $"{fullCheckUp.Name}: {rightCheckUp.Name}";
            
            GenerateOrChangeResultTextIPad(fullCheckUp.Id, resultText);
            DiagnosticController.physicalExamController.SetPhysicalPointVisitedStatus(fullCheckUp);

            // Registration is deferred until the hint controller reports inactive, polled on each
            // Update.
            if (DiagnosticController.messageHintController.IsActive)
                await UniTask.WaitWhile(() => DiagnosticController.messageHintController.IsActive, PlayerLoopTiming.Update);
            
            
            DiagnosticController.physicalExamController.RegisterAnswer(answer, true);
        }

        /// <summary>
        /// Hides the window, then registers every marked checkbox of the point. The checkbox's
        /// visible text is stored per point id for the answer history and written to the iPad line.
        /// Example: real finding normal (isRightNorma true) and a distractor marked gives Pathology
        /// with isCorrectAnswer false.
        /// </summary>
        private void RegisterAnswerAndCloseWindow_rightWindow(CheckUpRef fullCheckUp)
        {
            _dataWindowUniversalRight.SetTopPanelStatus(false);
            _dataWindowUniversalRight.SetVisibility(false, this);

            foreach (CheckBoxBigButton checkBoxBigButton in _checkboxesBigButtonsRightWindow[fullCheckUp]
                .Where(checkBoxBigButton => checkBoxBigButton.IsMarked))
            {
                (bool isCorrectAnswer, bool isRightNorma) = ((bool, bool))checkBoxBigButton.Value;

                PhysicalPointAnswerType answer;
                
                if (isCorrectAnswer)
                    answer = isRightNorma ? PhysicalPointAnswerType.Norm : PhysicalPointAnswerType.Pathology;
                else
                    answer = isRightNorma ? PhysicalPointAnswerType.Pathology : PhysicalPointAnswerType.Norm;

                string userAnswerText = checkBoxBigButton.GetComponentInChildren<TextMeshProUGUI>().text;

                string resultText = fullCheckUp.Name + ": " + userAnswerText;

                UserSelectedAnswerTextByCheckUpId[fullCheckUp.Id] = userAnswerText;
                
                GenerateOrChangeResultTextIPad(fullCheckUp.Id, resultText);
                DiagnosticController.physicalExamController.RegisterAnswer(answer, isCorrectAnswer);
            }
        }
        
        /// <summary>
        /// Builds the left-window checkboxes once per Reset, for checkups without a contact point.
        /// Learning mode lists every finding of the patient's status checkups; otherwise the
        /// self-check variant mixes them with distractors.
        /// </summary>
        public void GenerateCheckboxes_leftWindow(
            List<CheckUpRef> allCheckupsNoPoint,
            List<CheckUpRef> statusCheckups)
        {
            // Code in this method sometimes can be executed two times at same time
            // Use early return for first call by setting flag 
            if (_isUIGeneratedLeftWindow)
                return;

            var isLearning = DiagnosticController.IsLearningMode;

            // The flag is set before the null check, so in learning mode a call with a null list
            // also blocks later calls until Reset.
            _isUIGeneratedLeftWindow = true;

            if ((statusCheckups == null || allCheckupsNoPoint == null) && isLearning)
                return;
            
            allCheckupsNoPoint ??= new List<CheckUpRef>();
            statusCheckups ??= new List<CheckUpRef>();

            // Only status checkups with no contact point names belong in this window; the right
            // window handles point checkups.
            var statusCheckUpsNoPoint = statusCheckups.Where(x => x.ContactPointNames.IsNullOrEmpty()).ToList();

            if (isLearning)
                GenerateCheckboxes_leftWindowLearning(statusCheckUpsNoPoint, allCheckupsNoPoint);
            else
                GenerateCheckboxes_leftWindowSelfCheckExam(statusCheckUpsNoPoint, allCheckupsNoPoint);
        }

        /// <summary>
        /// Learning layout: each status checkup gets a title and one checkbox per child, or a
        /// single normal-finding checkbox labelled with Details when it has no children. Default
        /// checkups absent from the status follow with a title and a normal checkbox. All boxes
        /// share one group id.
        /// </summary>
        private void GenerateCheckboxes_leftWindowLearning(List<CheckUpRef> statusCheckUpsNoPoint, List<CheckUpRef> allCheckupsNoPoint)
        {
            int checkBoxGroupId = _dataWindowUniversalLeft.GenerateGroupId();

            foreach (CheckUpRef checkUp in statusCheckUpsNoPoint)
            {
                // In developer sessions the checkup id is appended to the title.
                var id = SessionData.Get(SessionData.Key.Developer, false)
                    ? " ID: " + checkUp.Id
                    : "";
                
                GenerateTitle_leftWindow(checkUp.Name + id);

                var checkUpChildren = checkUp.Children;

                if (checkUpChildren.Any())
                {
                    foreach (CheckUpRef child in checkUpChildren)
                        GenerateCheckButton_leftWindow(checkUp, child.Id, child.Name, checkBoxGroupId);

                    continue;
                }
                
                GenerateCheckButton_leftWindow(checkUp, checkUp.Id, checkUp.Details.OrElse(string.Empty), checkBoxGroupId);
            }
            
            // ambulatory
            var statusCheckUpsNoPointIds = statusCheckUpsNoPoint.Select(s => s.Id).ToList();
            
            foreach (CheckUpRef checkUp in allCheckupsNoPoint
                .Where(c => c.IsDefault && !statusCheckUpsNoPointIds.Contains(c.Id))
                .ToList())
            {
                var id = SessionData.Get(SessionData.Key.Developer, false)
                    ? " ID: " + checkUp.Id
                    : "";
                
                GenerateTitle_leftWindow(checkUp.Name + id);
                GenerateCheckButton_leftWindow(checkUp, checkUp.Id, checkUp.Details.OrElse(string.Empty), checkBoxGroupId);
            }
        }

        /// <summary>
        /// Self-check layout: status, ambulatory (default but not in status) and up to three filler
        /// checkups are shuffled together. Each gets a title, finding checkboxes sized by
        /// GetMaxAnswersCountForNoPointCheckUp, and a final normal-finding checkbox labelled with
        /// Details.
        /// </summary>
        private void GenerateCheckboxes_leftWindowSelfCheckExam(List<CheckUpRef> statusCheckUpsNoPoint, List<CheckUpRef> allCheckupsNoPoint)
        {
            int checkBoxGroupId = _dataWindowUniversalLeft.GenerateGroupId();

            var distractorIdsForFilterWhereMandatory = new List<string>();
            // Ids in the VisualExam filter are skipped only when picking children of filler
            // checkups.
            var visualExtraFilter = DBRef.SourceLoader.DistractorFilterList.FirstOrDefault(df => df.Name.Equals("VisualExam"));
            
            if (visualExtraFilter != null)
                distractorIdsForFilterWhereMandatory = visualExtraFilter.CheckupIds.Select(i => i.ToString()).ToList();
            
            var statusCheckUpsNoPointIds = statusCheckUpsNoPoint.Select(s => s.Id).ToList();
            var ambulatoryCheckUps = allCheckupsNoPoint.Where(c => c.IsDefault && !statusCheckUpsNoPointIds.Contains(c.Id)).ToList();
            
            var filterDistructors = new List<CheckUpRef>();
            
            // Distractors where 1 distractor should be included
            foreach (CheckUpRef statusCheckUp in allCheckupsNoPoint)
            {
                if (statusCheckUpsNoPoint.Any(x => x.Id == statusCheckUp.Id) ||
                    ambulatoryCheckUps.Any(x => x.Id == statusCheckUp.Id))
                {
                    continue;
                }
                
                // Fillers are the first three qualifying checkups in list order; their randomness
                // comes only from the later shuffle.
                if (filterDistructors.Count >= 3)
                    break;
                
                filterDistructors.Add(statusCheckUp);
            }

            // Final distractor result list until max of 3
            foreach (CheckUpRef checkUp in statusCheckUpsNoPoint.Concat(filterDistructors).Concat(ambulatoryCheckUps).Shuffle())
            {
                GenerateTitle_leftWindow(checkUp.Name);

                // Names aside, hasMandatoryDistractors marks a status checkup and
                // hasDistractorsForMandatory an ambulatory one; neither means a filler.
                var hasMandatoryDistractors = statusCheckUpsNoPoint.Contains(checkUp);
                var hasDistractorsForMandatory = ambulatoryCheckUps.Contains(checkUp);

                var hasRandomDistractors =
                    !hasMandatoryDistractors
                    && !hasDistractorsForMandatory;
                
                // The DBRef entry sets the child count and, below, supplies extra children;
                // checkUp itself only supplies the status children.
                var checkUpRef = DBRef.CheckUpsRef.CheckUpsById[checkUp.Id];
                var maxAnswersCount = GetMaxAnswersCountForNoPointCheckUp(checkUpRef);

                if (hasRandomDistractors)
                {
                    var randomDistractors = new List<CheckUpRef>();
                    foreach (CheckUpRef child in checkUp.Children)
                    {
                        if (randomDistractors.Count >= maxAnswersCount)
                        {
                            break;
                        }
                        
                        if (!distractorIdsForFilterWhereMandatory.Contains(child.Id))
                            randomDistractors.Add(child);
                    }

                    foreach (var child in randomDistractors.Shuffle())
                        GenerateCheckButton_leftWindow(checkUp, child.Id, child.Name, checkBoxGroupId);

                    GenerateCheckButton_leftWindow(checkUp, checkUp.Id, checkUp.Details.OrElse(string.Empty), checkBoxGroupId);
                    continue;
                }
                
                // A status checkup starts with all of its own children and an ambulatory one
                // starts empty; both are topped up from the DBRef children, skipping duplicates,
                // until the count equals maxAnswersCount.
                var mandatoryButtons = new List<CheckUpRef>();

                if (hasMandatoryDistractors)
                    mandatoryButtons.AddRange(checkUp.Children);

                foreach (CheckUpRef child in checkUpRef.Children)
                {
                    if (mandatoryButtons.Count == maxAnswersCount)
                        break;
                        
                    if (mandatoryButtons.All(x => x.Id != child.Id))
                        mandatoryButtons.Add(child);
                }
                    
                foreach (var child in mandatoryButtons.Shuffle())
                    GenerateCheckButton_leftWindow(checkUp, child.Id, child.Name, checkBoxGroupId);
                
                GenerateCheckButton_leftWindow(checkUp, checkUp.Id, checkUp.Details.OrElse(string.Empty), checkBoxGroupId);
            }
        }

        /// <summary>
        /// Picks a random answer count from the child count clamped to 3..6. Unity's integer
        /// Random.Range excludes its maximum, so 5 children give 3 or 4 and 10 children give 3, 4
        /// or 5; with 2 children both bounds are 2 and 2 is returned.
        /// </summary>
        private static int GetMaxAnswersCountForNoPointCheckUp(CheckUpRef checkUp)
        {
            var minAnswersCount = checkUp.Children.Count < 3 ? checkUp.Children.Count : 3;
            var maxAnswersCount = checkUp.Children.Count > 6 ? 6 : checkUp.Children.Count;

            return UnityEngine.Random.Range(minAnswersCount, maxAnswersCount);
        }
        
        /// <summary>
        /// Titles start inactive; PrepareLeftWindowForExam and SetExaminationStatus activate them.
        /// </summary>
        private void GenerateTitle_leftWindow(string name)
        {
            GameObject title = _dataWindowUniversalLeft.GenerateTitle(name);
            _elementsUILeftWindow.Add(title);
            title.SetActive(false);
        }

        /// <summary>
        /// Creates an inactive checkbox whose Value is (group checkup, chosen id). A chosen id
        /// equal to the group's own id is the normal-finding box; any other id is a pathology
        /// child.
        /// </summary>
        private void GenerateCheckButton_leftWindow(
            CheckUpRef fullCheckUp,
            string diseaseId,
            string diseaseName,
            int checkBoxGroupId)
        {
            var checkBox = _dataWindowUniversalLeft.GenerateCheckBox(diseaseName, checkBoxGroupId, true, DataWindowUniversal.CheckBoxState.None, false, null);
            _elementsUILeftWindow.Add(checkBox.gameObject);
            checkBox.gameObject.name = $"CheckBoxButton: {diseaseId} | {diseaseName}";
            checkBox.Value = (fullCheckUp, diseaseId);
            checkBox.gameObject.SetActive(false);
            _checkboxesLeftWindow.Add(checkBox);
            // On each press the mark is tracked, normal and pathology boxes of the group are kept
            // exclusive, and the register button is refreshed.
            checkBox.OnPress += () =>
            {
                SaveButtonMarkedStatus(checkBox);
                ActivateCheckPatalogyAndNormaButtons(checkBox);
                CheckLeftRightButtonsStatus();
            };
        }

        /// <summary>
        /// Adds a newly marked button to the list and removes the button otherwise.
        /// </summary>
        private void SaveButtonMarkedStatus(CheckBoxBigButton button)
        {
            if (button.IsMarked && !_markedButtons.Contains(button))
                _markedButtons.Add(button);
            else
                _markedButtons.Remove(button);
        }

        private void CheckLeftRightButtonsStatus()
        {
            _dataWindowUniversalLeft.SetVisibilityLeftButton(false);

            if (_markedButtons.Any(x => x != null))
            {
                _dataWindowUniversalLeft.EnableRegisterVisualExButton();
            }
            else
            {
                _dataWindowUniversalLeft.DisableRegisterVisualExButton();
            }
        }

        /// <summary>
        /// Rebuilds selections from scratch. Each enabled checkbox is read: marked ones are
        /// collected per group and into visualExamController.PassedAnswers, cleared first; unmarked
        /// ones are removed from PassedAnswersLeftWindow and from their point's iPad line. Each
        /// group is then judged, merged, added to the disease history and registered.
        /// </summary>
        private void RegisterSelectedCheckboxes_leftWindow(bool showIpadHistory = false)
        {
            CloseCurrentHintIfExists();

            _allSelectedAnswersInLeftWindow = new Dictionary<CheckUpRef, List<string>>();
            
            _allSelectedAnswersByGroupID = new Dictionary<CheckUpRef, bool>();

            var visualExamPassedAnswers = DiagnosticController.visualExamController.PassedAnswers;
            visualExamPassedAnswers.Clear();
                
            foreach (CheckBoxBigButton checkBoxBigButton in _checkboxesLeftWindow.Where(checkBoxBigButton => !checkBoxBigButton.IsDisabled))
            {
                (CheckUpRef, string) checkUpCheckBoxInfo = ((CheckUpRef, string))checkBoxBigButton.Value;
                (CheckUpRef checkUp, string checkUpId) = checkUpCheckBoxInfo;

                if (checkBoxBigButton.IsMarked)
                {
                    _allSelectedAnswersInLeftWindow.TryAdd(checkUp, new List<string>());
                    _allSelectedAnswersInLeftWindow[checkUp].Add(checkUpId);

                    visualExamPassedAnswers.TryAdd(checkUp.Id, new List<string>());
                    visualExamPassedAnswers[checkUp.Id].Add(checkUpId);
                }
                else
                {
                    if (PassedAnswersLeftWindow.TryGetValue((checkUp), out List<string> value))
                    {
                        value.Remove(checkUpId);
                    }

                    if (visualExamPassedAnswers.TryGetValue(checkUp.Id, out List<string> visualExamValue))
                    {
                        visualExamValue.Remove(checkUpId);
                    }
                    RemoveResultTextIPad(checkUpId);
                }
            }
            
            GenerateOrChangeResultTextIPadForNoPointCheckUp(_allSelectedAnswersInLeftWindow);

            foreach (var (key, value) in _allSelectedAnswersInLeftWindow)
            {
                _allSelectedAnswersByGroupID.TryAdd(key, false);
                
                // A group missing from RuntimeData keeps false and is not merged into
                // PassedAnswersLeftWindow.
                if (!DiagnosticController.RuntimeData.CheckUpsById.TryGetValue(key.Id, out var checkUpRef))
                    continue;

                // The expected selection is all children of the group, or the group's own id when
                // it has none.
                var childrenCheckUpIds = checkUpRef.Children is not null && checkUpRef.Children.Count != 0
                    ? checkUpRef.Children.Select(x => x.Id).ToList()
                    : new List<string> { checkUpRef.Id };

                // A full match needs the same count and every selected id expected. Example:
                // children A and B with both marked gives true, registered as Norm; only A marked
                // gives false and None. Groups failing the count test also skip the merge below.
                if (value.Count != childrenCheckUpIds.Count)
                {
                    _allSelectedAnswersByGroupID[key] = false;
                    continue;
                }

                var counter = false;

                foreach (string checkUp in value)
                {
                    if (childrenCheckUpIds.Contains(checkUp))
                    {
                        counter = true;
                    }
                    else
                    {
                        counter = false;
                        break;
                    }
                }

                _allSelectedAnswersByGroupID[key] = counter;
                
                // Selected ids are merged without duplicates; earlier ids stay unless a later
                // unmark removed them.
                PassedAnswersLeftWindow.TryAdd(key, new List<string>());
                
                foreach (string checkUp in value)
                {
                    if (!PassedAnswersLeftWindow[key].Contains(checkUp))
                        PassedAnswersLeftWindow[key].Add(checkUp);
                }
            }

            // Called after PassedAnswers has been filled for this registration.
            DiagnosticController.visualExamController.AddToDiseaseHistoryNewUI();

            foreach (var (key, value) in _allSelectedAnswersByGroupID)
            {
                DiagnosticController.physicalExamController.RegisterAnswerNewUI(value ? PhysicalPointAnswerType.Norm : PhysicalPointAnswerType.None, key.Id, true);
            }

            // Only the register button passes true.
            if (showIpadHistory)
                DiagnosticController.GetIPadUniversal().SetVisible(true);
        }

        /// <summary>
        /// Registers pending left-window selections before hiding both windows and all generated
        /// objects, then awaits the physical exam mode exit before releasing the button's chosen
        /// state.
        /// </summary>
        public override async UniTask Deactivate()
        {
            _dataWindowUniversalLeft.SetVisibility(false, this);
            _dataWindowUniversalLeft.SetVisibilityRegisterVisualExButton(false);
            _dataWindowUniversalLeft.DisableRegisterVisualExButton();
            
            RegisterSelectedCheckboxes_leftWindow();

            _isActive = false;
            _dataWindowUniversalLeft.SetVisibility(false, this);
            _dataWindowUniversalRight.SetVisibility(false, this);
            _dataWindowUniversalRight.SetTopPanelStatus(false);

            foreach (GameObject go in _elementsUILeftWindow.Where(item => item != null))
                go.SetActive(false);

            foreach (GameObject go in _elementsUIRightWindow.Where(item => item != null))
                go.SetActive(false);

            foreach (Button button in _elementsUIChoiceButtonsRightWindow
                .SelectMany(keyValuePair => keyValuePair.Value,
                    (keyValuePair, button) => new { keyValuePair, button })
                .Where(a => a.button != null)
                .Select(a => a.button))
            {
                button.gameObject.SetActive(false);
            }

            await DiagnosticController.physicalExamController.OnModeExit(false, ChangePlayerManagerCameraType.Type.Default, true, true);

            InstrumentButton.ButtonUI.SetChosenStatus(false);
        }

        private void Disable()
        {
            InstrumentButton.Disable(true);
        }

        /// <summary>
        /// Forgets selections and generated objects so GenerateCheckboxes_leftWindow can build them
        /// again; left and right objects and iPad group lines are destroyed, and Disable turns off
        /// the instrument button.
        /// </summary>
        public void Reset()
        {
            _markedButtons.Clear();
            _isUIGeneratedLeftWindow = false;
            _lastFullCheckUp = null;
            PassedAnswersLeftWindow.Clear();
            _checkboxesLeftWindow.Clear();
            _elementsUIByKeyRightWindow.Clear();
            _checkboxesBigButtonsRightWindow.Clear();

            foreach (GameObject uiElement in _elementsUILeftWindow.Where(item => item != null))
            {
                uiElement.SetActive(false);
                UnityEngine.Object.Destroy(uiElement);
            }

            foreach (GameObject uiElement in _elementsUIRightWindow.Where(item => item != null))
            {
                uiElement.SetActive(false);
                UnityEngine.Object.Destroy(uiElement);
            }
            
            foreach (GameObject ipadElement in _ipadGroupElements.Values.Where(element => element != null))
            {
                UnityEngine.Object.Destroy(ipadElement);
            }
            
            _ipadGroupElements.Clear();
            
            _elementsUILeftWindow.Clear();
            _elementsUIRightWindow.Clear();
            _elementsUIByKeyRightWindow.Clear();

            Disable();
        }

        /// <summary>
        /// Marking a pathology box unchecks the group's normal box; marking the normal box unchecks
        /// all pathology boxes of the group. Unmarking changes nothing.
        /// </summary>
        private void ActivateCheckPatalogyAndNormaButtons(CheckBoxBigButton checkBox)
        {
            var (fullCheckUp, checkupId) = ((CheckUpRef, string))checkBox.Value;

            if (checkBox.IsMarked)
            {
                if (checkupId != fullCheckUp.Id)
                {
                    var normaButton = FindNormaCheckupCheckBoxInLeftWindow(fullCheckUp.Id);
                    
                    if(normaButton!=null)
                        normaButton.SetUnchecked(true);
                }
                else
                    UnpressPatalogyCheckupCheckBoxButtons(fullCheckUp.Id);
            }
        }

        /// <summary>
        /// Unchecks every box of the group except the normal box, whose id equals the group id.
        /// </summary>
        private void UnpressPatalogyCheckupCheckBoxButtons(string groupID)
        {
            foreach (CheckBoxBigButton checkBox in _checkboxesLeftWindow)
            {
                var (checkUp, checkupId) = ((CheckUpRef, string))checkBox.Value;

                if (checkUp.Id == groupID && checkupId != groupID)
                {
                    checkBox.SetUnchecked(true);
                }
            }
        }

        /// <summary>
        /// Returns the group's normal box, or null when there is none, as for a learning-layout
        /// group with children.
        /// </summary>
        private CheckBoxBigButton FindNormaCheckupCheckBoxInLeftWindow(string groupID)
        {
            foreach (CheckBoxBigButton checkBox in _checkboxesLeftWindow)
            {
                (CheckUpRef fullCheckUp, string checkupId) = ((CheckUpRef, string))checkBox.Value;

                if (fullCheckUp.Id != groupID || checkupId != groupID)
                    continue;

                return checkBox;
            }

            return null;
        }

        /// <summary>
        /// Lock and Unlock toggle the instrument button; Lock passes false to Disable, where Reset
        /// passes true.
        /// </summary>
        public override void Lock()
        {
            InstrumentButton.Disable(false);
        }

        public override void Unlock()
        {
            InstrumentButton.Enable();
        }

        /// <summary>
        /// Writes one iPad line per point id. An existing line for the id is overwritten. A new
        /// text whose part before the first colon passes IsCorrect() is merged into the first line
        /// containing that part; only otherwise is a line created and stored under the id.
        /// </summary>
        private void GenerateOrChangeResultTextIPad(string id, string text)
        {
            text = DiagnosticController.FormatVitalSignVariables(text);
            
            if (!_isIPadTitleGenerated)
            {
                _isIPadTitleGenerated = true;
                _iIpadUniversal.GenerateTitle(TextData.Get(88), "visualInspection");
            }

            if (_iPadUIelementsKeyAnswerText.TryGetValue(id, out GameObject value))
            {
                value.GetComponentInChildren<TextMeshProUGUI>().text = text;
                return;
            }
            
            // Example: "Skin: dry" gives the key "Skin"; a text without a colon is its own key.
            string textKey = text.Contains(':') ? text.Substring(0, text.IndexOf(':')) : text;

            GameObject resultMessage;

            if (textKey.IsCorrect())
            {
                foreach (var resultElementKeyPair in _iPadUIelementsKeyAnswerText)
                {
                    var resultElementText = resultElementKeyPair.Value.GetComponentInChildren<TextMeshProUGUI>().text;
                    
                    if (resultElementText.Contains(textKey))
                    {
                        // Merging turns periods into commas and appends the part after the colon.
                        // Example: existing "Skin: pale" and new "Skin: dry" give "Skin: pale,
                        // dry". A merged text is not stored under the new id, so a later call with
                        // that id searches again.
                        resultElementText = resultElementText.Replace(".", ", ");
                        var newText = text[(text.IndexOf(':') + 1)..];

                        // When the second-to-last character is already a comma, the new part is
                        // appended untrimmed, keeping its leading space.
                        if (resultElementText[resultElementText.Length - 2] == ',')
                        {
                            resultElementText += newText;
                        }
                        else
                        {
                            resultElementText = resultElementText + ", " + newText.Trim();
                        }
                        
                        resultElementKeyPair.Value.GetComponentInChildren<TextMeshProUGUI>().text = resultElementText;
                        
                        return;
                    }
                }
            }

            resultMessage = _iIpadUniversal.GenerateText(text, "visualInspection", false);
            _iPadUIelementsKeyAnswerText.Add(id, resultMessage);
        }
        
        /// <summary>
        /// Writes one iPad line per selected no-point group: the group name, then the names of the
        /// selected ids separated by commas, with the normal id shown as TextData entry 308 and no
        /// trailing comma. Example: group Skin with children A and B selected gives "Skin: A, B".
        /// </summary>
        private void GenerateOrChangeResultTextIPadForNoPointCheckUp(Dictionary<CheckUpRef, List<string>> groupInfo)
        {
            if (!_isIPadTitleGenerated)
            {
                _isIPadTitleGenerated = true;
                _iIpadUniversal.GenerateTitle(TextData.Get(88), "visualInspection");
            }
            
            foreach (var (key, value) in groupInfo)
            {
                TextMeshProUGUI textMesh;

                if (_ipadGroupElements.TryGetValue(key.Id, out GameObject existingIpadGroupValue))
                {
                    textMesh = existingIpadGroupValue.gameObject.GetComponentInChildren<TextMeshProUGUI>();
                }
                else
                {
                    _ipadGroupElements.Add(key.Id, null);
                    GameObject resultMessage = _iIpadUniversal.GenerateText($"{key.Name}: ", "visualInspection", false);
                    _ipadGroupElements[key.Id] = resultMessage;
                    textMesh = resultMessage.GetComponentInChildren<TextMeshProUGUI>();
                }

                // A line without a text component ends the whole method, skipping the cleanup of
                // unselected groups below.
                if (textMesh == null)
                    return;

                textMesh.text = $"{key.Name}: ";
                
                foreach (string checkupId in value)
                {
                    var checkUpText = $"{DBRef.CheckUpsRef.CheckUpsById[checkupId].Name}, ";

                    if (checkupId == key.Id)
                        checkUpText = TextData.Get(308);
                    
                    textMesh.text += checkUpText;
                }
                // Trailing spaces are trimmed first, then one trailing comma is removed.
                textMesh.text = textMesh.text.Trim();
                if (textMesh.text.Last() == ',')
                {
                    textMesh.text = textMesh.text[..^1];
                }
            }

            // Lines of groups no longer selected are destroyed and removed from the map here.
            foreach (var ipadGroup in _ipadGroupElements.ToList())
            {
                if (groupInfo.Any(groupInf => groupInf.Key.Id == ipadGroup.Key) == false)
                {
                    UnityEngine.Object.Destroy(ipadGroup.Value);
                    _ipadGroupElements.Remove(ipadGroup.Key);
                }
            }

            UpdateIpadElements();
        }

        /// <summary>
        /// Replaces the map with a copy that has no null entries.
        /// </summary>
        private void UpdateIpadElements()
        {
            var updatedIpadGroupElements = _ipadGroupElements
                .Where(groupElement => groupElement.Value != null)
                .ToDictionary(groupElement => groupElement.Key, groupElement => groupElement.Value);

            _ipadGroupElements = updatedIpadGroupElements;
        }

        /// <summary>
        /// Unknown ids are ignored.
        /// </summary>
        private void RemoveResultTextIPad(string id)
        {
            if (!_iPadUIelementsKeyAnswerText.TryGetValue(id, out var resultMessage))
                return;

            resultMessage.SetActive(false);
            UnityEngine.Object.Destroy(resultMessage);
            _iPadUIelementsKeyAnswerText.Remove(id);
        }
        
        /// <summary>
        /// Looks up the flashlight asset by its fixed id and toggles it only if the registry
        /// returns it.
        /// </summary>
        internal static void SetFlashlightObjectStatus(bool status, AssetRegistry assetRegistry)
        {
            var flashlight = assetRegistry.GetAssetById("VA318");
            if (flashlight != null)
            {
                flashlight.gameObject.SetActive(status);
            }
        }
    }
}
