/*
 * Shows scenario hint text on the diagnostic controller's wall hint and scroll hint panel, and
 * makes its assistant follow the player.
 */
using Core.Common;
using Core.UI;

namespace Core.Diagnostic
{
    public class ScenarioHintController
    {
        private readonly DiagnosticController _diagnosticController;

        public ScenarioHintController(DiagnosticController diagnosticController)
        {
            _diagnosticController = diagnosticController;
        }

        public void ShowHint(string hintText)
        {
            // Removes every "+" character; a null hint stays null.
            hintText = hintText?.Replace("+", "");
            var wallHint = _diagnosticController.GetWallHint();
            if (wallHint != null)
            {
                wallHint.ShowHint(hintText);
                wallHint.gameObject.SetActive(true);
            }

            var scrollHint = _diagnosticController.scrollHintController;
            // The panel is opened only for text that passes IsCorrect, but the text is still set
            // when the panel stays closed.
            if (!scrollHint.IsActivePanel && hintText.IsCorrect())
            {
                scrollHint.SetActivePanel(true);
            }

            scrollHint.SetText(hintText);
        }

        public void AssistantFollowPlayer(bool val = false, bool isStraightLook = false)
        {
            var assistant = _diagnosticController.assets.assistantController;
            // Nothing happens when no assistant is present.
            if (assistant == null)
            {
                return;
            }

            assistant.FollowPlayer(val, isStraightLook, null, true);
        }
    }
}
