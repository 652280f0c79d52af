/*
 * Runs the instrumental-research stage of a diagnostic scenario. The left data window lists child
 * checkups as checkboxes grouped under parent titles; the user marks some and presses the right
 * button to submit them. Each submitted checkup is recorded in _instrumentalResults and gets an
 * iPad button. Their reports then open one after another in the instrumental screen table, showing
 * media or text plus answer checkboxes. Marked boxes sit in the unconfirmed list until submit
 * moves them to the confirmed list. Picking an answer records it with the selector controller and
 * can flag the tracked "SelectInstrumental" action as done out of order.
 */
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.Diagnostic.Data;
using Core.Diagnostic.ScenarioUI.Components.General;
using Core.Diagnostic.ScenarioUI.Components.DataWindowUniversal;
using Core.Diagnostic.ScenarioUI.Components.IpadUniversal;
using Core.Diagnostic.ScenarioUI.Components.FullScreenTable;
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Diagnostic.ScenarioUI.Components.PanelScenarioSteps;
using ModestTree;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Core.SpeechKit;
using Cysharp.Threading.Tasks;

namespace Core.Diagnostic.Actions
{
    /// <summary>
    /// Besides the ScenarioStage overrides, this exposes checkbox generation and lookup for the
    /// left window, OnSubmit, ReportIsVisible and IsCheckupHasQuestions.
    /// </summary>
    public class ScenarioStageInstrumentalResearch : ScenarioStage
    {
        private readonly DbRef _dbRef;
        private readonly DataWindowUniversal _dataWindowUniversalLeft;        
        private readonly DiagnosticController _diagnosticController;
        private readonly IpadUniversal _iIpadUniversal;
        private readonly ScenarioStageButton _scenarioStepButton;
        private readonly InstrumentalScreenTable _table;
        private readonly Speaker _speaker;

        /// <summary>
        /// Invoked after every submit in ExecuteSelectedEvents; Reset sets it to null, so
        /// subscribers must re-attach after a reset.
        /// </summary>
        public Action OnSubmit { get; set; }
        /// <summary>
        /// Holds every checkbox generated in the left window; CheckIfFinished treats the stage as
        /// done once all of them are disabled.
        /// </summary>
        public List<CheckBoxBigButton> ElementsUICheckBoxes { get; } = new List<CheckBoxBigButton>();
        /// <summary>
        /// Set to true after a submit and back to false when the table's special close handler
        /// runs.
        /// </summary>
        public bool ReportIsVisible { get; private set; } = false;
        private readonly List<GameObject> _elementsUITitles = new List<GameObject>();
        /// <summary>
        /// Ids whose report content has already been generated in the table, so OpenReport builds
        /// it only once per id.
        /// </summary>
        private readonly List<string> _generatedReportUIids = new List<string>();
        /// <summary>
        /// Submitted checkboxes; together with the unconfirmed list below these are not readonly
        /// because Reset replaces both lists.
        /// </summary>
        private List<CheckBoxBigButton> _elementsUIConfirmedCheckBoxes = new List<CheckBoxBigButton>();
        /// <summary>
        /// Checkboxes marked since the last submit; the right button is enabled exactly when this
        /// list is non-empty.
        /// </summary>
        private List<CheckBoxBigButton> _elementsUIUnconfirmedCheckBoxes = new List<CheckBoxBigButton>();

        /// <summary>
        /// Maps each parent checkup to the set of its children that have been submitted.
        /// </summary>
        private readonly Dictionary<CheckUpRef, HashSet<CheckUpRef>> _instrumentalResults = new Dictionary<CheckUpRef, HashSet<CheckUpRef>>();

        /// <summary>
        /// iPad buttons created in AddToResults, destroyed by ResetUI.
        /// </summary>
        private readonly List<GameObject> _iPadUIelements = new List<GameObject>();
        /// <summary>
        /// Set by SetVisible and cleared by Disable; Unlock uses it to decide whether to re-mark
        /// the stage button.
        /// </summary>
        private bool _isActive;
        private bool _isLocked;

        /// <summary>
        /// Created lazily by the first AddToResults call and destroyed and nulled by ResetUI, so
        /// the next result recreates it.
        /// </summary>
        private GameObject _titleIpad;

        public ScenarioStageInstrumentalResearch(ScenarioStageButton scenarioStepButton, DiagnosticController diagnosticController, Speaker speaker)
        {
            // Any exception here is only logged, so the object can survive with some fields unset.
            try
            {
                _diagnosticController = diagnosticController;
                _speaker = speaker;
                _dbRef = _diagnosticController.DbRef;
                _scenarioStepButton = scenarioStepButton;
                // The button is enabled first; if the stage should not be shown, Disable turns it
                // off again.
                _scenarioStepButton.Enable();
                _dataWindowUniversalLeft = _diagnosticController.GetDataWindowUniversal_Left();                
                _iIpadUniversal = _diagnosticController.GetIPadUniversal();
                _table = _diagnosticController.GetInstrumentalScreenTable();
                if (_diagnosticController.instrumentalSelectorController.ShouldShowStage())
                {
                    // GenerateActions hands this stage to the selector controller's Init and then
                    // hides the stage.
                    GenerateActions();
                }
                else
                {
                    Disable();
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("[ScenarioStageInstrumentalResearch] Unexpected exception. Check next logs...: " + ex);
            }
        }

        public override void SetVisible(bool val)
        {
            // Recorded for both true and false, so Unlock knows whether the stage is currently
            // shown.
            _isActive = val;

            if (val)
            {
                // When shown, the right button becomes the submit button: it starts disabled and
                // is re-enabled at once if marks from before are still unsubmitted.
                _dataWindowUniversalLeft.SetTitleRightButton(TextData.Get(375));
                _dataWindowUniversalLeft.SetVisibilityLeftButton(false);
                _dataWindowUniversalLeft.SetVisibilityRightButton(true);
                _dataWindowUniversalLeft.DisableRightButton();
                _dataWindowUniversalLeft.OnPressRightButton = ExecuteSelectedEvents;
                CheckAndUnlockRightButton_leftWindow();
            }            

            foreach (var element in ElementsUICheckBoxes)
                element.gameObject.SetActive(val);
            
            foreach (var elementsUITitle in _elementsUITitles)
                elementsUITitle.SetActive(val);

            // The top panel is turned off whether the window is being shown or hidden.
            _dataWindowUniversalLeft.SetTopPanelStatus(false);
            _dataWindowUniversalLeft.SetVisibility(val, this);
        }

       
        /// <summary>
        /// Adds one title per parent and one checkbox per child. In learning mode children listed
        /// in CaseOptionsCheckUps are skipped, and a parent is skipped whole when all its children
        /// are; since All is true on an empty sequence, a parent without children is skipped too.
        /// </summary>
        public void GenerateCheckboxGroup_leftWindow(List<CheckUpRef> parentCheckups)
        {
            _scenarioStepButton.ResetChoosenStatus();
            bool isLearningMode = _diagnosticController.IsLearningMode;
            for (int i=0; i< parentCheckups.Count; i++)
            {   
                if (isLearningMode &&
                    parentCheckups[i].Children.All(x =>
                        _diagnosticController.RuntimeData.CaseOptionsCheckUps.Contains(x.Id)))
                    continue;
                
                // In test mode the parent id is appended to the title text.
                var parentName = parentCheckups[i].Name + (SessionData.Get(SessionData.Key.IsTestMode, false)
                    ? " ID: " + parentCheckups[i].Id
                    : "");

                int groupId = _dataWindowUniversalLeft.GenerateGroupId();

                var title = _dataWindowUniversalLeft.GenerateTitle(parentName);
                _elementsUITitles.Add(title);
                foreach (var checkup in parentCheckups[i].Children.ToArray())
                {
                    if (isLearningMode &&
                        _diagnosticController.RuntimeData.CaseOptionsCheckUps.Contains(checkup.Id))
                        continue;

                    CheckBoxBigButton checkBoxButton = _dataWindowUniversalLeft.GenerateCheckBox(checkup.Name, groupId + i, true, DataWindowUniversal.CheckBoxState.None, false, null);                   
                    // The tuple (child, parent) is read back by casting in
                    // GetCheckBoxValues_leftWindow, ExecuteSelectedEvents and
                    // GenerateResearchResult, so its shape must stay the same.
                    checkBoxButton.Value = (checkup, parentCheckups[i]);
                    ElementsUICheckBoxes.Add(checkBoxButton);
                    // The lambda captures this particular checkbox so PressedCheckBox knows which
                    // one changed.
                    checkBoxButton.OnPress += () => PressedCheckBox(checkBoxButton);
                }
            }
        }
        /// <summary>
        /// Returns only the child checkups of submitted checkboxes, in the order they were
        /// submitted; marked but unsubmitted boxes are not included.
        /// </summary>
        public List<CheckUpRef> GetCheckBoxValues_leftWindow()
        {
            var checkUps = new List<CheckUpRef>();
            foreach (var elementsUIConfirmedCheckBox in _elementsUIConfirmedCheckBoxes)
            {
                var (checkUp, _) = ((CheckUpRef, CheckUpRef))elementsUIConfirmedCheckBox.Value;
                checkUps.Add(checkUp);
            }

            return checkUps;
        }

        void PressedCheckBox(CheckBoxBigButton checkBoxButton)
        {
            // A marked box joins the unconfirmed list and an unmarked one leaves it; List.Remove
            // on an absent item does nothing.
            if (checkBoxButton.IsMarked)
                _elementsUIUnconfirmedCheckBoxes.Add(checkBoxButton);
            else
                _elementsUIUnconfirmedCheckBoxes.Remove(checkBoxButton);
            
            CheckAndUnlockRightButton_leftWindow();
        }
        /// <summary>
        /// Keeps the right button enabled only while unconfirmed marks exist, checking its current
        /// state first so it is only toggled when it actually changes.
        /// </summary>
        void CheckAndUnlockRightButton_leftWindow()
        {
            if (_elementsUIUnconfirmedCheckBoxes.Any())
            {
                if(_dataWindowUniversalLeft.IsRightButtonDisabled)
                    _dataWindowUniversalLeft.EnableRightButton();
            }
            else
            {
                if (!_dataWindowUniversalLeft.IsRightButtonDisabled)
                    _dataWindowUniversalLeft.DisableRightButton();
            }
        }
        
        void GenerateActions()
        {
            _diagnosticController.instrumentalSelectorController.Init(this);
            SetVisible(false);
        }
        bool CheckIfFinished()
        {
            // True when every left-window checkbox is disabled, and also true when none were
            // generated, since All is true on an empty list.
            return ElementsUICheckBoxes.All(checkBox => checkBox.IsDisabled);
        }        
        
        
        /// <summary>
        /// Submits the marked checkboxes: each is disabled so it cannot be chosen again, recorded
        /// as a result, and its child id queued for the report chain.
        /// </summary>
        public void ExecuteSelectedEvents()
        {
            var idGroups = new List<string>();
            foreach (var checkBox in  _elementsUIUnconfirmedCheckBoxes)
            {
                checkBox.Disable();
                GenerateResearchResult(checkBox);
                (CheckUpRef checkUp, _) = ((CheckUpRef, CheckUpRef))checkBox.Value;
                idGroups.Add(checkUp.Id);
            }
            // Marks become confirmed only after all results are recorded, and the unconfirmed list
            // is cleared so the right button can be disabled.
            _elementsUIConfirmedCheckBoxes.AddRange(_elementsUIUnconfirmedCheckBoxes);
            _elementsUIUnconfirmedCheckBoxes.Clear();
            OnSubmit?.Invoke();
            _dataWindowUniversalLeft.DisableRightButton();
            // Once every checkbox is disabled the stage closes: the button is unpressed and
            // disabled and the window hidden.
            if (CheckIfFinished())
            {
                _scenarioStepButton.Unpress();
                Disable();
                _dataWindowUniversalLeft.SetTopPanelStatus(false);
                _dataWindowUniversalLeft.SetVisibility(false, this);
                SetVisible(false);
            }
            ReportIsVisible = true;
            // Starts the report chain; with ids [a, b] the table shows a, closing it shows b, and
            // closing again runs the empty-list branch.
            ShowInLineReport(idGroups);
        }

        void ShowInLineReport(List<string> idGroups)
        {
            // Reached when the chain runs out, or immediately if nothing was submitted: the
            // "SelectInstrumental" trigger is registered, the close handler cleared so the chain
            // stops, and the table hidden.
            if (!idGroups.Any())
            {
                _diagnosticController.checkTableController.RegisterTriggerInvoke("SelectInstrumental", true, true, true);
                _table.OnCloseSpecial = null;
                _table.Hide(true);
                return;
            }

            var idParent = idGroups.First();
            
            _diagnosticController.checkTableController.CompletedTriggerIDs.Add(idParent);
            // An empty answer is registered first; a checkup without questions then gets a default
            // answer at once, its first child's id or else its own id.
            _diagnosticController.instrumentalSelectorController.RegisterToPassedAnswers(idParent,
                string.Empty);

            if (!IsCheckupHasQuestions(idParent))
            {
                _diagnosticController.instrumentalSelectorController.RegisterToPassedAnswers(
                    idParent,
                    _diagnosticController.RuntimeData.CheckUpsById[idParent].Children.Any()
                        ? _diagnosticController.RuntimeData.CheckUpsById[idParent].Children.First().Id
                        : idParent);
            }
            
            // Removed before the close handler is set, so the handler continues with the remaining
            // ids only.
            idGroups.Remove(idParent);
            _speaker.StopSpeaking();
            // The report loads without being awaited, so the close handler below is attached as
            // soon as loading starts.
            OpenReport(idParent).Forget();

            _table.OnCloseSpecial = () =>
            {
                ShowInLineReport(idGroups);
                ReportIsVisible = false;
            };
        }

        /// <summary>
        /// Clears the active and locked flags and disables the stage button with argument true,
        /// unlike Lock, which passes false.
        /// </summary>
        public sealed override void Disable()
        {
            _isActive = false;
            _isLocked = false;
            _scenarioStepButton.Disable(true);
        }

        /// <summary>
        /// Clears results, the lock flag and OnSubmit, destroys generated UI, and swaps in fresh
        /// checkbox lists.
        /// </summary>
        public override void Reset()
        {
            _isLocked = false;
            _instrumentalResults.Clear();
            ResetUI();
            OnSubmit = null;
            _elementsUIUnconfirmedCheckBoxes = new List<CheckBoxBigButton>();
            _elementsUIConfirmedCheckBoxes = new List<CheckBoxBigButton>();
        }

        /// <summary>
        /// The null filters skip Unity objects already destroyed elsewhere, because Unity's
        /// equality check reports destroyed objects as null.
        /// </summary>
        private void ResetUI()
        {
            foreach (var elementUI in _elementsUITitles.Where(elementUI => elementUI != null))
            {
                UnityEngine.Object.Destroy(elementUI);
            }
            foreach (var elementUI in ElementsUICheckBoxes.Where(elementUI => elementUI != null))
            {
                UnityEngine.Object.Destroy(elementUI.gameObject);
            }
            foreach (var elementUI in _iPadUIelements.Where(elementUI => elementUI != null))
            {
                UnityEngine.Object.Destroy(elementUI);
            }
            if (_titleIpad != null) 
            { 
                UnityEngine.Object.Destroy(_titleIpad);
                _titleIpad = null;
            }
            
            _elementsUITitles.Clear();
            ElementsUICheckBoxes.Clear();
            _iPadUIelements.Clear();
        }
        public override void Lock()
        {
            // Does nothing if already locked or if the button is not enabled, so Unlock only
            // re-enables a button that Lock itself disabled.
            if (_isLocked || !_scenarioStepButton.IsEnabled) return;
            _scenarioStepButton.Disable(false);
            _isLocked = true;
        }
        public override void Unlock()
        {
            if (!_isLocked)return;
            _scenarioStepButton.Enable();
            _isLocked = false;
            // The stage button is re-marked only while the stage is shown.
            if (_isActive)
                _scenarioStepButton.Mark();
        }
        
        
       
        
        private void GenerateResearchResult(CheckBoxBigButton checkbox)
        {
            // Unpacks the (child, parent) tuple stored on the left checkbox and records the child
            // under its parent.
            var (checkUp, parentCheckUp) = ((CheckUpRef, CheckUpRef))checkbox.Value;
            AddToResults(parentCheckUp, checkUp);
        }

        /// <summary>
        /// Records the child under its parent, creates the iPad title on the first result, and adds
        /// an iPad button that reopens this child's report through RefreshPanelAndOpenReport.
        /// </summary>
        private void AddToResults(CheckUpRef key, CheckUpRef value)
        {
            if (!_instrumentalResults.ContainsKey(key))
            {
                _instrumentalResults.Add(key, new HashSet<CheckUpRef>());
            }
            
            if (!_instrumentalResults[key].Contains(value))
            {
                _instrumentalResults[key].Add(value);
            }
            
            if (_titleIpad == null)
            {
                _titleIpad = _iIpadUniversal.GenerateTitle(TextData.Get(108), "InstrumentalResearch");
            }
            
            GameObject button = _iIpadUniversal.GenerateButtonText(value.Name, "InstrumentalResearch");
            var buttonUI             = button.GetComponentInChildren<ButtonUI2022>();
            buttonUI.Init(_diagnosticController);
            buttonUI.DontUnpressAnything = true;
            buttonUI.OnPress += () => RefreshPanelAndOpenReport(value.Id);
            _iPadUIelements.Add(button);
        }
        
        /// <summary>
        /// Loads the child's media through the warmup service and shows it in the table; the answer
        /// checkboxes are generated only when the media loads and its type is recognised.
        /// </summary>
        async UniTask GetMediaFromCheckup(CheckUpRef parent, CheckUpRef child)
        {
            // The answers panel is switched on before loading, so it stays on even when loading
            // fails or the type is unsupported.
            _table.SetAnswersPanelStatus(true);
            if (child.MediaFile.IsSome(out var fileRef))
            {
                var result = await _diagnosticController.MediaWarmupService.Get(fileRef);
                if (result.IsErr(out var ex, out var value))
                {
                    Debug.LogError($"[{nameof(ScenarioStageInstrumentalResearch)}] Failed to load image: {ex}");
                }
                else {
                    var name = fileRef.Name;
                    // The type is chosen by a substring test on the file name, image extensions
                    // first, then mp4.
                    if (name.Contains("jpg") || name.Contains("jpeg") || name.Contains("png"))
                    {
                        var image = (Texture2D)value;
                        // If the loaded value is not a texture, the method returns without
                        // generating answer checkboxes or an image.
                        if (image == null)
                        {
                            return;
                        }
                        // The pivot is the texture's centre, given normalised to 0..1 as
                        // Sprite.Create expects.
                        var sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height), new Vector2(0.5f, 0.5f));
                        GenerateReportCheckBoxes(parent, child);
                        _table.GenerateImage(sprite, parent.Id, image.width, image.height);
                    } else if (name.Contains("mp4"))
                    {
                        GenerateReportCheckBoxes(parent, child);
                        _table.GenerateVideo(fileRef.LocalPath, parent.Id);
                    }
                    else
                    {
                        Debug.Log($"[{nameof(ScenarioStageInstrumentalResearch)}] Failed to media file ({name}), supported file types: images(jpg, jpeg, png) and video(mp4)");
                    }
                }
                
            }
            else
            {
                Debug.Log($"[{nameof(ScenarioStageInstrumentalResearch)}] No media specified for checkup with id = {child.Id}");
            }
        }

        /// <summary>
        /// Used by the iPad buttons; the IpadButton sender makes RegisterAnswer hide the table with
        /// argument true.
        /// </summary>
        private void RefreshPanelAndOpenReport(string id)
        {
            var hasQuestions = IsCheckupHasQuestions(id);
            _table.RefreshAndShow(id, hasQuestions, InstrumentalScreenTable.TableSender.IpadButton);
        }

        /// <summary>
        /// Generates the report for a submitted child id once, then always shows the table with the
        /// CommandButton sender.
        /// </summary>
        async UniTask OpenReport(string id)
        {
            try
            {
                // The query is lazy, so adding the id to _generatedReportUIids in the first
                // iteration filters out any later match of the same id under another parent.
                foreach (var checkUp in _instrumentalResults.SelectMany(tuple => tuple.Value.ToList(), (tuple, checkUp) => new { tuple, checkUp }).Where(a => a.checkUp.Id == id).Where(_ => !_generatedReportUIids.Contains(id)).Select(a => a.checkUp))
                {
                    _generatedReportUIids.Add(id);
                    _table.GenerateTitleText(checkUp.Name, id);

                    // A child of a checkup that is not a case option shows the first grandchild's
                    // media, or its name as text; otherwise the checkup's own media is used, or
                    // text 308 if it has none.
                    if (checkUp.Children.Any() && !_diagnosticController.RuntimeData.CaseOptionsCheckUps.Contains(checkUp.Id))
                    {
                        var child = checkUp.Children.First();
                        if (child.MediaFile.IsSome(out _))
                        {
                            await GetMediaFromCheckup(checkUp, child);
                        }
                        else
                        {
                            GenerateTextIfNoImages(child.Name, id);
                        }
                    } else if (checkUp.MediaFile.IsSome(out _))
                    {
                        await GetMediaFromCheckup(checkUp, checkUp);
                    }
                    else
                    {
                        GenerateTextIfNoImages(TextData.Get(308), id);
                    }

                }
                
                // Shown whether the content was generated now or on an earlier call.
                _table.Show(id, IsCheckupHasQuestions(id), InstrumentalScreenTable.TableSender.CommandButton);
                
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the table is not shown in that case.
                Debug.LogError("[ScenarioStageInstrumentalResearch] Failed to OpenReport: " + ex.Message + ")]");
            }
        }

        /// <summary>
        /// A checkup without children has questions exactly when it has its own media; one listed
        /// in CaseOptionsCheckUps always has; otherwise it depends on whether its first child has
        /// media.
        /// </summary>
        public bool IsCheckupHasQuestions(string checkUpId)
        {
            var checkupRef = _diagnosticController.RuntimeData.CheckUpsById[checkUpId];
            if (!checkupRef.Children.Any())
            {
                return checkupRef.MediaFile.IsSome();
            }

            if (_diagnosticController.RuntimeData.CaseOptionsCheckUps.Contains(checkUpId))
            {
                return true;
            }
            
            var child = checkupRef.Children.First();
            return child.MediaFile.IsSome();
        }

        private void GenerateTextIfNoImages(string checkupName, string id)
        {
            // Text-only reports hide the answers panel, since no answer checkboxes are generated
            // for them.
            _table.SetAnswersPanelStatus(false);
            _table.GenerateDescriptionText(checkupName, id);
        }
        
        /// <summary>
        /// Cписок диагностик
        /// </summary>
        private void GenerateReportCheckBoxes(CheckUpRef parentCheckUp, CheckUpRef rightCheckUp)
        {
            // Builds the answer options, with the correct one first. In learning mode only the
            // correct answer is offered. Otherwise a case-option parent with children offers all
            // of them, and any other parent offers distractors from the database's child list, and
            // the options are then shuffled.
            bool isLearningMode = _diagnosticController.IsLearningMode;
            List<CheckUpRef> checkUpRefs = new List<CheckUpRef>();
            CheckUpRef refs = _dbRef.CheckUpsRef
                .CheckUpsById[parentCheckUp.Id];
            List<string> ids = refs.Children
                .Select(x => x.Id)
                .ToList();
            checkUpRefs.Add(rightCheckUp);

            if (!isLearningMode)
            {
                if (_diagnosticController.RuntimeData.CaseOptionsCheckUps.Contains(parentCheckUp.Id)
                    && parentCheckUp.Children.Any())
                {
                    checkUpRefs.AddRange(parentCheckUp.Children);
                }
                else
                {
                    // At most four distractor passes; with six children in the database there are
                    // four passes, and with three there are three.
                    int totalCount = refs.Children.Count > 4 ? 4 : refs.Children.Count;
                    
                    for (int i = 0; i < totalCount; i++)
                    {
                        // With database child ids [r, a, b, c, d] and correct answer r, the passes
                        // pick a, b, c and d in order.
                        string randomAnswer = GetRandomAnswer(checkUpRefs.Select(x => x.Id).ToList(), ids);
                        if (randomAnswer.IsCorrect())
                        {
                            checkUpRefs.Add(refs.Children
                                .Shuffle()
                                .FirstOrDefault(x => x.Id == randomAnswer && x.Id != rightCheckUp.Id));
                        }
                    }
                }

                // Shuffling moves the correct answer away from the first position.
                Shuffle(checkUpRefs);
            }

            foreach (var checkUp in checkUpRefs)
            {
                string powerText = checkUp.Name;
                // When the checkup itself is the correct answer, which happens when it had no
                // children, its option shows text 308 instead of its name.
                if (rightCheckUp.Id == parentCheckUp.Id && checkUp.Id == rightCheckUp.Id)
                {
                    powerText = TextData.Get(308);
                }

                var checkBoxButton = _table.GenerateCheckBigButton(powerText, parentCheckUp.Id);
                // Stores the option together with the correct answer's id.
                checkBoxButton.Value = (checkUp, rightCheckUp.Id);
                checkBoxButton.OnPress += () => RegisterAnswer(parentCheckUp.Id, checkUp.Id);
                // Pressing an option that cannot be unchecked just closes the table.
                checkBoxButton.OnPressWhenCannotBeUnchecked += () => _table.Hide(true);
            }
        }

        private void RegisterAnswer(string parentCheckUpID, string choosenAnswerID)
        {
            _diagnosticController.instrumentalResultsController.AddToDiseaseHistoryNewUI(parentCheckUpID);
            // Choosing the answer already registered only closes the table and registers nothing.
            if (_diagnosticController.instrumentalSelectorController.PassedAnswers[parentCheckUpID] == choosenAnswerID)
            {
                _table.Hide(true);
                return;
            }
            
            _diagnosticController.instrumentalSelectorController.RegisterToPassedAnswers(parentCheckUpID, choosenAnswerID);
            // An answer given after another trigger was registered last marks the instrumental
            // action as not done in order.
            if (_diagnosticController.checkTableController.LastRegisteredTriggerID != "SelectInstrumental")
            {
                SetInstrumentalsTriggerNotInTimeStatus();
            }

            // Passes true only when the table was opened from an iPad button.
            _table.Hide(_table.CurrentSender == InstrumentalScreenTable.TableSender.IpadButton);
        }

        private string GetRandomAnswer(List<string> randomAnswerIds, List<string> allAnswerIds)
        {
            // Returns the first id in allAnswerIds that is not already in randomAnswerIds, in list
            // order, or null when all are used.
            return allAnswerIds.FirstOrDefault(x => !randomAnswerIds.Contains(x));
        }

        private void SetInstrumentalsTriggerNotInTimeStatus()
        {
            // With no current scenario model the null-conditional yields null and nothing is
            // marked.
            var action = _diagnosticController.CurrentScenarioModel?.AllTrackedActions.FirstOrDefault(a => a.Triggers.Any(t => t.ID == "SelectInstrumental"));
            if (action != null)
                action.IsDoneInOrder = false;
        }

        private static void Shuffle(List<CheckUpRef> list)
        {
            // Fisher–Yates shuffle; UnityEngine.Random.Range with ints excludes its maximum, so
            // each index i swaps with a position from i to Count-1, e.g. for three items i=0 picks
            // from 0..2.
            for (int i = 0; i < list.Count; i++)
            {
                var temp = list[i];
                int randomIndex = UnityEngine.Random.Range(i, list.Count);
                list[i] = list[randomIndex];
                list[randomIndex] = temp;
            }
        }
    }
}
