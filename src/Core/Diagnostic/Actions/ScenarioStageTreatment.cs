/*
 * Runs the treatment step of a diagnostic scenario. Treatment groups passed to
 * GenerateCheckboxGroup become shuffled checkboxes in the left data window. Ticks are kept as an
 * unconfirmed selection that enables the window's right button, and pressing that button copies
 * the selection into the confirmed list, raises OnSubmit and writes a summary for each group to
 * the iPad. Callers read the confirmed choices through GetCheckboxValues and
 * GetExtendedTreatmentsCheckBoxes. Lock, Unlock and Disable only drive the step button and two
 * flags, while Reset destroys every generated object so the groups can be built again.
 */
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.Diagnostic.ScenarioUI.Components.DataWindowUniversal;
using Core.Diagnostic.ScenarioUI.Components.General;
using Core.Diagnostic.ScenarioUI.Components.IpadUniversal;
using Core.Diagnostic.ScenarioUI.Components.PanelScenarioSteps;
using ModestTree;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using static Core.Diagnostic.ScenarioUI.Components.DataWindowUniversal.DataWindowUniversal;

namespace Core.Diagnostic.Actions
{
    public class ScenarioStageTreatment : ScenarioStage
    {
        /// <summary>Checkbox group indices, as stored in each checkbox value's first item.</summary>
        public enum Objects { Recommendations, Reanimation, Sedation, Therapy, Vasoactive, Pharmacotherapy }

        /// <summary>
        /// Raised on confirmation after the confirmed list has been refreshed, so handlers that
        /// call the getters see the new choices; Reset sets it back to null.
        /// </summary>
        public Action OnSubmit { get; set; }

        private readonly DataWindowUniversal _dataWindowUniversalLeft;
        private readonly DiagnosticController _diagnosticController;
        private readonly IpadUniversal _iIpadUniversal;
        private readonly ScenarioStageButton _scenarioStepButton;

        private bool _isActive;
        private bool _isIPadTitleGenerated;
        private bool _isLocked;
        private GameObject _titleIpad;
        /// <summary>
        /// Working list for the group being built; after building it still holds the last group,
        /// and ResetUI destroys whatever it holds.
        /// </summary>
        private readonly List<CheckBoxBigButton> _elementsUICheckBoxes = new();
        /// <summary>
        /// Every title and checkbox made in the left window; SetVisible shows or hides them and
        /// ResetUI destroys them.
        /// </summary>
        private readonly List<GameObject> _elementsUIDataWindow = new();
        /// <summary>
        /// Title and text objects made on the iPad, destroyed by ResetUI.
        /// </summary>
        private readonly List<GameObject> _iPadUIelements = new();
        private readonly DbRef _dbRef;

        /// <summary>
        /// Maps a group title to its iPad text object, which is null until the group first has a
        /// tick, and a copy of its checkboxes. Add throws on a repeated key, so titles must be
        /// unique across both overloads until Reset.
        /// </summary>
        private Dictionary<string, (GameObject, List<CheckBoxBigButton>)> _iPadOrderObjs = new();
        /// <summary>
        /// Confirmed selection, replaced on each press of the right button and read by both
        /// getters.
        /// </summary>
        private List<CheckBoxBigButton> _markedCheckBoxes = new();
        /// <summary>
        /// Boxes ticked so far; unticked ones are pruned and the rest decide whether the right
        /// button is enabled. It is not cleared on confirm, so confirmed boxes stay in it.
        /// </summary>
        private List<CheckBoxBigButton> _markedUnconfirmedCheckBoxes = new();

        public ScenarioStageTreatment(ScenarioStageButton scenarioStepButton, DiagnosticController diagnosticController)
        {
            // Any exception is logged and not rethrown, so the object is still created when a
            // controller call fails, with the fields after that call left unassigned.
            try
            {
                _diagnosticController = diagnosticController;
                _dbRef = _diagnosticController.DbRef;
                _scenarioStepButton = scenarioStepButton;
                _scenarioStepButton.Enable();
                _dataWindowUniversalLeft = _diagnosticController.GetDataWindowUniversal_Left();
                _iIpadUniversal = _diagnosticController.GetIPadUniversal();

                GenerateActions();
            }
            catch (Exception e)
            {
                Debug.LogError("[ScenarioStageTreatment] Unexpected exception. Check next logs..." + e);
            }
        }

        /// <summary>
        /// Showing the stage makes the right button the confirm action and starts it disabled, then
        /// CheckAndUnlockRightButton enables it again if ticks remain from earlier. Hiding only
        /// hides the elements and the window.
        /// </summary>
        public override void SetVisible(bool val)
        {
            _isActive = val;
            if (val)
            {
                _dataWindowUniversalLeft.SetTitleRightButton(TextData.Get(375));
                _dataWindowUniversalLeft.SetVisibilityLeftButton(false);
                _dataWindowUniversalLeft.SetVisibilityRightButton(true);
                _dataWindowUniversalLeft.DisableRightButton();
                _dataWindowUniversalLeft.OnPressRightButton = ExecuteSelectedEvents;

                CheckAndUnlockRightButton();
            }

            foreach (var element in _elementsUIDataWindow)
                element.SetActive(val);

            _dataWindowUniversalLeft.SetTopPanelStatus(false);
            _dataWindowUniversalLeft.SetVisibility(val, this);
        }

        /// <summary>
        /// Each tuple is (group title, treatments, flag passed as GenerateCheckBox's last
        /// argument). A checkbox value is (position of the group in the list, treatment ID). Empty
        /// groups are skipped but still use up their position, so with groups [A empty, B] the
        /// boxes of B carry 1, which is the id GetCheckboxValues expects.
        /// </summary>
        public void GenerateCheckboxGroup(List<(string, List<Treatment>, bool)> treatments)
        {
            _scenarioStepButton.ResetChoosenStatus();
            for (int indexTreatment = 0; indexTreatment < treatments.Count; indexTreatment++)
            {
                if (treatments[indexTreatment].Item2.Count == 0)
                    continue;

                GameObject title = _dataWindowUniversalLeft.GenerateTitle(treatments[indexTreatment].Item1);
                _elementsUIDataWindow.Add(title);
                int indexGroup = _dataWindowUniversalLeft.GenerateGroupId();

                var array = treatments[indexTreatment].Item2.Shuffle();

                // The same list is reused per group and snapshotted below, so after the loop it
                // holds only the last group.
                _elementsUICheckBoxes.Clear();

                foreach (var treatment in array)
                {
                    // A null treatment is logged and gets no checkbox.
                    if (treatment == null)
                    {
                        Debug.LogError("[ScenarioStageTreatment] Treatment is null in category -> " + treatments[indexTreatment].Item1);
                        continue;
                    }

                    CheckBoxBigButton checkBoxButton = _dataWindowUniversalLeft.GenerateCheckBox(
                        treatment.Name, indexGroup, true, CheckBoxState.None, treatments[indexTreatment].Item3);

                    // The lambda captures a local declared inside the loop, so each handler gets
                    // its own checkbox.
                    checkBoxButton.OnPress += () => PressedCheckBox(checkBoxButton);

                    checkBoxButton.Value = (indexTreatment, treatment.ID);
                    _elementsUIDataWindow.Add(checkBoxButton.gameObject);

                    _elementsUICheckBoxes.Add(checkBoxButton);
                }

                // A copy is stored so that the next group's Clear does not empty it; the iPad
                // object stays null until GenerateTreatmentTextIPad first shows the group.
                _iPadOrderObjs.Add(treatments[indexTreatment].Item1, (null, _elementsUICheckBoxes.ToList()));
            }
        }

        /// <summary>
        /// Builds the plain groups first, then each non-empty extended group, whose checkbox value
        /// is the ExtendedTreatmentModel itself and whose last GenerateCheckBox argument is always
        /// false.
        /// </summary>
        public void GenerateCheckboxGroup(List<(string, List<Treatment>, bool)> crbAndPlaceTreatments, List<(string, List<ExtendedTreatmentModel>)> extendedTreatments)
        {
            _scenarioStepButton.ResetChoosenStatus();
            GenerateCheckboxGroup(crbAndPlaceTreatments);
            for (int indexExtTreatment = 0; indexExtTreatment < extendedTreatments.Count; indexExtTreatment++)
            {
                if (extendedTreatments[indexExtTreatment].Item2.Count == 0)
                {
                    continue;
                }

                GameObject title = _dataWindowUniversalLeft.GenerateTitle(extendedTreatments[indexExtTreatment].Item1);
                _elementsUIDataWindow.Add(title);
                int indexGroup = _dataWindowUniversalLeft.GenerateGroupId();

                var array = extendedTreatments[indexExtTreatment].Item2.Shuffle().ToList();

                _elementsUICheckBoxes.Clear();

                foreach (var treatment in array.Shuffle())
                {
                    if (treatment == null)
                    {
                        Debug.LogError("[ScenarioStageTreatment] Treatment is null in category -> " + extendedTreatments[indexExtTreatment].Item1);
                        continue;
                    }

                    CheckBoxBigButton checkBoxButton = _dataWindowUniversalLeft.GenerateCheckBox(
                        treatment.Name, indexGroup, true, CheckBoxState.None, false);

                    checkBoxButton.OnPress += () => PressedCheckBox(checkBoxButton);

                    checkBoxButton.Value = treatment;
                    _elementsUIDataWindow.Add(checkBoxButton.gameObject);

                    _elementsUICheckBoxes.Add(checkBoxButton);
                }

                _iPadOrderObjs.Add(extendedTreatments[indexExtTreatment].Item1, (null, _elementsUICheckBoxes.ToList()));
            }
        }

        /// <summary>
        /// Returns the IDs of confirmed boxes whose group position equals id and that are still
        /// ticked now; the tuple pattern skips extended boxes. Results follow tick order, so id 1
        /// with confirmed values (1, "a") and (0, "b") gives ["a"].
        /// </summary>
        public List<string> GetCheckboxValues(int id)
        {
            List<string> answers = new();

            foreach (CheckBoxBigButton button in _markedCheckBoxes)
            {
                if (button.Value is (int, string))
                {
                    var typedValue = ((int, string))button.Value;

                    if (typedValue.Item1 == id && button.IsMarked)
                        answers.Add(typedValue.Item2);
                }
            }

            return answers;
        }

        /// <summary>
        /// Confirmed extended boxes that are still ticked, sorted by Name.
        /// </summary>
        public List<ExtendedTreatmentModel> GetExtendedTreatmentsCheckBoxes()
        {
            List<ExtendedTreatmentModel> answers = new();

            foreach (var group in _markedCheckBoxes)
            {
                if (group.Value is ExtendedTreatmentModel model)
                {
                    if (group.IsMarked)
                        answers.Add(model);
                }
            }

            answers = answers.OrderBy(x => x.Name).ToList();

            return answers;
        }

        /// <summary>
        /// Adds a ticked box or removes an unticked one, then rechecks whether the confirm button
        /// should be enabled.
        /// </summary>
        private void PressedCheckBox(CheckBoxBigButton checkBoxButton)
        {
            if (checkBoxButton.IsMarked)
            {
                _markedUnconfirmedCheckBoxes.Add(checkBoxButton);
            }
            else
            {
                _markedUnconfirmedCheckBoxes.Remove(checkBoxButton);
            }

            CheckAndUnlockRightButton();
        }

        /// <summary>
        /// Loops over an array copy because removing from a list inside its own foreach throws.
        /// Unticked boxes are pruned, then the button is enabled if any boxes remain and disabled
        /// otherwise, and IsRightButtonDisabled is checked so it is only switched when its state
        /// changes.
        /// </summary>
        private void CheckAndUnlockRightButton()
        {
            foreach (var checkBoxBig in _markedUnconfirmedCheckBoxes.ToArray())
            {
                if (!checkBoxBig.IsMarked)
                    _markedUnconfirmedCheckBoxes.Remove(checkBoxBig);
            }

            if (_markedUnconfirmedCheckBoxes.Any())
            {
                if (_dataWindowUniversalLeft.IsRightButtonDisabled)
                    _dataWindowUniversalLeft.EnableRightButton();
            }
            else if (!_dataWindowUniversalLeft.IsRightButtonDisabled)
                _dataWindowUniversalLeft.DisableRightButton();
        }

        /// <summary>
        /// Registers this stage with the treatment selector controller, then starts hidden.
        /// </summary>
        private void GenerateActions()
        {
            _diagnosticController.treatmentSelectorController.Init(this);
            SetVisible(false);
        }

        /// <summary>
        /// The ticks are copied into the confirmed list before OnSubmit so handlers read the new
        /// choices. The stage is then hidden, the step button released, and the iPad text redrawn
        /// from the ticked models themselves rather than from passed answers.
        /// </summary>
        private void ExecuteSelectedEvents()
        {
            _markedCheckBoxes.Clear();
            _markedCheckBoxes.AddRange(_markedUnconfirmedCheckBoxes);

            OnSubmit?.Invoke();
            _dataWindowUniversalLeft.DisableRightButton();
            SetVisible(false);
            _scenarioStepButton.Unpress();

            GenerateTreatmentTextIPad(false);
        }

        /// <summary>
        /// Clears both flags. Because Lock needs an enabled step button, a stage disabled here is
        /// never locked, and Unlock then does nothing.
        /// </summary>
        public override void Disable()
        {
            _isActive = false;
            _isLocked = false;

            _scenarioStepButton.Disable(true);
        }

        /// <summary>
        /// Drops handlers, both selections and the group map, and clears the iPad title flag so the
        /// next summary creates a new title; GenerateCheckboxGroup can then build fresh groups.
        /// </summary>
        public sealed override void Reset()
        {
            _isLocked = false;

            ResetUI();

            OnSubmit = null;

            _markedUnconfirmedCheckBoxes = new();
            _markedCheckBoxes = new();
            _isIPadTitleGenerated = false;

            _iPadOrderObjs = new();
        }

        /// <summary>
        /// The null checks use Unity's object equality, which also treats already destroyed objects
        /// as null.
        /// </summary>
        private void ResetUI()
        {
            foreach (var checkBox in _elementsUICheckBoxes)
            {
                if (checkBox != null)
                    UnityEngine.Object.Destroy(checkBox.gameObject);
            }

            foreach (var ipadObject in _iPadUIelements)
            {
                if (ipadObject != null)
                    UnityEngine.Object.Destroy(ipadObject);
            }

            foreach (var element in _elementsUIDataWindow)
            {
                if (element != null)
                    UnityEngine.Object.Destroy(element);
            }

            _elementsUICheckBoxes.Clear();
            _elementsUIDataWindow.Clear();
            _iPadUIelements.Clear();

            if (_titleIpad != null)
            {
                UnityEngine.Object.Destroy(_titleIpad);
                _titleIpad = null;
            }
        }

        /// <summary>
        /// Adds the iPad title once per Reset, then builds a line for each group from the boxes
        /// ticked now, not from the confirmed list. Plain ticks give "title: A, B". Each ticked
        /// extended model adds a blank line and its description; when withExtendedTreatments is
        /// true, the selector's passed answer with the same ID is used instead, and the model is
        /// left out if no answer matches.
        /// </summary>
        public void GenerateTreatmentTextIPad(bool withExtendedTreatments)
        {
            if (!_isIPadTitleGenerated)
            {
                _isIPadTitleGenerated = true;
                var title = _iIpadUniversal.GenerateTitle(TextData.Get(155), "treatment");
                _iPadUIelements.Add(title);
            }

            // Enumerates a copy so that entries can be rewritten inside the loop.
            foreach (var pair in _iPadOrderObjs.ToArray())
            {
                var container = pair.Value.Item2;
                if (container.Any(t => t.IsMarked))
                {
                    var markedNames = container
                        .Where(x => x.IsMarked)
                        .Where(x => x.Value is not ExtendedTreatmentModel)
                        .Select(x => x.GetText());

                    string result = pair.Key + ": ";
                    result += string.Join(", ", markedNames);

                    if (container.Any(x => x.Value is ExtendedTreatmentModel))
                    {
                        foreach (var item in container.Where(x => x.Value != null))
                        {
                            if (item.Value is not ExtendedTreatmentModel model)
                                continue;

                            if (!item.IsMarked)
                                continue;

                            if (withExtendedTreatments)
                            {
                                var copyModel = _diagnosticController.treatmentSelectorController.PassedExtendedAnswers.FirstOrDefault(x => x.ID == model.ID);

                                if (copyModel != null)
                                    result += Environment.NewLine + Environment.NewLine + GetExtendedTreatmentDescription(copyModel);
                            }
                            else
                            {
                                result += Environment.NewLine + Environment.NewLine + GetExtendedTreatmentDescription(model);
                            }
                        }
                    }

                    // The text object is created the first time a group has ticks and cached in
                    // the map; later calls only replace its text.
                    var valueObj = pair.Value.Item1;
                    if (valueObj == null)
                    {
                        valueObj = _iIpadUniversal.GenerateText(result, "treatment", false);
                        _iPadUIelements.Add(valueObj);

                        _iPadOrderObjs[pair.Key] = (valueObj, container);
                    }
                    else
                    {
                        var text = valueObj.GetComponentInChildren<TextMeshProUGUI>();
                        text.text = result;
                    }
                }
                else
                {
                    // A group with no ticks keeps its object but its text is emptied; a group that
                    // was never shown is skipped.
                    var valueObj = pair.Value.Item1;

                    if (valueObj == null)
                        continue;

                    var text = valueObj.GetComponentInChildren<TextMeshProUGUI>();
                    text.text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Joins the name with ": form — ", "method — " and the dosage, each added only when its ID
        /// passes IsCorrect, so with all three it reads "Name: F — M — D". First throws if such an
        /// ID has no matching entry in its source list.
        /// </summary>
        private string GetExtendedTreatmentDescription(ExtendedTreatmentModel model)
        {
            if (model == null)
                return string.Empty;

            var result = model.Name;

            var form = string.Empty;
            var dosage = string.Empty;
            var takingMethod = string.Empty;

            if (model.ReleaseFormID.IsCorrect())
            {
                form = ": " + _dbRef.SourceLoader.ReleaseFormList.First(i => i.Hash == model.ReleaseFormID).Name + " — ";
            }

            if (model.TakingMethodID.IsCorrect())
            {
                takingMethod = _dbRef.SourceLoader.TakingMethodList.First(i => i.Hash == model.TakingMethodID).Name + " — ";
            }

            if (model.DosageID.IsCorrect())
            {
                dosage = _dbRef.SourceLoader.DosageList.First(i => i.Hash == model.DosageID).Name;
            }

            return $"{result}{form}{takingMethod}{dosage}";
        }
        /// <summary>
        /// Locks only an enabled step button that is not already locked, and passes false to
        /// Disable where Disable() passes true.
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
        /// Undoes only a Lock; if the stage is still showing, the step button is marked again.
        /// </summary>
        public override void Unlock()
        {
            if (_isLocked)
            {
                _scenarioStepButton.Enable();
                _isLocked = false;

                if (_isActive)
                {
                    _scenarioStepButton.Mark();
                }
            }
        }
    }
}
