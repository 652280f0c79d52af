/*
 * Drives the diagnosis-selection stage of a scenario. Init reads the scenario's ICD-10 and
 * syndrome data from the sibling DiagnosticController, returns false for combinations it does not
 * support, and fills the stage window with checkbox groups for either diseases or syndromes. On
 * submit, or when unsaved actions are flushed, the checked values are copied into the public
 * answer collections and the "SelectDiagnosis" trigger is registered with the check table.
 * GetCorrectTrigger builds the matching expected answer as readable text. For extended diseases it
 * also rebuilds the models that RegisterExtendedAnswer later marks correct, wrong or distractor.
 * Init must run before the submit paths, since they read the window and the diagnosisType it sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.Diagnostic.Actions;
using Core.Diagnostic.Data.CheckTable;
using Core.Diagnostic.ScenarioUI.Components.ExtendedDiseaseWindow;
using Core.Loading;
using JetBrains.Annotations;
using ModestTree;
using UnityEngine;
using Zenject;

namespace Core.Diagnostic
{
    [UsedImplicitly]
    public class DiagnosisSelectorController : MonoBehaviour
    {
        [Inject]
        private Core.Books.V2.DbRef _dbRef;
        
        /// <summary>
        /// Answers the user checked, keyed by category; rebuilt on each disease submit and holding
        /// only categories with at least one checked value.
        /// </summary>
        public readonly Dictionary<DiagnosisType, List<string>> PassedDiseasesAnswers = new (); 
        /// <summary>
        /// Expected diseases per category as set up by Init; each category gets its own list copy,
        /// separate from the list handed to the window.
        /// </summary>
        public readonly Dictionary<DiagnosisType, List<Icd10.Item>> CorrectDiseasesAnswers = new (); 
        /// <summary>
        /// Syndrome values checked at the last syndrome submit; as a set, a value returned twice by
        /// the window is kept once.
        /// </summary>
        public readonly HashSet<string> PassedSyndromsAnswers = new (); 
        /// <summary>
        /// Extended-disease models for the current check, correct ones first and distractors after;
        /// GetCorrectTrigger replaces the list with a new instance, so references taken earlier no
        /// longer see its updates.
        /// </summary>
        public List<ExtendedDiseaseModel> PassedExtendedAnswers = new ();
        private List<ExtendedDiseaseModel> _statusExtendedDiseases = new ();
        private List<ExtendedDiseaseModel> _statusExtendedDistractors = new ();
        
        /// <summary>
        /// Chosen by Init: it stays None when Init returns false, and a submit then registers the
        /// trigger without collecting any answers.
        /// </summary>
        [HideInInspector] public DiagnosisStatusType diagnosisType;
        [HideInInspector] public bool IsAnyAnswerChosen;
        
        private DiagnosticController _diagnosticController;
        private Core.Diagnostic.Actions.ScenarioStageDiagnosis _window;
        private ScenarioRuntimeData _runtime;
        
        /// <summary>
        /// The DiagnosticController must sit on the same GameObject; Init and every trigger path go
        /// through it.
        /// </summary>
        private void Awake() {
            _diagnosticController = GetComponent<DiagnosticController>();
        }

        /// <summary>
        /// Returns false, leaving diagnosisType at None, when the scenario has no correct diseases
        /// or syndromes, mixes correct diseases with any syndrome data, or mixes correct syndromes
        /// with disease distractors.
        /// </summary>
        public bool Init(Core.Diagnostic.Actions.ScenarioStageDiagnosis window) {
            _window = window;
            _runtime = _diagnosticController.RuntimeData;
            this.diagnosisType = DiagnosisStatusType.None;
            var dict = new Dictionary<DiagnosisType, List<Icd10.Item>>();
            // Only the expected answers are cleared here; PassedDiseasesAnswers keeps its values
            // until the next submit, Clean or GetSelectedAnswers.
            CorrectDiseasesAnswers.Clear();
            List<Icd10.Item> distractors = new List<Icd10.Item>();
            if (_runtime.Icd10.IsSome(out var icd)) {
                if (icd.IsExtendedDiseases) {
                    // With extended diseases the submit opens the extended window instead; because
                    // OnSubmit is then non-null, the default handler below is not attached.
                    _window.OnSubmit += OpenExtendedDiseasesWindow;
                }
                
                if (icd.Underlying.IsSome(out var baseDisease)) {
                    dict.Add(DiagnosisType.Underlying, new List<Icd10.Item>() { baseDisease });
                    CorrectDiseasesAnswers.Add(DiagnosisType.Underlying, new List<Icd10.Item>() { baseDisease });
                }
                if (icd.Concomitant.Any()) {
                    dict.Add(DiagnosisType.Concomitant, icd.Concomitant.ToList());
                    CorrectDiseasesAnswers.Add(DiagnosisType.Concomitant, icd.Concomitant.ToList());
                }

                if (icd.Background.Any()) {
                    dict.Add(DiagnosisType.Background, icd.Background.ToList());
                    CorrectDiseasesAnswers.Add(DiagnosisType.Background, icd.Background.ToList());
                }

                if (icd.Complication.Any()) {
                    dict.Add(DiagnosisType.Complication, icd.Complication.ToList());
                    CorrectDiseasesAnswers.Add(DiagnosisType.Complication, icd.Complication.ToList());
                }

                // Disease distractors are left out in learning mode, so there hasAnyDistractors
                // stays false and cannot cause the syndromes-with-disease-distractors rejection.
                if (icd.Distractor.Any() && !_diagnosticController.IsLearningMode) {
                    var ex = icd.Distractor.Shuffle().ToList();
                    distractors.AddRange(ex);
                }
            }


            // Assigns the plain submit handler only when nothing is subscribed yet, so a handler
            // left by an earlier Init or the extended-disease one is kept.
            _window.OnSubmit ??= () => {
                AddToDiseaseHistoryNewUI();
            };

            bool hasAnyCorrectDiseases = dict.Any();
            bool hasAnyDistractors = distractors.Any();
            
            bool hasSyndrome = _diagnosticController.RuntimeData.Syndromes.IsSome(out var syndrome);
            bool hasSyndromeWithCorrect = hasSyndrome && syndrome.Correct.Any();
            bool hasSyndromeWithDistractors = hasSyndrome && syndrome.Distractor.Any();

            // Example: two concomitant diseases plus one syndrome distractor fail at the second
            // check, while no diseases, correct syndromes and no disease distractors pass as
            // Systems.
            if (hasAnyCorrectDiseases) {
                
                if (hasSyndromeWithCorrect) {
                    Debug.LogError($"Scenario {_diagnosticController.SelectorData.id} has BOTH diseases and syndromes. UI button will be disabled.");
                    return false;
                }

                if (hasSyndromeWithDistractors) {
                    Debug.LogError($"Scenario {_diagnosticController.SelectorData.id} has diseases and syndrome distractors. UI button will be disabled.");
                    return false;
                }
            }
            else if (hasSyndromeWithCorrect) {
                
                if (hasAnyDistractors) {
                    Debug.LogError($"Scenario {_diagnosticController.SelectorData.id} has syndromes with disease distractors. UI button will be disabled.");
                    return false;
                }
            }
            else {
                Debug.LogError($"Scenario {_diagnosticController.SelectorData.id} does not have diseases or syndromes. UI button will be disabled.");
                return false;
            }
            
            diagnosisType = hasAnyCorrectDiseases ? DiagnosisStatusType.Diseases : DiagnosisStatusType.Systems;
            
            if (diagnosisType == DiagnosisStatusType.Diseases) {
                _window.GenerateCheckboxGroup(dict, distractors);
            } else {
                // Reached only when correct syndromes exist, so syndrome was assigned by IsSome
                // above.
                _window.GenerateCheckboxGroup(syndrome);
            }
            return true;
        }

        /// <summary>
        /// Answers from an earlier opening are unregistered before the window is reinitialised, and
        /// the window is made visible only when at least one disease is selected.
        /// </summary>
        private void OpenExtendedDiseasesWindow() {
            var selectedDiseases = _window.GetSelectedExtendedDiseases();
            ResetExtendedPassedAnswers();
            _diagnosticController.ExtendedDiseaseWindow.Init(_diagnosticController, _window, selectedDiseases);
            if(selectedDiseases.Any())
                _diagnosticController.ExtendedDiseaseWindow.SetStatus(true);
        }
        
        private void ResetExtendedPassedAnswers() {
            foreach (var disease in PassedExtendedAnswers) {
                disease.UnregisterDisease();
            }
        }
        public void AddToDiseaseHistoryNewUI(bool isSubmitButtonPressed = true) {
            switch (diagnosisType) {
                // Any status other than the three listed returns without registering a trigger.
                default:
                    return;
                // With no valid selection set up, the trigger is still registered so the step
                // counts as taken.
                case DiagnosisStatusType.None:
                    if (isSubmitButtonPressed) {
                        _diagnosticController.checkTableController.RegisterTriggerInvoke("SelectDiagnosis", true, true, true);
                    }
                    else {
                        _diagnosticController.checkTableController.RegisterTriggerInvokeNoBlackout("SelectDiagnosis", false);
                    }
                    break;
                case DiagnosisStatusType.Diseases:
                    RegisterDiseasesHistory(isSubmitButtonPressed);
                    break;
                case DiagnosisStatusType.Systems:
                    RegisterSyndromesHistory(isSubmitButtonPressed);
                    break;
            }
        }

        private void RegisterSyndromesHistory(bool isSubmitButtonPressed) {
            // Cleared first so the set mirrors only the current checkbox state.
            PassedSyndromsAnswers.Clear();
            var checkboxValuesSyndroms = _window.GetCheckboxValuesFromSyndroms();
            foreach (var syndrom in checkboxValuesSyndroms) {
                PassedSyndromsAnswers.Add(syndrom);
            }
            if (isSubmitButtonPressed) {
                _diagnosticController.checkTableController.RegisterTriggerInvoke("SelectDiagnosis", true, true, true);
            }
            else {
                _diagnosticController.checkTableController.RegisterTriggerInvokeNoBlackout("SelectDiagnosis", false);
            }
        }

        private void RegisterDiseasesHistory(bool isSubmitButtonPressed = true) {
            // Each category is read on its own; a category with nothing checked is left out of the
            // dictionary.
            var baseD = _window.GetCheckboxValues(DiagnosisType.Underlying);
            var concomitantD = _window.GetCheckboxValues(DiagnosisType.Concomitant);
            var backgroundD = _window.GetCheckboxValues(DiagnosisType.Background);
            var complicationD = _window.GetCheckboxValues(DiagnosisType.Complication);

            PassedDiseasesAnswers.Clear();
            
            // Only the first checked underlying disease is kept, matching the single-item
            // underlying list that Init sets up.
            if (baseD.Any()) {
                PassedDiseasesAnswers.Add(DiagnosisType.Underlying, new List<string>() {baseD.First()});
            }

            if (concomitantD.Any()) {
                PassedDiseasesAnswers.Add(DiagnosisType.Concomitant, new List<string>(concomitantD));
            }

            if (backgroundD.Any()) {
                PassedDiseasesAnswers.Add(DiagnosisType.Background, new List<string>(backgroundD));
            }

            if (complicationD.Any()) {
                PassedDiseasesAnswers.Add(DiagnosisType.Complication, new List<string>(complicationD));
            }
            
            // A real submit uses RegisterTriggerInvoke, and the unsaved-actions path uses
            // RegisterTriggerInvokeNoBlackout.
            if (isSubmitButtonPressed) {
                _diagnosticController.checkTableController.RegisterTriggerInvoke("SelectDiagnosis", true, true, true);
            }
            else {
                _diagnosticController.checkTableController.RegisterTriggerInvokeNoBlackout("SelectDiagnosis", false);
            }
        }

        /// <summary>
        /// Registers the current selection through the non-submit trigger path.
        /// </summary>
        public void RegisterUnsavedActions() {
            AddToDiseaseHistoryNewUI(false);
        }

        /// <summary>
        /// Returns None when neither data set exists, or when the disease branch builds text that
        /// Extensions.IsCorrect rejects.
        /// </summary>
        public Opt<Trigger> GetCorrectTrigger() {
            PassedExtendedAnswers = new List<ExtendedDiseaseModel>();
            _statusExtendedDiseases = new List<ExtendedDiseaseModel>();
            _statusExtendedDistractors = new List<ExtendedDiseaseModel>();
            var correctDisease = "";
            var data = _diagnosticController.RuntimeData;
            bool hasIcd10 = data.Icd10.IsSome(out var icd10);
            bool hasSyndromes = data.Syndromes.IsSome(out var syndromes);
            // When Icd10 has correct diseases it takes priority over syndromes, the same choice Init makes.
            if (!hasIcd10 && !hasSyndromes) {
                return Opt<Trigger>.None();
            }

            // The disease branch also runs when syndromes are missing or have no correct entries,
            // even if the ICD-10 data holds no correct diseases.
            if (hasIcd10 && (!hasSyndromes || !syndromes.Correct.Any() || icd10.Underlying.IsSome(out _)
                             || icd10.Concomitant.Any() || icd10.Background.Any() || icd10.Complication.Any())) {
                List<(Icd10.Item, DiagnosisType)> items = new ();

                if (icd10.Underlying.IsSome(out var baseDisease)) {
                    items.Add((baseDisease, DiagnosisType.Underlying));
                    // Example: underlying A and concomitants B and C give the underlying label,
                    // ":\n   A\n\n", a newline, the concomitant label, ":", then "\n   B\n   C".
                    correctDisease += DiagnosisType.Underlying.GetTextData() + ":\n   " + baseDisease.Icd.DisplayString + "\n\n";
                }

                if (icd10.Concomitant.Any()) {
                    correctDisease += Environment.NewLine + DiagnosisType.Concomitant.GetTextData() + ":";
                    foreach (var concomitant in icd10.Concomitant) {
                        items.Add((concomitant, DiagnosisType.Concomitant));
                        correctDisease += "\n   " + concomitant.Icd.DisplayString;
                    }
                }

                if (icd10.Background.Any()) {
                    correctDisease += Environment.NewLine + DiagnosisType.Background.GetTextData() + ":";
                    foreach (var background in icd10.Background) {
                        items.Add((background, DiagnosisType.Background));
                        correctDisease += "\n   " + background.Icd.DisplayString;
                    }
                }

                if (icd10.Complication.Any()) {
                    correctDisease += Environment.NewLine + DiagnosisType.Complication.GetTextData() + ":";
                    foreach (var complication in icd10.Complication) {
                        items.Add((complication, DiagnosisType.Complication));
                        correctDisease += "\n   " + complication.Icd.DisplayString;
                    }
                }

                // Each correct item must carry a CorrectDescription, which is unwrapped for its
                // hash and name; ICD-10 distractors are built from their distractor descriptions
                // only, and all of them are included whatever the learning mode.
                if (icd10.IsExtendedDiseases) {
                    foreach (var (item, type) in items) {
                        var extendedDiseaseModel = new ExtendedDiseaseModel(item.Icd.Code, item.Hash, item.Icd.Name,
                            item.CorrectDescription.Unwrap().Hash, item.CorrectDescription.Unwrap().Name);
                        extendedDiseaseModel.SetCorrectCategory(type);
                        if (item.DistractorDescriptions.Any()) {
                            extendedDiseaseModel.AddDistractors(item.DistractorDescriptions.Select(d => d.Hash)
                                .ToList());
                        }
                        _statusExtendedDiseases.Add(extendedDiseaseModel);
                    }

                    foreach (var item in icd10.Distractor) {
                        var hashDistractors = item.DistractorDescriptions.Select(d => d.Hash).ToList();
                        var extendedDistractor = new ExtendedDiseaseModel(item.Icd.Code, item.Hash, item.Icd.Name, hashDistractors);
                        _statusExtendedDistractors.Add(extendedDistractor);
                    }
                    
                    // RegisterExtendedAnswer takes the first model whose Hash matches, so a
                    // correct disease comes before a distractor sharing its hash.
                    PassedExtendedAnswers.AddRange(_statusExtendedDiseases);
                    PassedExtendedAnswers.AddRange(_statusExtendedDistractors);
                }
                
                
                if (Extensions.IsCorrect(correctDisease)) {
                    return Opt.Some(new Trigger("SelectDiagnosis", correctDisease));
                }
            }
            else {
                // The heading comes from a text table entry, and the trigger also carries the
                // correct syndrome hashes in the same order as the listed names.
                correctDisease += TextData.Get(461) + ":";
                List<string> hashesCorrect = new List<string>();
                foreach (var correct in syndromes.Correct) {
                    hashesCorrect.Add(correct.Hash);
                    correctDisease +=  "\n   " + correct.Name;
                }

                return Opt.Some(new Trigger("SelectDiagnosis", correctDisease, hashesCorrect));
            }

            return Opt<Trigger>.None();
        }

        /// <summary>
        /// Resets disease answers and the chosen flag only; syndrome and extended answers are left
        /// as they are.
        /// </summary>
        public void Clean() {
            PassedDiseasesAnswers.Clear();
            IsAnyAnswerChosen = false;
        }

        /// <summary>
        /// Unregisters every model in the current list, but the list itself is kept.
        /// </summary>
        public void ResetExtendedAnswers() {
            foreach (var disease in PassedExtendedAnswers) {
                disease.UnregisterDisease();
            }
        }

        /// <summary>
        /// Only clears PassedDiseasesAnswers; nothing is collected or returned.
        /// </summary>
        public void GetSelectedAnswers() {
            PassedDiseasesAnswers.Clear();
        }

        /// <summary>
        /// Example: a correct model with DescriptionHash h1 answered with SelectedDescriptionHash
        /// h2 becomes RegisteredWrong, a distractor becomes RegisteredDistractor whatever
        /// description was chosen, and an unknown hash is ignored.
        /// </summary>
        public void RegisterExtendedAnswer(ExtendedDiseaseModel modelAnswer) {
            var disease = PassedExtendedAnswers.FirstOrDefault(x => x.Hash == modelAnswer.Hash);
            if (disease == null) return;
            if (disease.IsDistractor) {
                disease.RegisterDisease(ExtendedDiseaseModel.RegisteredStatus.RegisteredDistractor, modelAnswer);
                return;
            }
            var statusRegister =
                disease.DescriptionHash == modelAnswer.SelectedDescriptionHash
                    ? ExtendedDiseaseModel.RegisteredStatus.RegisteredCorrect
                    : ExtendedDiseaseModel.RegisteredStatus.RegisteredWrong;
            disease.RegisterDisease(statusRegister, modelAnswer);
        }
    }
}
