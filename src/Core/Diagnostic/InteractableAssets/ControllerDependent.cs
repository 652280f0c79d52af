using UnityEngine;

namespace Core.Diagnostic.InteractableAssets
{
    /// <summary>
    /// A scene object or window of the diagnostic scenario that works with the scenario's
    /// controller; the controller hands itself over through Init.
    /// </summary>
    public abstract class ControllerDependent : MonoBehaviour
    {
        protected DiagnosticController DiagnosticController;

        public virtual void Init(DiagnosticController diagnosticController)
        {
            DiagnosticController = diagnosticController;
        }
    }
}
