/*
 * Runs the diagnosis step of a scenario. It fills the left data window with multi-select
 * checkboxes, either diseases grouped by diagnosis type or syndromes, tracks what the user marks,
 * and on submit writes the chosen items as text to the iPad window. The constructor passes the
 * stage to diagnosisSelectorController.Init and disables the stage if that returns false. Checkbox
 * presses rebuild the live selection in _markedUnconfirmedCheckBoxes and gate the submit button.
 * Submitting copies that selection into _markedCheckBoxes, which every getter reads, and then
 * raises OnSubmit. Reset destroys all generated objects and clears both selections so the stage
 * can be filled again.
 */
#nullable enable
using System;
using System.Collections.Generic;
using Core.Books;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.Diagnostic.ScenarioUI.Components;
using Core.Diagnostic.ScenarioUI.Components.DataWindowUniversal;
using Core.Diagnostic.ScenarioUI.Components.ExtendedDiseaseWindow;
using Core.Diagnostic.ScenarioUI.Components.General;
using Core.Diagnostic.ScenarioUI.Components.IpadUniversal;
using Core.Diagnostic.ScenarioUI.Components.PanelScenarioSteps;
using System.Linq;
using ModestTree;
using TMPro;
using UnityEngine;

namespace Core.Diagnostic.Actions
{
    public class ScenarioStageDiagnosis : ScenarioStage
    {

        /// <summary>
        /// Raised by ExecuteSelectedEvents after the confirmed selection is updated, so handlers
        /// can read it through the getters. Reset sets it to null, so subscribers must attach again
        /// after a reset.
        /// </summary>
        public Action? OnSubmit { get; set; }

		private readonly DbRef _dbRef;
		private readonly DiagnosticController _diagnosticController;
		private readonly IpadUniversal _iIpadUniversal;
		/// <summary>
		/// Objects created in the iPad window: the title and the result labels. ResetUI destroys
		/// them.
		/// </summary>
		private readonly List<GameObject> _iPadUIelements = new List<GameObject>();
		/// <summary>
		/// Every checkbox generated for this stage, marked or not. Press handlers scan this list to
		/// rebuild the selection.
		/// </summary>
		private readonly List<CheckBoxBigButton> _elementsUICheckBoxes = new List<CheckBoxBigButton>();
		/// <summary>
		/// The confirmed selection, copied from _markedUnconfirmedCheckBoxes only on submit. All
		/// Get* methods read this list, so they return what was last submitted, not what is
		/// currently ticked.
		/// </summary>
		private readonly List<CheckBoxBigButton> _markedCheckBoxes = new List<CheckBoxBigButton>();
		/// <summary>
		/// The live selection, rebuilt on every checkbox press. It drives the enabled state of the
		/// submit button.
		/// </summary>
		private readonly List<CheckBoxBigButton> _markedUnconfirmedCheckBoxes = new List<CheckBoxBigButton>();
		/// <summary>
		/// Every title and checkbox placed in the left window. SetVisible toggles them together,
		/// and ResetUI destroys them.
		/// </summary>
		private readonly List<GameObject> _elementsUIDataWindow = new List<GameObject>();
		private readonly ScenarioStageButton _scenarioStepButton;
		private readonly DataWindowUniversal _windowLeft;

		private GameObject? _titleIpad;
		/// <summary>
		/// Keeps the iPad title from being generated again on each submit. Reset clears it together
		/// with the destroyed objects.
		/// </summary>
		private bool _isIPadTitleGenerated = false;
		private GameObject? _labelUnderlyingDiagnosis;
		private GameObject? _labelConcomitantDiagnosis;
		private GameObject? _labelBackgroundDiagnosis;
		private GameObject? _labelComplicatonDiagnosis;
		/// <summary>
		/// Set by SetVisible and cleared by Disable. Unlock reads it to decide whether to mark the
		/// step button.
		/// </summary>
		private bool _isActive;

        public ScenarioStageDiagnosis(ScenarioStageButton scenarioStepButton, DiagnosticController diagnosticController)
        {
	        // Exceptions are logged rather than thrown. If a step fails, the fields after it stay
	        // unassigned and GenerateActions does not run.
	        try
	        {
		        _diagnosticController = diagnosticController;
		        _dbRef = _diagnosticController.DbRef;
		        _scenarioStepButton = scenarioStepButton;
		        _scenarioStepButton.Enable();
		        _windowLeft = _diagnosticController.GetDataWindowUniversal_Left();
		        _iIpadUniversal = _diagnosticController.GetIPadUniversal();
		        // Must run last, because Init receives this stage and may call back into it using
		        // the window fields set above.
		        GenerateActions();
	        }
	        catch (Exception ex)
	        {
		        Debug.LogError("[ScenarioStageDiagnosis] Unexpected exception. " +
						       "Check next logs..." + ex);
	        }
		}

		public override void SetVisible(bool val)
        {
            _isActive = val;

            // The right button is wired and disabled first. CheckAndUnlockRightButton then
            // re-enables it if the current selection already qualifies, so reopening the stage
            // after a submit keeps the button consistent with the boxes still ticked.
            if (val)
            {
	            _windowLeft.SetTitleRightButton(TextData.Get(375));
	            _windowLeft.SetVisibilityLeftButton(false);
				_windowLeft.SetVisibilityRightButton(true);
				_windowLeft.DisableRightButton();
				_windowLeft.OnPressRightButton = ExecuteSelectedEvents;
				CheckAndUnlockRightButton(); 
            }

            foreach (GameObject element in _elementsUIDataWindow)
            {
                element.SetActive(val);
            }
            
            // The top panel is hidden whether the stage opens or closes.
            _windowLeft.SetTopPanelStatus(false);
            _windowLeft.SetVisibility(val,this);
        }

        private void GenerateOtherDiseases(DiagnosisType type, List<Icd10.Item> diseases, List<Icd10.Item> distractors)
        {
            // In learning mode a type with no diseases gets no group at all. In the other mode the
            // group is still built, so distractors alone can fill it.
            if (diseases.IsNullOrEmpty() && _diagnosticController.IsLearningMode)
            {
                return;
            }

            string str = type.GetTextData();
			// Only the underlying-disease group uses large checkboxes.
			bool isCheckBoxesBig = type == DiagnosisType.UnderlyingDisease;

			GameObject titleObject = _windowLeft.GenerateTitle(str);
			_elementsUIDataWindow.Add(titleObject);

			// Outside learning mode the distractors are mixed in. The list is the caller's copy,
			// so the dictionary it came from is not changed.
			if (!_diagnosticController.IsLearningMode)
			{
				diseases.AddRange(distractors);
			}

			diseases = diseases.Shuffle().ToList();

			int diseaseGroupID = _windowLeft.GenerateGroupId();
			foreach (Icd10.Item diseaseRaw in diseases)
			{
				var checkBox = _windowLeft.GenerateCheckBox(diseaseRaw.Icd.DisplayString, 
					diseaseGroupID, isHasMultiselect: true,
					isCheckBoxesBig: isCheckBoxesBig);
				// Each disease box stores (hash, type). The getters and
				// IsAnyUnderlyingDiseaseBoxMarked cast Value back to this tuple.
				checkBox.Value = (diseaseRaw.Hash, type);

				_elementsUIDataWindow.Add(checkBox.gameObject);
				_elementsUICheckBoxes.Add(checkBox);

				checkBox.OnPress += PressedCheckBoxForDiseases;
			}
		}

		public void GenerateCheckboxGroup(Dictionary<DiagnosisType, List<Icd10.Item>> diseasesByType, List<Icd10.Item> allDistractors)
		{
			// Builds one group per DiagnosisType value except None, in enum order.
			foreach (DiagnosisType diagnosisType in Enum.GetValues(typeof(DiagnosisType)))
			{
				if (diagnosisType == DiagnosisType.None)
				{
					continue;
				}

				// Each type gets a fresh copy of the shared distractors, so adding other types'
				// diseases does not pile up across iterations.
				List<Icd10.Item> distractors = new List<Icd10.Item>(allDistractors);
				if (!_diagnosticController.IsLearningMode)
				{
					// Outside learning mode every other type's correct diseases also become
					// distractors. For example, with two types holding 2 and 1 diseases and 3
					// shared distractors, each group shows 2+1+3 = 6 boxes. The same disease can
					// therefore appear in several groups, which
					// CheckAndBlockCheckboxWithSameDecease handles.
					var otherTypesDiseases = diseasesByType.Where(x => x.Key != diagnosisType).SelectMany(x => x.Value).ToList();
					distractors.AddRange(otherTypesDiseases);
				}

				// A missing type yields an empty list, which GenerateOtherDiseases then skips in
				// learning mode.
				List<Icd10.Item> diseases = new List<Icd10.Item>(diseasesByType.GetValueOrDefault(diagnosisType) ?? new List<Icd10.Item>());
				GenerateOtherDiseases(diagnosisType, diseases, distractors);
			}
		}

		public void GenerateCheckboxGroup(Syndromes syndromes)
		{
			GameObject titleObject = _windowLeft.GenerateTitle(TextData.Get(461));
			_elementsUIDataWindow.Add(titleObject);


			// The correct syndromes are copied so that adding distractors leaves the Syndromes
			// object unchanged. Distractors are added only outside learning mode.
			var syndromesList = new List<SyndromeRaw>(syndromes.Correct);
			if (!_diagnosticController.IsLearningMode)
			{
				syndromesList.AddRange(syndromes.Distractor);
			}
			syndromesList = syndromesList.Shuffle().ToList();

			int syndromeGroupID = _windowLeft.GenerateGroupId();
			foreach (var syndromeRaw in syndromesList)
			{
				var checkBox = _windowLeft.GenerateCheckBox(syndromeRaw.Name, syndromeGroupID, isHasMultiselect: true);
				// Syndrome boxes store (hash, false) instead of a diagnosis type.
				// GetCheckboxValuesFromSyndroms casts Value to this shape.
				checkBox.Value = (syndromeRaw.Hash, false);

				_elementsUIDataWindow.Add(checkBox.gameObject);
				_elementsUICheckBoxes.Add(checkBox);

				checkBox.OnPress += PressedCheckBoxForSyndroms;
			}
		}

        public List<string> GetCheckboxValues(DiagnosisType diagnosisType)
        {
            List<string> results = new List<string>();
            foreach (var checkBox in _markedCheckBoxes)
            {
	            var value = ((string, DiagnosisType))checkBox.Value;
                // Selects hashes from the last submitted selection whose stored type matches. For
                // example, with boxes (h1, Underlying) and (h2, Concomitant) submitted, asking for
                // Underlying returns [h1].
                if (value.Item2 == diagnosisType && checkBox.IsMarked == true)
                {
                    results.Add(value.Item1);
                }
            }

            return results;
        }

        /// <summary>
        /// Takes the submitted disease hashes and returns the matching objects from
        /// PassedExtendedAnswers, each tagged with the category it was ticked under. Hashes with no
        /// match are skipped.
        /// </summary>
        public List<ExtendedDiseaseModel> GetSelectedExtendedDiseases()
        {
	        var markedAnswers = new List<(string, DiagnosisType)>();
            var passedAnsweresInstance = new List<ExtendedDiseaseModel>();

            foreach (var checkBox in _markedCheckBoxes)
            {
	            var value = ((string, DiagnosisType))checkBox.Value;

                if (checkBox.IsMarked == false)
                {
                    continue;
                }

                markedAnswers.Add(value);
            }

			foreach (var answer in markedAnswers)
            {
                var (id, type) = answer;
                var passedExtendedDisease = _diagnosticController.
                                            diagnosisSelectorController.PassedExtendedAnswers.
                                            FirstOrDefault(x => x.Hash == id);
                
                if (passedExtendedDisease is null)
                {
                    continue;
                }

                // Changes the shared object from PassedExtendedAnswers, so the category it holds
                // is the one from the most recent call.
                passedExtendedDisease.SetSelectedCategory(type);
                passedAnsweresInstance.Add(passedExtendedDisease);
            }

            return passedAnsweresInstance;
        }

        public List<string> GetCheckboxValuesFromSyndroms()
        {
            List<string> results = new List<string>();

            foreach (var checkBox in _markedCheckBoxes)
            {
	            var value = ((string, bool))checkBox.Value;
                if (checkBox.IsMarked)
                {
                    results.Add(value.Item1);
                }
            }
            return results;
        }

        private bool IsAnyUnderlyingDiseaseBoxMarked()
        {
            var diagnosisType = DiagnosisType.UnderlyingDisease;
            foreach (var checkBox in _markedUnconfirmedCheckBoxes)
            {
                // Reads the live selection, not the submitted one. The underlying-disease
                // requirement therefore follows ticks as they happen.
                if ((((string, DiagnosisType))checkBox.Value).Item2 == diagnosisType && checkBox.IsMarked)
                {
                    return true;
                }
            }
            return false;
        }

        private void PressedCheckBoxForDiseases()
        {
            // Disabling duplicates must come before the button check, since both read the freshly
            // rebuilt live selection.
            CheckAndBlockCheckboxWithSameDecease();
            CheckAndUnlockRightButton();
        }

        private void PressedCheckBoxForSyndroms()
        {
            // Rebuilds the live selection from scratch out of every generated box.
            _markedUnconfirmedCheckBoxes.Clear();
            foreach (var element in _elementsUICheckBoxes)
            {
                if (element.IsMarked)
                {
                    if(!_markedUnconfirmedCheckBoxes.Contains(element))
                        _markedUnconfirmedCheckBoxes.Add(element);
                }
                else
                {
                    _markedUnconfirmedCheckBoxes.Remove(element);
                }
            }
            CheckAndUnlockRightButton();
        }

        private void CheckAndBlockCheckboxWithSameDecease()
        {
            _markedUnconfirmedCheckBoxes.Clear();

            foreach (var element in _elementsUICheckBoxes)
            {
                if (element.IsMarked)
                {
                    if(!_markedUnconfirmedCheckBoxes.Contains(element))
                        _markedUnconfirmedCheckBoxes.Add(element);
                }
                else
                {
                    _markedUnconfirmedCheckBoxes.Remove(element);
                }
            }

            // Disables every unmarked box whose text equals a marked box's text, so one disease
            // cannot be ticked under two types at once. Unmarked boxes with no marked twin are
            // re-enabled. For example, ticking a disease in the underlying group greys out the
            // same disease in the concomitant group, and unticking it enables that box again.
            foreach (var element in _elementsUICheckBoxes)
            {
                if (element.IsMarked)
                {
                    continue;
                }

                var isContain = false;
                foreach(var markedUnconfirmedCheckBox in _markedUnconfirmedCheckBoxes)
                {
                    if(element.GetText() == markedUnconfirmedCheckBox.GetText() && element != markedUnconfirmedCheckBox)
                    {
                        isContain = true;
                        break;
                    }
                }

                if (isContain)
                {
                    if (!element.IsDisabled)
                    {
                        element.Disable();
                    }
                }
                else
                {
                    if (element.IsDisabled)
                    {
                        element.Enable();
                    }
                }
            }
        }

        private void CheckAndUnlockRightButton()
        {
            // Iterates over a snapshot, because removing from the list while enumerating it
            // directly would throw.
            var markedUnconfirmedCheckBoxList = _markedUnconfirmedCheckBoxes.ToArray();
            foreach (var markedUnconfirmedCheckBox in markedUnconfirmedCheckBoxList)
            {
                if (!markedUnconfirmedCheckBox.IsMarked)
                {
                    _markedUnconfirmedCheckBoxes.Remove(markedUnconfirmedCheckBox);
                }
            }

            // The mode set on the selector controller decides the rule. Disease mode needs at
            // least one box ticked under the underlying type, syndrome mode needs any tick, and
            // mode None keeps the button disabled. Any other value throws.
            switch (_diagnosticController.diagnosisSelectorController.diagnosisType)
            {
	            case DiagnosisStatusType.None:
		            _windowLeft.DisableRightButton();
		            break;
                case DiagnosisStatusType.Diseases:
                    if (_markedUnconfirmedCheckBoxes.Any()&& IsAnyUnderlyingDiseaseBoxMarked())
                    {
                        _windowLeft.EnableRightButton();
                    }
                    else
                    {
                        _windowLeft.DisableRightButton();
                    }
					break;
                case DiagnosisStatusType.Syndromes:
                    if (_markedUnconfirmedCheckBoxes.Any())
                    {
                        _windowLeft.EnableRightButton();
                    }
                    else
                    {
                        _windowLeft.DisableRightButton();
                    }
					break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void GenerateActions()
        {
	        // If Init reports failure, the stage is still hidden first and then disabled.
	        bool isSuccess = _diagnosticController.diagnosisSelectorController.Init(this);
	        SetVisible(false);
	        if (isSuccess == false)
	        {
		        Disable();
	        }
        }

        private void ExecuteSelectedEvents()
        {
	        // The live selection becomes the confirmed one before OnSubmit fires, so handlers and
	        // the iPad text see the new answers.
	        _markedCheckBoxes.Clear();
	        _markedCheckBoxes.AddRange(_markedUnconfirmedCheckBoxes);

	        OnSubmit?.Invoke();
	        _windowLeft.DisableRightButton();
	        _scenarioStepButton.Unpress();
	        _windowLeft.SetTopPanelStatus(false);
	        _windowLeft.SetVisibility(false, this);
	        SetVisible(false);
	        
            // Runs after the window is hidden and rewrites the iPad text from the confirmed
            // selection on every submit.
            GenerateOrChangeResultTextIPad();
        }

		public override void Disable()
        {
            _isActive = false;
            _scenarioStepButton.Disable(true);
        }

		public override void Reset()
		{
			// Destroys the UI before the flag is cleared, so the next submit generates a fresh
			// iPad title.
			ResetUI();
			OnSubmit = null;
            _isIPadTitleGenerated = false;
		}

		private void ResetUI()
		{
			// The null checks skip objects Unity has already destroyed elsewhere. The lists are
			// then cleared so stale references do not survive.
			foreach (GameObject element in _iPadUIelements)
			{
				if (element != null)
				{
					UnityEngine.Object.Destroy(element);
				}
			}
			foreach (GameObject element in _elementsUIDataWindow)
			{
				if (element != null)
				{
					UnityEngine.Object.Destroy(element);
				}
			}
			_iPadUIelements.Clear();
			_elementsUIDataWindow.Clear();
			_elementsUICheckBoxes.Clear();
			_markedUnconfirmedCheckBoxes.Clear();
			_markedCheckBoxes.Clear();
			
			// The label fields are set to null after destruction, so GetLabel returns null and new
			// labels are generated next time.
			if (_titleIpad != null)
			{
				UnityEngine.Object.Destroy(_titleIpad);
				_titleIpad = null;
			}
			if (_labelUnderlyingDiagnosis != null)
			{
				UnityEngine.Object.Destroy(_labelUnderlyingDiagnosis);
				_labelUnderlyingDiagnosis = null;
			}
			if (_labelConcomitantDiagnosis != null)
			{
				UnityEngine.Object.Destroy(_labelConcomitantDiagnosis);
				_labelConcomitantDiagnosis = null;
			}
			if (_labelBackgroundDiagnosis != null)
			{
				UnityEngine.Object.Destroy(_labelBackgroundDiagnosis);
				_labelBackgroundDiagnosis = null;
			}
			if (_labelComplicatonDiagnosis != null)
			{
				UnityEngine.Object.Destroy(_labelComplicatonDiagnosis);
				_labelComplicatonDiagnosis = null;
			}
		}

		public override void Lock()
		{
			// The step button is disabled only when it is currently enabled.
			if (_scenarioStepButton.IsEnabled)
			{
				_scenarioStepButton.Disable(false);
			}
		}

		public override void Unlock()
		{
			_scenarioStepButton.Enable();
			// The step button is re-marked only when the stage was open, because _isActive stays
			// true until SetVisible(false) or Disable.
			if (_isActive)
			{
				_scenarioStepButton.Mark();
			}
		}

		public void GenerateOrChangeResultTextIPad()
		{
			var diagnosisStatusType = _diagnosticController.diagnosisSelectorController.diagnosisType;
            try
            {
                // The title is added once per reset cycle. Later submits only rewrite the labels.
                if (!_isIPadTitleGenerated)
                {
                    _isIPadTitleGenerated = true;
                    GameObject title = _iIpadUniversal.GenerateTitle(TextData.Get(147), "diagnosis");
                    _iPadUIelements.Add(title);
                }

                if (diagnosisStatusType == DiagnosisStatusType.Diseases)
                {
                    // The four label calls run in a fixed order. Each visible label is scrolled to
                    // in turn, so the view ends on the last non-empty one.
                    List<string> underlyingDiagnosisHashes = GetCheckboxValues(DiagnosisType.UnderlyingDisease);
                    List<string> concomitantDiagnosisHashes = GetCheckboxValues(DiagnosisType.ConcomitantDisease);
                    List<string> backgroundDiagnosisHashes = GetCheckboxValues(DiagnosisType.BackgroundDisease);
                    List<string> complicatonDiagnosisHashes = GetCheckboxValues(DiagnosisType.ComplicationOfTheUnderlyingDisease);

                    GenerateDiagnosisDescriptionLabel(DiagnosisType.UnderlyingDisease, underlyingDiagnosisHashes);
                    GenerateDiagnosisDescriptionLabel(DiagnosisType.ConcomitantDisease, concomitantDiagnosisHashes);
                    GenerateDiagnosisDescriptionLabel(DiagnosisType.BackgroundDisease, backgroundDiagnosisHashes);
                    GenerateDiagnosisDescriptionLabel(DiagnosisType.ComplicationOfTheUnderlyingDisease, complicatonDiagnosisHashes);
					
					_iIpadUniversal.SetVisible(true);
                }
                else if (diagnosisStatusType == DiagnosisStatusType.Syndromes)
                {
                    // The syndrome text is a TextData heading and a blank line, then each
                    // submitted syndrome found in SyndromeList, indented by three spaces. Hashes
                    // with no match are left out.
                    string text = TextData.Get(461) + ": \n\n";
	                foreach (string syndromeHash in GetCheckboxValuesFromSyndroms())
					{
						var raw = _dbRef.SourceLoader.SyndromeList.FirstOrDefault(s => s.Hash == syndromeHash);
						if (raw != null)
						{
							text += "   " + raw.Name + "\n";
						}
					}

					// In syndrome mode the concomitant label field holds the syndrome text. It is
					// created once and later rewritten in place.
					if (_labelConcomitantDiagnosis == null)
					{
						_labelConcomitantDiagnosis = _iIpadUniversal.GenerateText(text, "diagnosis", isBold: false);
						_iPadUIelements.Add(_labelConcomitantDiagnosis);
					}
					else
					{
						_labelConcomitantDiagnosis.GetComponentInChildren<TextMeshProUGUI>().text = text;
					}
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("[DiagnosisLoading] Failed generating data for diagnosis in IPad window." + ex);
            }
        }

        private void GenerateDiagnosisDescriptionLabel(DiagnosisType diagnosisType, List<string> diagnosisHashes)
        {
			// With no hashes the text becomes empty, which later hides the label. Otherwise it is
			// the type's text plus a colon, followed by one entry per hash.
			string text = diagnosisType.GetTextData() + ":\n";
			if (diagnosisHashes.IsNullOrEmpty())
			{
				text = "";
			}
			else
			{
				foreach (string diagnosisHash in diagnosisHashes)
				{
					// When runtime ICD-10 data is present with IsExtendedDiseases set, entries
					// come from PassedExtendedAnswers. Otherwise they come from Icd10List.
					if (!(_diagnosticController.RuntimeData.Icd10.IsSome(out var icd10) == true && icd10.IsExtendedDiseases == true))
					{

						// Each entry is a newline plus two spaces and the display string. For
						// hashes h1 and h2 this gives the heading, then two indented lines. First
						// throws if the hash is missing from Icd10List.
						text += "\n  " + _dbRef.SourceLoader.Icd10List.First(i => i.Hash == diagnosisHash).DisplayString;
					}
					else
					{
						var passedExtendedDisease = _diagnosticController.diagnosisSelectorController.PassedExtendedAnswers.
							FirstOrDefault(x => x.Hash == diagnosisHash);
						// Appends the object's string form. If the lookup returns null, the
						// concatenation adds nothing but the newline.
						text += passedExtendedDisease + "\n";
					}
				}
			}

            GameObject label = this.GetLabel(diagnosisType);
            // The label is created on the first submit and stored per type. Later submits rewrite
            // its text in place.
            if (label == null)
            {
                label = _iIpadUniversal.GenerateText(text, "diagnosis", isBold: false);
                SetLabel(diagnosisType, label);
                _iPadUIelements.Add(label);
            }
            else //Repack text every time because here option to edit answers
            {
                label.GetComponentInChildren<TextMeshProUGUI>().text = text;
            }

            // A label whose text is empty or whitespace is hidden, so types with no selection
            // leave no gap.
            bool isHasData = !string.IsNullOrEmpty(text) && !string.IsNullOrWhiteSpace(text);
            label.SetActive(isHasData);

            if (isHasData)
            {
                _iIpadUniversal.ScrollTo(label);
            }
        }

        private void SetLabel(DiagnosisType type, GameObject labelObject)
        {
            // Maps the four disease types to their label fields. Any other type, including None,
            // throws.
            switch (type)
            {
                case DiagnosisType.UnderlyingDisease:
                    _labelUnderlyingDiagnosis = labelObject;
                    break;
                case DiagnosisType.ConcomitantDisease:
                    _labelConcomitantDiagnosis = labelObject;
                    break;
                case DiagnosisType.BackgroundDisease:
                    _labelBackgroundDiagnosis = labelObject;
                    break;
                case DiagnosisType.ComplicationOfTheUnderlyingDisease:
                    _labelComplicatonDiagnosis = labelObject;
                    break;
                default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        private GameObject GetLabel(DiagnosisType type)
        {
            // Returns null until SetLabel has stored a label for the type, or after ResetUI has
            // cleared it. Types outside the four throw.
            switch (type)
            {
                case DiagnosisType.UnderlyingDisease:
                    return _labelUnderlyingDiagnosis;
                case DiagnosisType.ConcomitantDisease:
                    return _labelConcomitantDiagnosis;
                case DiagnosisType.BackgroundDisease:
                    return _labelBackgroundDiagnosis;
                case DiagnosisType.ComplicationOfTheUnderlyingDisease:
                    return _labelComplicatonDiagnosis;
                default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
