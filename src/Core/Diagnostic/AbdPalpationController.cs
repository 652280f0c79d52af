/*
 * Drives the palpation panel by building its checkboxes from reference data and copying the
 * answers picked there into PassedAnswers. InitPanel must run first, because it stores the view
 * window that AddToDiseaseHistoryNewUI later reads. RegisterUnsavedActions copies the answers and
 * then registers the trigger for checkup 11497. Clean empties the stored answers.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books.V2;
using Core.Diagnostic.Actions;
using Supyrb;
using Core.Signals;

namespace Core.Diagnostic
{
    public class AbdPalpationController
    {
        /// <summary>
        /// Answers are keyed by checkup id. An existing list is refilled rather than replaced, so
        /// any caller holding it sees the new contents, and ids are removed only by Clean.
        /// </summary>
        public readonly Dictionary<string, List<string>> PassedAnswers = new();

        private readonly DiagnosticController _diagnosticController;
        private readonly DbRef _dbRef;

        private List<CheckUpRef> _checkUpsWithoutPoint;
        private ScenarioInstrumentPalpation _window;

        // Конструктор для инициализации контроллера
        public AbdPalpationController(DiagnosticController diagnosticController, DbRef dbRef)
        {
            _diagnosticController = diagnosticController;
            _dbRef = dbRef;
        }

        // Инициализация панели UI
        public void InitPanel()
        {
            // The reference children of checkup 11497, except 11566, become the checkbox options.
            var checkUpsWithoutPoint = _dbRef.CheckUpsRef.CheckUpsById["11497"].Children
                .Where(checkUpRef => checkUpRef.Id != "11566")
                .ToList();

            // The runtime checkup 11497 is looked up under parent 5787. If either one is absent,
            // no checkboxes are generated, but _window is still set.
            var parent = _diagnosticController.RuntimeData.CheckUps.FirstOrDefault(x => x.Id == "5787");
            var panelCheckUp = parent?.Children.FirstOrDefault(x => x.Id == "11497");

            _window = _diagnosticController.View.InstrumentPalpation;

            if (panelCheckUp != null)
            {
                _window.GenerateCheckboxes_rightWindow(checkUpsWithoutPoint, panelCheckUp);
            }
        }

        // Регистрация несохраненных действий
        public void RegisterUnsavedActions()
        {
            AddToDiseaseHistoryNewUI();
            _diagnosticController.checkTableController.RegisterTriggerInvokeNoBlackout("11497", 
                false);
        }

        // Добавление записей в историю болезни для нового UI
        public void AddToDiseaseHistoryNewUI()
        {
            foreach (var (key, value) in _window.PassedAnswersRightWindow)
            {
                var answers = value;
                var checkUpRefKey = key.Id;

                // TryAdd only creates a list for a new id. Clear and AddRange then overwrite it
                // with the current answers, so an existing id ends up with exactly the new answers
                // and nothing is appended.
                PassedAnswers.TryAdd(checkUpRefKey, answers.ToList());
                PassedAnswers[checkUpRefKey].Clear();
                PassedAnswers[checkUpRefKey].AddRange(answers);
            }

            Supyrb.Signals.Get<MainMenuToggleVisibilitySignal>().Dispatch(false);
        }

        // Очистка данных
        public void Clean()
        {
            PassedAnswers.Clear();
        }
    }
}
