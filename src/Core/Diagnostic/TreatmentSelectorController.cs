/*
 * Builds the treatment-selection step of a diagnostic scenario and grades what the user picks.
 * Init reads the scenario's runtime data from the sibling DiagnosticController and builds titled
 * groups of options: the scenario's correct entries, plus distractors or full catalog lists
 * outside learning mode. It hands these groups to the ScenarioStageTreatment window through either
 * the standard or the extended flow. GetCorrectTrigger builds the expected "SelectTreatment"
 * answer and, for the extended flow, fills the status and passed-answer lists that
 * InitExtendedTreatments and RegisterExtendedAnswer later read. Standard answers are read from the
 * window's checkboxes before the trigger is invoked on the check table controller, and Clean
 * empties the shared lists.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.Diagnostic.Actions;
using Core.Diagnostic.Data;
using ModestTree;
using UnityEngine;
using Zenject;
using Treatment = Core.Books.Treatment;
using TextData = Core.Books.TextData;
using static Core.Common.Extensions;

namespace Core.Diagnostic
{
    public class TreatmentSelectorController : MonoBehaviour
    {
        /// <summary>
        /// Its setter is private, and within this class only Clean assigns it.
        /// </summary>
        public bool IsAnyAnswerChosen { get; private set; }
        
        [Inject] private Books.V2.DbRef _dbRef;

        /// <summary>
        /// Hashes of the checked standard options, rebuilt from the window by GetSelectedAnswers on
        /// each call.
        /// </summary>
        [HideInInspector] public List<string> PassedStandardAnswers = new List<string>(6);
        /// <summary>
        /// Every extended model the user can be graded against, correct ones and distractors alike.
        /// GetCorrectTrigger appends to it, RegisterExtendedAnswer looks entries up here by ID, and
        /// Clean empties it.
        /// </summary>
        public readonly List<ExtendedTreatmentModel> PassedExtendedAnswers = new List<ExtendedTreatmentModel>();
        
        /// <summary>
        /// Within this class these two lists are filled only by GetCorrectTrigger, which replaces
        /// them with new lists. InitExtendedTreatments offers whatever they hold at that moment.
        /// </summary>
        public List<ExtendedTreatmentModel> StatusExtendedTreatments = new List<ExtendedTreatmentModel>();
        public List<ExtendedTreatmentModel> StatusExtendedDistructors = new List<ExtendedTreatmentModel>();
        
        private DiagnosticController _diagnosticController;
        private ScenarioStageTreatment _window;

        /// <summary>
        /// Requires a DiagnosticController on the same GameObject. Init and every later method
        /// dereference it, so Awake must have run first.
        /// </summary>
        private void Awake() => _diagnosticController = GetComponent<DiagnosticController>();

        public void Init(ScenarioStageTreatment scenarioStageTreatment)
        {
            _window = scenarioStageTreatment;
            var runtime = _diagnosticController.RuntimeData;
            
            // The extended flow is chosen only when ATC data exists and is marked as extended.
            // Otherwise the standard checkbox flow is used.
            bool isExtendedTreatments = runtime.Atccs.IsSome(out var runtimeAtccs) && runtimeAtccs.IsExtendedTreatments;
            bool anyTreatments = runtime.Treatments.IsSome();

            var resultTreatments = new List<(string, List<Treatment>, bool)>();

            // With neither standard treatments nor extended ATC data there is nothing to offer, so
            // the window is disabled and no submit handler is attached.
            if (isExtendedTreatments == false && anyTreatments == false)
            {
                _window.Disable();
                return;
            }

            // Groups are appended in call order, which sets their order in the window: CRB-65 and
            // care setting first, then the Talvetec pair, then the standard lists, and the ATC
            // group last.
            LoadCrb65AndPlaceTreatments(runtime, resultTreatments);
            LoadMilitaryTreatments(runtime, resultTreatments);
            LoadStandardTreatments(runtime, resultTreatments);
            // The extended branch does not call InitStandardTreatments, so the plain ATC group is
            // never built from runtime data in that mode. The extended group takes its place under
            // the same title.
            if (isExtendedTreatments)
            {
                InitExtendedTreatments(resultTreatments);
                _window.OnSubmit += OpenExtendedTreatmentWindow;
            } else
            {
                InitStandardTreatments(runtime, resultTreatments);
                _window.OnSubmit += () => AddToDiseaseHistoryNewUI(true);
            }
        }

        /// <summary>
        /// Collects recommendations, surgeries and therapies from the scenario. In learning mode
        /// only correct entries are offered; otherwise distractors are appended after them.
        /// </summary>
        private void LoadStandardTreatments(
            ScenarioRuntimeData runtime, 
            List<(string, List<Treatment>, bool)> resultTreatments)
        {
            var treatments = new List<Treatment>();
            var surgeries = new List<Treatment>();
            var recommendations = new List<Treatment>();

            if (runtime.Treatments.IsSome(out var rTreatments))
            {
                var lm = _diagnosticController.IsLearningMode;
                if (rTreatments.Recommendations.IsSome(out var rRecommendations))
                {
                    recommendations.AddRange(
                        rRecommendations.Correct.Select(x => new Treatment(x.Hash, x.Name)));
                    if (lm == false)
                        recommendations.AddRange(
                            rRecommendations.Distractor.Select(x => new Treatment(x.Hash, x.Name)));
                }
                if (rTreatments.Surgeries.IsSome(out var rSurgeries))
                {
                    surgeries.AddRange(
                        rSurgeries.Correct.Select(x => new Treatment(x.Hash, x.Name)));
                    if (lm == false)
                        surgeries.AddRange(
                            rSurgeries.Distractor.Select(x => new Treatment(x.Hash, x.Name)));
                }
                if (rTreatments.Therapies.IsSome(out var rTherapies))
                {
                    treatments.AddRange(
                        rTherapies.Correct.Select(x => new Treatment(x.Hash, x.Name)));
                    if (lm == false)
                        treatments.AddRange(
                            rTherapies.Distractor.Select(x => new Treatment(x.Hash, x.Name)));
                }
            }
            
            // Each list becomes a group only when IsCorrect() holds for it. These groups pass
            // false as the tuple's third element, while the score and setting groups pass true.
            if (recommendations.IsCorrect())
                resultTreatments.Add((TextData.Get(159), recommendations, false));
            if (treatments.IsCorrect())
                resultTreatments.Add((TextData.Get(160), treatments, false));
            if (surgeries.IsCorrect())
                resultTreatments.Add((TextData.Get(158), surgeries, false));
        }

        /// <summary>
        /// Works like LoadCrb65AndPlaceTreatments, for the Talvetec score and its setting.
        /// </summary>
        private void LoadMilitaryTreatments(
            ScenarioRuntimeData runtime, 
            List<(string, List<Treatment>, bool)> resultTreatments)
        {
            var talvetecTreatments = new List<Treatment>();
            // Outside learning mode the whole Talvetec catalog from the source loader is offered.
            // In learning mode only the scenario's own value is offered.
            if (_diagnosticController.IsLearningMode == false)
            {
                talvetecTreatments.AddRange(
                    _dbRef.SourceLoader.TalvetecList.Select(talvetec =>
                        new Core.Books.Treatment(talvetec.Hash, "" + talvetec.ScoreValue)));
            }
            else if (runtime.Talvetec.IsSome(out var talvetec))
            {
                talvetecTreatments.Add(new Core.Books.Treatment(talvetec.Hash, "" + talvetec.ScoreValue));
            }
            // The group is added only when the scenario defines a Talvetec value, even though
            // outside learning mode its options come from the catalog.
            if (runtime.Talvetec.IsSome(out _))
            {
                resultTreatments.Add((TextData.Get(462), talvetecTreatments, true));
            }
            
            var placeTalvetecTreatments = new List<Treatment>();
            if (_diagnosticController.IsLearningMode == false)
            {
                placeTalvetecTreatments.AddRange(
                    _dbRef.SourceLoader.PlaceTreatmentTalvetecList.Select(placeTreatmentTalvetec =>
                        new Treatment(placeTreatmentTalvetec.Hash, placeTreatmentTalvetec.Name)));
            }
            else if (runtime.PlaceTreatmentTalvetec.IsSome(out var placeTreatmentTalvetec))
            {
                placeTalvetecTreatments.Add(new Treatment(placeTreatmentTalvetec.Hash, placeTreatmentTalvetec.Name));
            }
            if (runtime.PlaceTreatmentTalvetec.IsSome(out _))
            {
                resultTreatments.Add((TextData.Get(463), placeTalvetecTreatments, true));
            }
        }

        /// <summary>
        /// For both the CRB-65 score and the care setting, offers the full catalog outside learning
        /// mode, or only the scenario's own entry in learning mode. Each group is added only if the
        /// scenario defines that value.
        /// </summary>
        private void LoadCrb65AndPlaceTreatments(ScenarioRuntimeData runtime, 
            List<(string, List<Treatment>, bool)> resultTreatments)
        {
            var crb65ScoreTreatments = new List<Treatment>();
            if (_diagnosticController.IsLearningMode == false)
            {
                crb65ScoreTreatments.AddRange(
                    _dbRef.SourceLoader.Crb65ScoreList.Select(crb =>
                        new Treatment(crb.Hash, "" + crb.ScoreValue)));
            }
            else if (runtime.Crb65Score.IsSome(out var crb65Score))
            {
                crb65ScoreTreatments.Add(new Treatment(crb65Score.Hash, "" + crb65Score.ScoreValue));
            }
            if (runtime.Crb65Score.IsSome(out _))
            {
                resultTreatments.Add((TextData.Get(408), crb65ScoreTreatments, true));
            }
            
            var placeTreatments = new List<Treatment>();
            if (_diagnosticController.IsLearningMode == false)
            {
                placeTreatments.AddRange(
                    _dbRef.SourceLoader.PlaceTreatmentList.Select(placeTreatment =>
                        new Treatment(placeTreatment.Hash, placeTreatment.Name)));
            }
            else if (runtime.PlaceTreatment.IsSome(out var placeTreatment))
            {
                placeTreatments.Add(new Treatment(placeTreatment.Hash, placeTreatment.Name));
            }
            if (runtime.PlaceTreatment.IsSome(out _))
            {
                resultTreatments.Add((TextData.Get(409), placeTreatments, true));
            }
        }

        /// <summary>
        /// Submit handler of the extended flow. Earlier registrations are undone before the
        /// extended window is initialised with the current checkboxes.
        /// </summary>
        private void OpenExtendedTreatmentWindow()
        {
            var checkboxes = _window.GetExtendedTreatmentsCheckBoxes();

            ResetExtendedPassedAnswers();
            _diagnosticController
                .extendedTreatmentWindow.Init(_diagnosticController, _window, checkboxes);

            // The extended window's status is set to true only when at least one checkbox is
            // returned.
            if (checkboxes.Any())
            {
                _diagnosticController.extendedTreatmentWindow.SetStatus(true);
            }
        }

        /// <summary>
        /// Unregisters every passed extended model. It behaves the same as the public
        /// ResetExtendedAnswers.
        /// </summary>
        private void ResetExtendedPassedAnswers()
        {
            foreach (var model in PassedExtendedAnswers)
            {
                model.UnregisterTreatment();
            }
        }

        /// <summary>
        /// Builds the extended group from the models that GetCorrectTrigger prepared. Distractor
        /// models are added only outside learning mode, and the combined list is shuffled. If the
        /// list is empty, the window gets the standard groups with no extended group.
        /// </summary>
        private void InitExtendedTreatments(List<(string, List<Treatment>, bool)> resultTreatments)
        {
            var own = new List<ExtendedTreatmentModel>(StatusExtendedTreatments);
            if (_diagnosticController.IsLearningMode == false)
                own.AddRange(StatusExtendedDistructors);

            var extendedTreatments = new List<(string, List<ExtendedTreatmentModel>)>();
            if (own.Any())
            {
                extendedTreatments.Add((TextData.Get(157), own.Shuffle().ToList()));
            }
            _window.GenerateCheckboxGroup(resultTreatments, extendedTreatments);
        }

        /// <summary>
        /// Adds the ATC group when ATC data exists, then builds the window's checkboxes either way.
        /// Correct ATC items come first, and distractors are added outside learning mode before the
        /// list is shuffled.
        /// </summary>
        private void InitStandardTreatments(ScenarioRuntimeData runtime, 
            List<(string, List<Treatment>, bool)> resultTreatments)
        {
            if (runtime.Atccs.IsSome(out var atc))
            {
                var atccs = atc.CorrectItems
                    .Select(c => c.Atccs)
                    .Select(a => new Treatment($"{a.Hash}", a.Name))
                    .ToList();
                
                if (_diagnosticController.IsLearningMode == false)
                    atccs.AddRange(atc.DistractorItems
                        .Select(c => c.Atccs)
                        .Select(a => new Treatment($"{a.Hash}", a.Name)));

                // Sorting by a fresh random Guid per element randomises the order, so correct
                // items are not always listed first.
                atccs = atccs.OrderBy(_ => System.Guid.NewGuid()).ToList();
                resultTreatments.Add(
                    (TextData.Get(157), atccs, false));
            }

            _window.GenerateCheckboxGroup(resultTreatments);
        }
        
        /// <summary>
        /// Builds the expected answer for grading. The message lists each section title and its
        /// correct entries, and ids holds their hashes in the same order. The section order is
        /// CRB-65, care setting, Talvetec, Talvetec setting, recommendations, surgeries, therapies,
        /// ATC.
        /// </summary>
        public Opt<Data.CheckTable.Trigger> GetCorrectTrigger()
        {
            // Besides building the trigger, this rebuilds the extended status lists and appends to
            // PassedExtendedAnswers, which later steps depend on.
            var runtime = _diagnosticController.RuntimeData;
            var message = "";
            var ids = new List<string>();
            
            bool isStandardTreatments = runtime.Treatments.IsSome(out var treatments);
            bool isAtccs = runtime.Atccs.IsSome(out var atccs);
            bool isExtendedTreatments = isAtccs && atccs.IsExtendedTreatments;
            
            // With neither kind of data, None is returned and the extended lists are left as they
            // were.
            if (isStandardTreatments == false && isExtendedTreatments == false)
            {
                return Opt<Data.CheckTable.Trigger>.None();
            }

            StatusExtendedTreatments = new List<ExtendedTreatmentModel>();
            StatusExtendedDistructors = new List<ExtendedTreatmentModel>();
            if (isExtendedTreatments)
            {
                foreach (var item in atccs.CorrectItems)
                {
                    // A correct item becomes an extended model only when its dosage, release form
                    // and taking method are all set. An item missing any of them is still listed
                    // in the message and ids below, through CorrectItems.
                    if (item.Dosage.IsSome(out var dosage) && 
                        item.ReleaseForm.IsSome(out var releaseForm) && 
                        item.TakingMethod.IsSome(out var takingMethod))
                    {
                        var treatment = new ExtendedTreatmentModel(item.Atccs.Hash, item.Atccs.Name, 
                            releaseForm.Hash, takingMethod.Hash, dosage.Hash);

                        // Distractor dosages are attached to the correct model, presumably as
                        // wrong dosage options for the same drug.
                        treatment.AddDosageDistructors(item.DistractorDosages
                            .Select(d => d.Hash).ToList());

                        StatusExtendedTreatments.Add(treatment);
                    }
                }
                foreach (var item in atccs.DistractorItems)
                {
                    // Distractor items are built with the constructor that takes only a list of
                    // dosage hashes. RegisterExtendedAnswer treats models with IsDistructor set as
                    // wrong whatever the user enters.
                    var treatment = new ExtendedTreatmentModel(item.Atccs.Hash, item.Atccs.Name, 
                        item.DistractorDosages.Select(x => x.Hash).ToList());
                    
                    StatusExtendedDistructors.Add(treatment);
                }

                PassedExtendedAnswers.AddRange(StatusExtendedTreatments);
                PassedExtendedAnswers.AddRange(StatusExtendedDistructors);
            }
            
            // Example: a CRB-65 score of 2 adds its title, then ":\n2\n\n" to the message, and
            // adds its hash to ids.
            if (runtime.Crb65Score.IsSome(out var crb65Score))
            {
                message += $"{TextData.Get(408)}:\n" +
                           $"{crb65Score.ScoreValue}\n\n";
                ids.Add(crb65Score.Hash);
            }
            if (runtime.PlaceTreatment.IsSome(out var placeTreatment))
            {
                message += $"{TextData.Get(409)}:\n" +
                           $"{placeTreatment.Name}\n\n";
                ids.Add(placeTreatment.Hash);
            }
            if (runtime.Talvetec.IsSome(out var talvetec))
            {
                message += $"{TextData.Get(462)}:\n" +
                           $"{talvetec.ScoreValue}\n\n";
                ids.Add(talvetec.Hash);
            }
            if (runtime.PlaceTreatmentTalvetec.IsSome(out var placeTreatmentTalvetec))
            {
                message += $"{TextData.Get(463)}:\n" +
                           $"{placeTreatmentTalvetec.Name}\n\n";
                ids.Add(placeTreatmentTalvetec.Hash);
            }

            if (isStandardTreatments)
            {
                if (treatments.Recommendations.IsSome(out var recommendations))
                {
                    // Example: two correct recommendations A and B append the title, then "\n
                    // A\n   B\n\n". Both hashes are added to ids in the same order.
                    message += $"{TextData.Get(159)}:";
                    message = recommendations.Correct.Aggregate(
                        message, (current, treatment) => current + $"\n   {treatment.Name}");
                    message += "\n\n";

                    ids.AddRange(
                        recommendations.Correct.Select(rr => rr.Hash).ToList());
                }
                if (treatments.Surgeries.IsSome(out var surgeries))
                {
                    message += $"{TextData.Get(158)}:";
                    message = surgeries.Correct.Aggregate(
                        message, (current, treatment) => current + $"\n   {treatment.Name}");
                    message += "\n\n";
                    
                    ids.AddRange(
                        surgeries.Correct.Select(ss => ss.Hash).ToList());
                }
                if (treatments.Therapies.IsSome(out var therapies))
                {
                    message += $"{TextData.Get(160)}:";
                    message = therapies.Correct.Aggregate(
                        message, (current, treatment) => current + $"\n   {treatment.Name}");
                    message += "\n\n";
                    
                    ids.AddRange(
                        therapies.Correct.Select(tt => tt.Hash).ToList());
                }
            }
            // This uses isAtccs, so the ATC section appears whenever ATC data exists, in both the
            // standard and extended flows.
            if (isAtccs)
            {
                message += $"{TextData.Get(157)}:";
                message = atccs.CorrectItems.Aggregate(
                    message, (current, treatment) => current + $"\n   {treatment.Atccs.Name}");
                message += "\n\n";
                
                ids.AddRange(
                    atccs.CorrectItems.Select(a => a.Atccs.Hash).ToList());
            }
            
            // An empty message means no section matched, and None is returned in that case as
            // well.
            if (string.IsNullOrEmpty(message) == false)
            {
                // The trigger name matches the one invoked in AddToDiseaseHistoryNewUI.
                return new Data.CheckTable.Trigger("SelectTreatment", message, ids);
            }
            
            return Opt<Data.CheckTable.Trigger>.None();
        }

        /// <summary>
        /// Returns ": release form, taking method, dosage" for the correct ATC item with this hash.
        /// A missing part becomes an empty string but keeps its comma, as in ": X, , Z". Without
        /// ATC data, or for an ID that is not a correct item, such as a distractor's, it returns an
        /// empty string.
        /// </summary>
        public static string GetExtendedTreatmentDescription(ScenarioRuntimeData runtimeData, string treatmentID)
        {
            if (runtimeData.Atccs.IsSome(out var atccs) == false)
                return string.Empty;
            var atccsItem = atccs.CorrectItems.FirstOrDefault(i => i.Atccs.Hash == treatmentID);
            if (atccsItem == null) 
                return string.Empty;
                
            string releaseFormName = atccsItem.ReleaseForm.IsSome(out var releaseForm)
                ? releaseForm.Name : string.Empty;
            string takingMethodName = atccsItem.TakingMethod.IsSome(out var takingMethod)
                ? takingMethod.Name : string.Empty;
            string dosageName = atccsItem.Dosage.IsSome(out var dosage)
                ? dosage.Name : string.Empty;
            var description = $": {releaseFormName}, {takingMethodName}, {dosageName}";
            
            return description;
        }

        /// <summary>
        /// Empties every answer and status list and clears the chosen flag, so the next scenario
        /// starts with no registered answers.
        /// </summary>
        public void Clean()
        {
            PassedStandardAnswers.Clear();
            PassedExtendedAnswers.Clear();
            StatusExtendedDistructors.Clear();
            StatusExtendedTreatments.Clear();
            IsAnyAnswerChosen = false;
        }

        /// <summary>
        /// Grades one extended answer against the expected model with the same ID. IDs not in
        /// PassedExtendedAnswers are ignored. If several models share an ID, only the first is
        /// used.
        /// </summary>
        public void RegisterExtendedAnswer(ExtendedTreatmentModel model)
        {
            var availableTreatment = PassedExtendedAnswers.FirstOrDefault(x => x.ID == model.ID);
            if (availableTreatment == null)
                return;
            
            // A distractor is always registered as wrong, whatever form, method or dosage was
            // chosen.
            if(availableTreatment.IsDistructor)
            {
                availableTreatment.RegisterTreatment(false, model);
                return;
            }

            // A correct drug counts as right only when release form, taking method and dosage IDs
            // all match. A single mismatch registers it as wrong.
            bool result = availableTreatment.ReleaseFormID == model.ReleaseFormID &&
                          availableTreatment.TakingMethodID == model.TakingMethodID &&
                          availableTreatment.DosageID == model.DosageID;

            availableTreatment.RegisterTreatment(result, model);
        }

        public void ResetExtendedAnswers()
        {
            foreach (ExtendedTreatmentModel availableTreatment in PassedExtendedAnswers)
            {
                availableTreatment.UnregisterTreatment();
            }
        }

        /// <summary>
        /// Records the current standard selection without a submit. The extended flow is skipped
        /// because its answers are registered through RegisterExtendedAnswer.
        /// </summary>
        public void RegisterUnsavedActions()
        {
            if (_diagnosticController.RuntimeData.Atccs.IsSome(out var atccs) && atccs.IsExtendedTreatments)
                return;
            
            AddToDiseaseHistoryNewUI(false);
        }
        
        /// <summary>
        /// Clearing first keeps repeated calls from piling up answers. The six checkbox groups are
        /// then read in a fixed order by their Objects index, and their values are appended.
        /// </summary>
        public void GetSelectedAnswers()
        {
            PassedStandardAnswers.Clear();
            
            var checkBoxAnswer = _window.GetCheckboxValues((int)ScenarioStageTreatment.Objects.Recommendations);
            if (checkBoxAnswer.Count > 0)
                PassedStandardAnswers.AddRange(checkBoxAnswer);
            checkBoxAnswer = _window.GetCheckboxValues((int)ScenarioStageTreatment.Objects.Reanimation);
            if (checkBoxAnswer.Count > 0)
                PassedStandardAnswers.AddRange(checkBoxAnswer);
            checkBoxAnswer = _window.GetCheckboxValues((int)ScenarioStageTreatment.Objects.Sedation);
            if (checkBoxAnswer.Count > 0)
                PassedStandardAnswers.AddRange(checkBoxAnswer);
            checkBoxAnswer = _window.GetCheckboxValues((int)ScenarioStageTreatment.Objects.Therapy);
            if (checkBoxAnswer.Count > 0)
                PassedStandardAnswers.AddRange(checkBoxAnswer);
            checkBoxAnswer = _window.GetCheckboxValues((int)ScenarioStageTreatment.Objects.Vasoactive);
            if (checkBoxAnswer.Count > 0)
                PassedStandardAnswers.AddRange(checkBoxAnswer);
            checkBoxAnswer = _window.GetCheckboxValues((int)ScenarioStageTreatment.Objects.Pharmacotherapy);
            if (checkBoxAnswer.Count > 0)
                PassedStandardAnswers.AddRange(checkBoxAnswer);
        }

        /// <summary>
        /// The answers are collected before the trigger is invoked, so PassedStandardAnswers is
        /// current for the check table. A submit calls RegisterTriggerInvoke with its flags set to
        /// true, and the unsaved path calls RegisterTriggerInvokeNoBlackout with false.
        /// </summary>
        private void AddToDiseaseHistoryNewUI(bool isSubmitButtonPressed)
        {
            GetSelectedAnswers();
            if (isSubmitButtonPressed)
                _diagnosticController.checkTableController.RegisterTriggerInvoke(
                    "SelectTreatment", true, true, true);
            else
                _diagnosticController.checkTableController.RegisterTriggerInvokeNoBlackout(
                    "SelectTreatment", false);
        }
    }
}
