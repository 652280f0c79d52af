/*
 * Hosts a list of treatment visualizers, one per treatment model, and submits their answers. Init
 * takes the controllers it needs from the DiagnosticController and drops visualizers whose model
 * ID is no longer in the new list. It then creates visualizers only for models not yet shown, so
 * retained rows keep their dropdown choices. The submit button, wired in Awake, clears previous
 * extended answers on the treatment selector and registers every visualizer's answer. It then
 * hides the window and the stage, regenerates the stage's treatment text and fires the
 * "SelectTreatment" trigger on the check table controller.
 */
using System.Linq;
using System.Collections.Generic;
using Core.Books.V2;
using Core.Common;
using Core.Diagnostic.Actions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Core.Diagnostic.ScenarioUI.Components.ExtendedTreatmentsWindow
{
    public class ExtendedTreatmentWindow : MonoBehaviour
    {
        [SerializeField] private ExtendedTreatmentVisualizer visualizerPrefab;
        [SerializeField] private GameObject root;
        [SerializeField] private Transform container;
        [SerializeField] private Button submitButton;
        
        private List<ExtendedTreatmentVisualizer> _currentVisualizers = new List<ExtendedTreatmentVisualizer>();

        /// <summary>
        /// Injected by Zenject and passed on to each visualizer for source lookups.
        /// </summary>
        [Inject] private DbRef _dbRef;

        private DiagnosticController _diagnosticController;
        private ScenarioStageTreatment _scenarioStageTreatment;
        private TreatmentSelectorController _treatmentSelectorController;

        private CheckTableController _checkTableController;
        
        /// <summary>
        /// Hooked once in Awake, so repeated Init calls do not add more click handlers.
        /// </summary>
        private void Awake()
        {
            submitButton.onClick.AddListener(RegisterAnswers);
        }

        /// <summary>
        /// Must run before the submit button is used, since RegisterAnswers relies on the
        /// controllers stored here.
        /// </summary>
        public void Init(DiagnosticController diagnosticController, ScenarioStageTreatment scenarioStageTreatment, List<ExtendedTreatmentModel> models)
        {
            _diagnosticController = diagnosticController;
            _treatmentSelectorController = _diagnosticController.treatmentSelectorController;

            _checkTableController = _diagnosticController.checkTableController;
            
            _scenarioStageTreatment = scenarioStageTreatment;
            
            CheckAndResetVisualizers(models);
            
            foreach(var model in models)
                GenerateVisualizer(model);
        }

        /// <summary>
        /// Example: with visualizers for IDs A and B and new models B and C, A is destroyed and
        /// removed, B stays, and GenerateVisualizer later adds C.
        /// </summary>
        private void CheckAndResetVisualizers(List<ExtendedTreatmentModel> models)
        {
            if (_currentVisualizers.IsNullOrEmpty())
            {
                _currentVisualizers = new List<ExtendedTreatmentVisualizer>();
                return;
            }
            
            foreach (var visualizer in _currentVisualizers)
            {
                var id = visualizer.GetModelID();
                // Destroy takes effect only at the end of the frame, so the filter below also drops
                // the visualizers destroyed here; RegisterAnswers skips null
                // entries again.
                if (id.IsCorrect() && !models.Any(x => x.ID == id) && visualizer.gameObject != null)
                    Destroy(visualizer.gameObject);
            }

            // Visualizers whose ID does not pass IsCorrect are kept whatever the new models are.
            _currentVisualizers = _currentVisualizers.Where(x => x != null && x.gameObject != null && x.enabled
                && (!x.GetModelID().IsCorrect() || models.Any(m => m.ID == x.GetModelID()))).ToList();
        }
        
        private void RegisterAnswers()
        {
            // For delete prev
            _treatmentSelectorController.ResetExtendedAnswers();
            _treatmentSelectorController.GetSelectedAnswers();

            // Each answer is the visualizer's own clone, so registration sees what the dropdowns
            // hold at submit time.
            foreach (var visualizer in _currentVisualizers)
            {
                if(visualizer == null || visualizer.gameObject == null)
                    continue;

                var answer = visualizer.GetAnswer();
                _treatmentSelectorController.RegisterExtendedAnswer(answer);
            }

            // Hides the window and stage before the treatment text is generated and the trigger
            // fires.
            SetStatus(false);
            
            _scenarioStageTreatment.SetVisible(false);


            _scenarioStageTreatment.GenerateTreatmentTextIPad(true);
            _checkTableController.RegisterTriggerInvoke("SelectTreatment", true, true, true);
        }

        public void SetStatus(bool status)
        {
            root.SetActive(status);
        }

        private void GenerateVisualizer(ExtendedTreatmentModel model)
        {
            // Skipping known IDs keeps one visualizer per model and leaves existing selections
            // intact.
            if(_currentVisualizers.Any(x => x.GetModelID() == model.ID))
                return;
            
            var newVisualizer = Instantiate(visualizerPrefab, container);
            newVisualizer.Init(_dbRef, model, _diagnosticController.IsLearningMode);
            
            _currentVisualizers.Add(newVisualizer);
        }
        
        /// <summary>
        /// Destroy runs at frame end, but the list is replaced at once, so later Init calls never
        /// see the old visualizers.
        /// </summary>
        public void ResetWindow()
        {
            foreach (var visualizer in _currentVisualizers.Where(visualizer => visualizer != null && visualizer.gameObject != null))
            {
                Destroy(visualizer.gameObject);
            }
            
            _currentVisualizers = new List<ExtendedTreatmentVisualizer>();
        }
    }
}
