/*
 * Shows one visualizer per extended disease model, grouped under header panels for underlying,
 * concomitant, background and complication diagnoses, and submits their answers. Init stores the
 * controllers and keeps or destroys visualizers from an earlier call by model hash. It then
 * creates or updates one visualizer per model and moves each after its category panel. The submit
 * button, wired in Awake, uses the controllers set in Init, so Init has to run before it is
 * clicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Books.V2;
using Core.Common;
using Core.Diagnostic.Actions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Core.Diagnostic.ScenarioUI.Components.ExtendedDiseaseWindow
{
    public class ExtendedDiseaseWindow : MonoBehaviour
    {
        private List<ExtendedDiseaseVisualizer> _currentVisualizers = new List<ExtendedDiseaseVisualizer>();

        [SerializeField] private ExtendedDiseaseVisualizer visualizerPrefab;
        [SerializeField] private GameObject root;
        [SerializeField] private Transform container;
        [SerializeField] private Button submitButton;

        [Space(20), Header("Categories title controls"), SerializeField]
        private GameObject underlyingPanel;

        [SerializeField] private GameObject concomitantPanel;
        [SerializeField] private GameObject backgroundPanel;
        [SerializeField] private GameObject complicationPanel;

        /// <summary>
        /// Filled by Zenject field injection and handed to each visualizer.
        /// </summary>
        [Inject] private DbRef _dbRef;
        private DiagnosticController _diagnosticController;
        private ScenarioStageDiagnosis _scenarioStageDiagnosis;
        private DiagnosisSelectorController _diagnosisSelectorController;

        private void Awake()
        {
            submitButton.onClick.AddListener(RegisterAnswers);
        }

        public void Init(DiagnosticController diagnosticController, ScenarioStageDiagnosis scenarioStageTreatment,
            List<ExtendedDiseaseModel> models)
        {
            _diagnosticController = diagnosticController;
            _diagnosisSelectorController = _diagnosticController.diagnosisSelectorController;
            _scenarioStageDiagnosis = scenarioStageTreatment;
            
            CheckAndResetVisualizers(models);

            foreach (var model in models)
            {
                GenerateVisualizer(model);
            }

            // Categories are ordered one after another; visualizers of any other type are not
            // moved.
            CheckAndMoveVisualizersByCategory(DiagnosisType.Underlying);
            CheckAndMoveVisualizersByCategory(DiagnosisType.Concomitant);
            CheckAndMoveVisualizersByCategory(DiagnosisType.Background);
            CheckAndMoveVisualizersByCategory(DiagnosisType.Complication);
        }

        /// <summary>
        /// Visualizers follow their category panel in list order. Example: panel at index 5,
        /// visualizers at 0 and 8. The first sits above the panel, so the index drops to 4 and
        /// rises to 5, and moving the visualizer there shifts the panel to 4. The second goes to 6.
        /// </summary>
        private void CheckAndMoveVisualizersByCategory(DiagnosisType category)
        {
            var visualizersByCategory = _currentVisualizers.Where(x => x.Model.SelectedDiagnosisType == category)
                .ToList();

            var panel = category switch
            {
                DiagnosisType.Underlying => underlyingPanel,
                DiagnosisType.Concomitant => concomitantPanel,
                DiagnosisType.Background => backgroundPanel,
                DiagnosisType.Complication => complicationPanel,
                DiagnosisType.Unspecified => throw new ArgumentException("Unknown category", nameof(category)),
                _ => throw new ArgumentOutOfRangeException(nameof(category), category, null)
            };

            // A category with no visualizers has its header hidden.
            if (visualizersByCategory.IsNullOrEmpty())
            {
                panel.SetActive(false);
                return;
            }

            panel.SetActive(true);

            var panelIndex = panel.transform.GetSiblingIndex();

            foreach (var visualizer in visualizersByCategory)
            {
                if (visualizer.transform.GetSiblingIndex() < panelIndex) panelIndex--;
                panelIndex++;
                visualizer.transform.SetSiblingIndex(panelIndex);
            }
        }

        private void CheckAndResetVisualizers(List<ExtendedDiseaseModel> models)
        {
            // With nothing to keep, a fresh list is started.
            if (_currentVisualizers.IsNullOrEmpty())
            {
                _currentVisualizers = new List<ExtendedDiseaseVisualizer>();

                return;
            }

            foreach (var visualizer in _currentVisualizers)
            {
                var id = visualizer.Model?.Hash;

                // A visualizer is destroyed only when its hash passes IsCorrect and no incoming
                // model has that hash. One without a valid hash is kept.
                if (!id.IsCorrect() || models.Any(x => x.Hash == id) ||
                    visualizer.gameObject == null) continue;

                Destroy(visualizer.gameObject);
            }

            // Destroy only takes effect at the end of the frame, so the visualizers destroyed here
            // are dropped by their hash; entries whose component is disabled are dropped as well.
            _currentVisualizers = _currentVisualizers.Where(x => x != null
                                                                 && x.gameObject != null
                                                                 && x.enabled
                                                                 && (!(x.Model?.Hash).IsCorrect()
                                                                     || models.Any(m => m.Hash == x.Model.Hash)))
                .ToList();
        }

        private void RegisterAnswers()
        {
            // Extended answers are reset before each remaining visualizer's answer is registered.
            // Afterwards the history is updated, and this window and the stage are hidden before
            // the stage's result text is generated or changed.
            _diagnosisSelectorController.ResetExtendedAnswers();
            _diagnosisSelectorController.GetSelectedAnswers();

            foreach (var visualizer in _currentVisualizers)
            {
                if (visualizer == null || visualizer.gameObject == null) continue;

                var answer = visualizer.GetAnswer();

                _diagnosisSelectorController.RegisterExtendedAnswer(answer);
            }

            _diagnosisSelectorController.AddToDiseaseHistoryNewUI(true);
            SetStatus(false);
            _scenarioStageDiagnosis.SetVisible(false);
            _scenarioStageDiagnosis.GenerateOrChangeResultTextIPad();
        }

        public void SetStatus(bool status)
        {
            root.SetActive(status);
        }

        private void GenerateVisualizer(ExtendedDiseaseModel model)
        {
            // A model whose hash already has a visualizer only updates that visualizer's category,
            // so a repeated Init moves it instead of duplicating it.
            if (_currentVisualizers.Any(x => x.Model?.Hash == model.Hash))
            {
                _currentVisualizers.First(x => x.Model.Hash == model.Hash)
                    .Model.SetSelectedCategory(model.SelectedDiagnosisType);

                return;
            }

            var visualizer = Instantiate(visualizerPrefab,
                container);

            // The visualizer gets the injected database reference and the learning mode flag along
            // with its model.
            visualizer.Init(_dbRef, model, _diagnosticController.IsLearningMode);

            _currentVisualizers.Add(visualizer);
        }
        
        /// <summary>
        /// Destroys every visualizer and starts an empty list, so the next Init creates all of them
        /// anew.
        /// </summary>
        public void ResetWindow()
        {
            foreach (var visualizer in _currentVisualizers.Where(visualizer => visualizer != null 
                                                                               && visualizer.gameObject != null))
            {
                Destroy(visualizer.gameObject);
            }

            _currentVisualizers = new List<ExtendedDiseaseVisualizer>();
        }
    }
}
