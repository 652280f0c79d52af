/*
 * Runs the laboratory-research step of a diagnostic scenario. A left-hand data window shows
 * checkboxes for lab tests, grouped by parent checkup, and an iPad-style panel lists the tests
 * already ordered. Pressing a checkbox adds it to a pending list, and the window's right button is
 * enabled only while that list is non-empty. Confirming disables the pending boxes, builds one
 * iPad button per new checkup and opens a full-screen table report. The table's previous and next
 * buttons step through the checkups confirmed in that submission, and each report's rows are built
 * once per checkup id and then reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.Diagnostic.ScenarioUI.Components.DataWindowUniversal;
using Core.Diagnostic.ScenarioUI.Components.FullScreenTable;
using Core.Diagnostic.ScenarioUI.Components.General;
using Core.Diagnostic.ScenarioUI.Components.IpadUniversal;
using Core.Diagnostic.ScenarioUI.Components.PanelScenarioSteps;
using UnityEngine;

namespace Core.Diagnostic.Actions
{
    public class ScenarioStageLabResearch : ScenarioStage
    {
        /// <summary>
        /// Invoked from ExecuteSelectedEvents after the pending boxes have moved to the confirmed
        /// list. This lets a subscriber read GetCheckBoxParentValues or GetCheckBoxChildValues with
        /// the new selection included. Reset sets it back to null.
        /// </summary>
        public Action OnSubmit { get; set; }
        
        private readonly List<CheckBoxBigButton> _elementsUICheckBoxes = new List<CheckBoxBigButton>();
        private readonly List<GameObject> _elementsUITitles = new List<GameObject>();
        private readonly List<string> _generatedReportUIs = new List<string>();
        private readonly List<GameObject> _iPadUIelements = new List<GameObject>();
        private readonly List<CheckUpRef> _labResults = new List<CheckUpRef>();
        /// <summary>
        /// Checkboxes confirmed by an earlier submit. Both Get…Values methods read from this list.
        /// </summary>
        private readonly List<CheckBoxBigButton> _markedCheckBoxes = new List<CheckBoxBigButton>();
        /// <summary>
        /// Boxes the user has marked but not yet confirmed. Whether this list is empty decides
        /// whether the right button is enabled.
        /// </summary>
        private readonly List<CheckBoxBigButton> _markedUnconfirmedCheckBoxes = new List<CheckBoxBigButton>();
        /// <summary>
        /// Checkup ids from the latest submit, in confirm order. The table's Prev/Next actions walk
        /// this list.
        /// </summary>
        private readonly List<string> _idGroups = new List<string>();


        private readonly DbRef _dbRef;
        private readonly DataWindowUniversal _dataWindowUniversalLeft;
        private readonly DiagnosticController _diagnosticController;
        private readonly IpadUniversal _iIpadUniversal;
        private readonly ScenarioStageButton _scenarioStepButton;
        private readonly FullScreenTable _table;
        private readonly LabSelectorController _labSelectorController;

        private bool _isActive;
        private bool _isLocked;
        private GameObject _titleIpad;
        /// <summary>
        /// Index into _idGroups of the report shown in the table. It steers the Prev/Next lambdas.
        /// </summary>
        private int _currentOpenedGroupIndex;

        /// <summary>
        /// Any exception here is logged and swallowed, so a failure part-way leaves later fields
        /// null.
        /// </summary>
        public ScenarioStageLabResearch(ScenarioStageButton scenarioStepButton, DiagnosticController diagnosticController)
        {
            try
            {
                _diagnosticController = diagnosticController;
                _dbRef = diagnosticController.DbRef;
                _scenarioStepButton = scenarioStepButton;
                _scenarioStepButton.Enable();
                _dataWindowUniversalLeft = _diagnosticController.GetDataWindowUniversal_Left();
                _iIpadUniversal = _diagnosticController.GetIPadUniversal();
                _table = _diagnosticController.GetTable();
                _labSelectorController = _diagnosticController.labSelectorController;

                // When the stage should be shown, the checkbox groups are built and the window is
                // hidden. Otherwise the step button is disabled outright.
                if (_diagnosticController.labSelectorController.ShouldShowStage())
                {
                    GenerateActions();
                }
                else
                {
                    Disable();
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"[ScenarioStageLabResearch] Unexpected exception. Check next logs...{e}");
            }
            
        }

        public override void SetVisible(bool val)
        {
            _isActive = val;
            if (val)
            {
                _dataWindowUniversalLeft.SetTitleRightButton(TextData.Get(375));
                _dataWindowUniversalLeft.SetVisibilityLeftButton(false);
                _dataWindowUniversalLeft.SetVisibilityRightButton(true);
                // The right button is disabled first, then re-enabled if boxes are still pending.
                // A selection made before the stage was hidden therefore keeps the button usable.
                _dataWindowUniversalLeft.DisableRightButton();
                _dataWindowUniversalLeft.OnPressRightButton = ExecuteSelectedEvents;
                CheckAndUnlockRightButton();
            }

            foreach (var elementUITitle in _elementsUITitles)
            {
                elementUITitle.SetActive(val);
            }

            foreach (var elementUICheckBox in _elementsUICheckBoxes)
            {
                elementUICheckBox.gameObject.SetActive(val);
            }

            _dataWindowUniversalLeft.SetTopPanelStatus(false);
            _dataWindowUniversalLeft.SetVisibility(val, this);
        }

        /// <summary>
        /// Builds one titled group per parent checkup that has children. Parents and children are
        /// both sorted by name. Each checkbox stores a (child, parent) tuple in Value, and the
        /// readers later cast it back to that type.
        /// </summary>
        public void GenerateCheckboxGroup(List<CheckUpRef> parentCheckups)
        {
            _scenarioStepButton.ResetChoosenStatus();
            parentCheckups = parentCheckups.OrderBy(x=> x.Name).ToList();
       
            for (var i = 0; i < parentCheckups.Count; i++)
            {
                if (!parentCheckups[i].Children.Any()) continue;

                var groupTitle =
                    $"{parentCheckups[i].Name}{(SessionData.Get(SessionData.Key.AdministrationDevelopmentMode, false) ? " ID: " + parentCheckups[i].Id : string.Empty)}";
                var groupID = _dataWindowUniversalLeft.GenerateGroupId();
                
                GameObject groupUI = _dataWindowUniversalLeft.GenerateTitle(groupTitle);
                _elementsUITitles.Add(groupUI);

                var sortedChildren = parentCheckups[i].Children.OrderBy(x => x.Name).ToList();
                bool IsGroupActive = false;
                foreach (var checkUp in sortedChildren.ToArray())
                {
                    // A child is skipped only when learning mode is on and the case's option list
                    // already contains its id. Outside learning mode every child gets a checkbox.
                    if (!_diagnosticController.RuntimeData.CaseOptionsCheckUps.Contains(checkUp.Id) ||
                        !_diagnosticController.IsLearningMode)
                    {
                        {
                            var checkBoxButton = _dataWindowUniversalLeft.GenerateCheckBox(checkUp.Name,
                                groupID + i, true,
                                DataWindowUniversal.CheckBoxState.None, false, null);
                            IsGroupActive = true;
                            
                            checkBoxButton.Value = (checkUp, parentCheckups[i]);
                            _elementsUICheckBoxes.Add(checkBoxButton);
                            // The lambda captures this specific button, so each press updates the
                            // pending list for the right box.
                            checkBoxButton.OnPress += () => PressedCheckBox(checkBoxButton);
                        }
                    }
                }

                // A parent whose children were all skipped would leave an empty title, so the
                // title is removed from tracking and destroyed.
                if (!IsGroupActive)
                {
                    _elementsUITitles.Remove(groupUI);
                    UnityEngine.Object.Destroy(groupUI);
                }
            }
        }

        /// <summary>
        /// Returns the first tuple element, the child checkup, of every confirmed box, in confirm
        /// order. The list can hold the same checkup more than once if several boxes carry it.
        /// </summary>
        public List<CheckUpRef> GetCheckBoxParentValues()
        {
            List<CheckUpRef> checkUpsRef = new List<CheckUpRef>();
            
            foreach (var markedCheckBox in _markedCheckBoxes)
            {
                var (checkup, _) = ((CheckUpRef checkup, CheckUpRef parent))markedCheckBox.Value;
                checkUpsRef.Add(checkup);
            }
            return checkUpsRef;
        }

        /// <summary>
        /// Returns the parent of every confirmed box, collected in a HashSet. Several children of
        /// one parent therefore add that parent only once, by the set's equality.
        /// </summary>
        public HashSet<CheckUpRef> GetCheckBoxChildValues()
        {
            HashSet<CheckUpRef> checkUpsRef = new HashSet<CheckUpRef>();
            
            foreach (var markedCheckBox in _markedCheckBoxes)
            {
                var (_, parent) = ((CheckUpRef checkup, CheckUpRef parent))markedCheckBox.Value;
                checkUpsRef.Add(parent);
            }
            return checkUpsRef;
        }

        /// <summary>
        /// Reads IsMarked after the press. A marked box joins the pending list and an unmarked one
        /// leaves it.
        /// </summary>
        private void PressedCheckBox(CheckBoxBigButton checkBoxButton)
        {
            if (checkBoxButton.IsMarked)
                _markedUnconfirmedCheckBoxes.Add(checkBoxButton);
            else
                _markedUnconfirmedCheckBoxes.Remove(checkBoxButton);

            CheckAndUnlockRightButton();
        }

        /// <summary>
        /// Changes the button state only when it differs from what the pending list calls for:
        /// enabled if anything is pending, disabled otherwise.
        /// </summary>
        private void CheckAndUnlockRightButton()
        {
            if (_markedUnconfirmedCheckBoxes.Any())
            {
                if (_dataWindowUniversalLeft.IsRightButtonDisabled)
                {
                    _dataWindowUniversalLeft.EnableRightButton();
                }
            }
            else
            {
                if (!_dataWindowUniversalLeft.IsRightButtonDisabled)
                {
                    _dataWindowUniversalLeft.DisableRightButton();
                }
            }
        }


        private void GenerateActions()
        {
            _labSelectorController.GenerateCheckBoxGroups(this);

            SetVisible(false);
        }

        /// <summary>
        /// True when every checkbox is disabled, which happens once it has been confirmed. With no
        /// checkboxes at all, All returns true.
        /// </summary>
        private bool CheckIfFinished()
        {
            return _elementsUICheckBoxes.All(checkBox => checkBox.IsDisabled);
        }

        /// <summary>
        /// Submits the pending boxes. The pending list is never empty here, because the right
        /// button that calls this is enabled only while it has items.
        /// </summary>
        private void ExecuteSelectedEvents()
        {
            _currentOpenedGroupIndex = 0;
            _idGroups.Clear();
            // Each box is disabled so it cannot be chosen again. Its checkup gets an iPad entry,
            // and its id is queued for Prev/Next navigation.
            foreach (var checkBox in _markedUnconfirmedCheckBoxes)
            {
                checkBox.Disable();
                GenerateLabResult(checkBox);
                var (checkup, _) = ((CheckUpRef checkup, CheckUpRef parent))checkBox.Value;
                _idGroups.Add(checkup.Id);
            }

            _markedCheckBoxes.AddRange(_markedUnconfirmedCheckBoxes);
            _markedUnconfirmedCheckBoxes.Clear();

            OnSubmit?.Invoke();
            
            _dataWindowUniversalLeft.DisableRightButton();

            // Once no box is left enabled, the step button is released, the window is hidden and
            // the stage is disabled. The report below still opens.
            if (CheckIfFinished())
            {
                _scenarioStepButton.Unpress();
                _dataWindowUniversalLeft.SetTopPanelStatus(false);
                _dataWindowUniversalLeft.SetVisibility(false, this);
                SetVisible(false);
                Disable();
            }

            // Opens the first checkup submitted this time. Later submits replace the three table
            // callbacks, so navigation only ever covers the latest batch.
            OpenReport(_idGroups.First());
            _table.CloseAction = () =>
            {
                // The close callback clears itself first, so it fires once per submit, and then
                // registers the "SelectLab" trigger.
                _table.CloseAction = null;
                _diagnosticController.checkTableController.RegisterTriggerInvoke("SelectLab",true, true,true);
                
            };
            _table.NextAction = () =>
            {
                // The Next callback does nothing at the last index and the Prev callback does
                // nothing at index 0. With ids [A, B, C] shown at index 1, Next opens C and Prev
                // opens A.
                if (_currentOpenedGroupIndex + 1 == _idGroups.Count) return;
                OpenReport(_idGroups.ElementAt(_currentOpenedGroupIndex + 1));
            };
            _table.PrevAction = () =>
            {
                if (_currentOpenedGroupIndex == 0) return;
                OpenReport(_idGroups.ElementAt(_currentOpenedGroupIndex - 1));
            };
        }

        public sealed override void Disable()
        {
            _isActive = false;
            _isLocked = false;
            // Also clears _isLocked, so a later Unlock returns early and does not re-enable the
            // button.
            _scenarioStepButton.Disable(true);
        }

        /// <summary>
        /// Clears results, UI and the submit subscriber. _generatedReportUIs is not cleared, so a
        /// report built earlier for an id is not rebuilt.
        /// </summary>
        public override void Reset()
        {
            _isLocked = false;
            _labResults.Clear();
            ResetUI();
            OnSubmit = null;
        }

        private void ResetUI()
        {
            // Entries may already be destroyed, and Unity's overloaded null check filters them out
            // before Destroy.
            foreach (var elementUITitle in _elementsUITitles.Where(elementUI => elementUI != null))
            {
                UnityEngine.Object.Destroy(elementUITitle);
            }

            foreach (var elementUICheckBoxe in _elementsUICheckBoxes.Where(elementUI => elementUI != null))
            {
                UnityEngine.Object.Destroy(elementUICheckBoxe.gameObject);
            }

            foreach (var elementUI in _iPadUIelements.Where(elementUI => elementUI != null))
            {
                UnityEngine.Object.Destroy(elementUI.gameObject);
            }

            if (_titleIpad != null)
            {
                UnityEngine.Object.Destroy(_titleIpad);
                _titleIpad = null;
            }

            _elementsUICheckBoxes.Clear();
            _iPadUIelements.Clear();
            _markedUnconfirmedCheckBoxes.Clear();
            _elementsUITitles.Clear();
            _markedCheckBoxes.Clear();
        }

        public override void Lock()
        {
            // Only an enabled, unlocked button is locked, so Unlock re-enables only buttons that
            // this method disabled.
            if (_isLocked || !_scenarioStepButton.IsEnabled) return;
            _scenarioStepButton.Disable(false);
            _isLocked = true;
        }

        public override void Unlock()
        {
            if (!_isLocked) return;

            _scenarioStepButton.Enable();
            _isLocked = false;
            if (_isActive)
            {
                // If the stage was visible when locked, the step button is marked again as the
                // current one.
                _scenarioStepButton.Mark();
            }
        }

        private void GenerateLabResult(CheckBoxBigButton checkbox)
        {
            var (checkup, _) = ((CheckUpRef checkup, CheckUpRef parent))checkbox.Value;
            // A checkup submitted twice through different boxes gets only one iPad button.
            if (_labResults.Contains(checkup)) return;

            if (_titleIpad == null)
            {
                // The iPad section title is created lazily, before the first result button.
                _titleIpad = _iIpadUniversal.GenerateTitle(TextData.Get(109), "LabResearch");
            }

            _labResults.Add(checkup);

            var buttonTextUI = _iIpadUniversal.GenerateButtonText(checkup.Name, "LabResearch");
            buttonTextUI.transform.SetAsLastSibling();
            var button = buttonTextUI.GetComponentInChildren<ButtonUI2022>();
            button.Init(_diagnosticController);
            // Buttons from the iPad list open the report in history mode, with Prev/Next hidden,
            // because that checkup may not be in the current batch.
            button.OnPress += () => { OpenReport(checkup.Id, true); };

            _iPadUIelements.Add(buttonTextUI);
        }

        /// <summary>
        /// In normal mode the id must be in _idGroups, or First throws.
        /// </summary>
        private void OpenReport(string id, bool fromDiseaseHistory = false)
        {
            SetupTable(id);
            _table.Show(id);
            _table.SetVisiblePrevNextButtons(!fromDiseaseHistory);
            if (fromDiseaseHistory) return;

            // The id is looked up in _idGroups so that later Prev/Next steps start from this
            // report's position.
            _currentOpenedGroupIndex = _idGroups.IndexOf(_idGroups.First(idGroup => idGroup == id));
            if (_idGroups.Count == 1)
            {
                _table.SetVisiblePrevNextButtons(false);
                return;
            }

            // The ends of the batch lock the matching arrow. With three ids, index 0 locks left
            // only and index 2 locks right only.
            var leftLock = _currentOpenedGroupIndex == 0;
            var rightLock = _currentOpenedGroupIndex == _idGroups.Count - 1;

            _table.SetButtonsLock(leftLock, rightLock);
        }
        
        /// <summary>
        /// Builds the rows for a checkup the first time its report opens. Ids not in _labResults,
        /// or already built, are skipped, and the table keeps the earlier rows under that id.
        /// </summary>
        private void SetupTable(string id)
        {
            if (!_labResults.Any()) return;

            var findedCheckUpRef = _labResults.FirstOrDefault(c => c.Id == id);
            if (findedCheckUpRef == null) return;

            if (_generatedReportUIs.Contains(id)) return;
            _generatedReportUIs.Add(id);

            _table.GenerateTitleRow(findedCheckUpRef.Name, id);

            // Header row, written before any data rows.
            _table.GenerateRow(TextData.Get(72), TextData.Get(376), TextData.Get(74), TextData.Get(377), false,
                id);

            _table.GenerateBlackLine(id);

            var labResultsData = new List<LabResultsData>();

            // Gender id 1 is treated as female when choosing reference norms.
            var isFemale = _diagnosticController.RuntimeData.Patient.AgePeriod.Gender.Id == 1;

            foreach (var checkUp in findedCheckUpRef.Children)
            {
                labResultsData.Add(LabResultFromCheckUp(checkUp, isFemale));
            }

            // генерим обязательные значения, если чего-то не хватает
            foreach (var checkUp in _dbRef.CheckUpsRef.CheckUpsById[findedCheckUpRef.Id].Children
                .Where(c => c.IsDefault).ToList())
            {
                // Default children that the case's checkup already has are skipped, so each lab
                // appears once and carries the case's value.
                if (findedCheckUpRef.Children.Any(c => c.Id == checkUp.Id)) continue;
                labResultsData.Add(DefaultLabResultFromCheckUp(checkUp, isFemale));
            }

            // The sort key is the negated flag, and false sorts before true, so bold rows come
            // first and then names ascend. Rows A (bold), B, C (bold) become A, C, B.
            var orderedByIsBoldFont = labResultsData.OrderBy(x => !x.IsBoldFont).ThenBy(x => x.NameLab);

            GenerateTableValues(orderedByIsBoldFont, id);
        }

        /// <summary>
        /// A default row shows the reference norm as its value and is never bold.
        /// </summary>
        private static LabResultsData DefaultLabResultFromCheckUp(CheckUpRef checkUp, bool patientIsFemale)
        {
            return new LabResultsData(checkUp.Name, checkUp.UnitDataReference.GetReferenceNorm(patientIsFemale),
                checkUp.UnitDataReference.GetReferenceMinMax(), checkUp.UnitDataReference.GetReferenceUnitName(),
                false, checkUp);
        }

        private static LabResultsData LabResultFromCheckUp(CheckUpRef checkUp, bool patientIsFemale)
        {
            // The local flag is true when the checkup has no children or its first child is a
            // norm. The value passed on is its inverse, so only a first child that is not a norm
            // gives a bold row.
            var isBoldFont = !checkUp.Children.Any() || checkUp.Children.First().IsNorm;
            var minMax = checkUp.UnitDataReference.GetReferenceMinMax();
            // The value shown is the first child's unit value if there is one. Otherwise it falls
            // back to the norm for the patient's gender.
            var disease = checkUp.Children.Any()
                ? checkUp.Children.First().UnitData.GetUnitDataValue()
                : checkUp.UnitDataReference.GetReferenceNorm(patientIsFemale);
            return new LabResultsData(checkUp.Name, disease, minMax,
                checkUp.UnitDataReference.GetReferenceUnitName(), !isBoldFont, checkUp);
        }

        private void GenerateTableValues(IOrderedEnumerable<LabResultsData> labResultsData, string groupID)
        {
            foreach (var data in labResultsData)
            {
                _table.GenerateRow(data.NameLab, data.Disease, data.Reference, data.Measure, data.IsBoldFont, groupID);
                _table.GenerateBlackLine(groupID);
            }
        }

        private struct LabResultsData
        {
            public readonly string Disease;
            public readonly bool IsBoldFont;
            public readonly string Measure;
            public readonly string NameLab;
            public readonly string Reference;

            public LabResultsData(string name, string disease, string reference, string measure, bool isBoldFont,
                CheckUpRef labCheckUp)
            {
                // A null value becomes empty, and leading whitespace is trimmed.
                if (disease == null) disease = string.Empty;

                NameLab = name;
                Disease = string.IsNullOrEmpty(disease) ? string.Empty : disease.TrimStart();
                // A value equal to the lab's name is cleared rather than repeated in the value
                // column.
                if (Disease == NameLab) Disease = string.Empty;
                Reference = reference;
                Measure = measure;
                IsBoldFont = isBoldFont;
                // A checkup marked as norm is never bold, whatever flag the caller passed.
                if (labCheckUp.IsNorm)
                    IsBoldFont = false;
            }
        }
    }
}
