using Core.UI.MessageHint;

namespace Core.Diagnostic.ScenarioUI.Components.PanelMessageHint
{
    /// <summary>
    /// The subtitle panel of the diagnostic scenario: the shared message hint panel, bound to its
    /// DiagnosticController, with a skip that can also reset the panel outright.
    /// </summary>
    public class MessageHintControllerDiagnostic : MessageHintController
    {
        public DiagnosticController Controller { get; private set; }

        public void SetController(DiagnosticController diagnosticController)
        {
            Controller = diagnosticController;
        }

        /// <summary>
        /// Stops the current line and hides the panel; with resetPanel the text and any running
        /// scroll are cleared as well.
        /// </summary>
        public void SkipCurrentAction(bool resetPanel)
        {
            SkipCurrentAction();
            if (resetPanel)
            {
                ResetPanelStatus();
            }
        }
    }
}
