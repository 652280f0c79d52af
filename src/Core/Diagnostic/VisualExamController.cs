/*
 * Fills the visual-inspection panel for check-up "5831" and copies the answers chosen in its left
 * window into PassedAnswers. Awake must run first so _diagnosticController is set. InitPanel must
 * come before RegisterUnsavedActions or AddToDiseaseHistoryNewUI, because those read _window,
 * which InitPanel assigns. Clean empties the stored answers.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books.V2;
using Core.Diagnostic.Actions;
using Core.Prefetch;
using Core.Signals;
using Zenject;
using UnityEngine;
using Supyrb;
using Core.Common;
using Debug = UnityEngine.Debug;

namespace Core.Diagnostic
{
    public class VisualExamController : MonoBehaviour
    {
	    [Inject]
	    private DbRef _dbRef;

	    private List<CheckUpRef> _checkUpsWithoutPoint;

	    private ScenarioInstrumentVisualInspection _window;

        private DiagnosticController _diagnosticController;

        private void Awake()
        {
            _diagnosticController = GetComponent<DiagnosticController>();
        }
        public void InitPanel()
        {
            var selectedGroupCheckUp = _diagnosticController.physicalExamController.GetGroupCheckUp("5831");
	        var selectedCheckUp = _diagnosticController.RuntimeData.CheckUps.FirstOrDefault(x => x.Id == "5831");
	        if (selectedCheckUp != null)
	        {
		        var children = _dbRef.CheckUpsRef.CheckUpsById[selectedCheckUp.Id].Children;
		        _checkUpsWithoutPoint = new List<CheckUpRef>();
		        // Keeps only children whose ContactPointNames is null or empty.
		        foreach (var child in children.Where(c => c.ContactPointNames.IsNullOrEmpty()))
			        _checkUpsWithoutPoint.Add(child);
	        }
	        _window = _diagnosticController.View.InstrumentVisualInspection;
	        // If "5831" is absent from RuntimeData.CheckUps, _checkUpsWithoutPoint keeps its
	        // earlier value, which is null on the first call.
	        _window.GenerateCheckboxes_leftWindow(_checkUpsWithoutPoint, selectedGroupCheckUp?.Children);
        }

        public void RegisterUnsavedActions()
        {
	        AddToDiseaseHistoryNewUI();
	        _diagnosticController.checkTableController.RegisterTriggerInvokeNoBlackout("SelectVisualExam", false);
        }

        /// <summary>
        /// Keyed by check-up Id; entries persist across calls until Clean.
        /// </summary>
        public readonly Dictionary<string, List<string>> PassedAnswers = new Dictionary<string, List<string>>();

        public void AddToDiseaseHistoryNewUI()
        {
	        foreach (var (checkUp, answers) in _window.PassedAnswersLeftWindow)
	        {
		        var checkUpId = checkUp.Id;
		        // TryAdd inserts a copy only for a new Id. The clear and refill then leave every
		        // entry holding exactly the window's current answers while reusing any existing
		        // list.
		        PassedAnswers.TryAdd(checkUpId, answers.ToList());
		        PassedAnswers[checkUpId].Clear();
				PassedAnswers[checkUpId].AddRange(answers);
			}
	        Supyrb.Signals.Get<MainMenuToggleVisibilitySignal>().Dispatch(false);
        }

        public void Clean()
        {
	        PassedAnswers.Clear();
        }
    }
}
