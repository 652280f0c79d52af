namespace Core.Diagnostic.InteractableAssets
{
    /// <summary>
    /// The weight scale the patient stands on.
    /// </summary>
    public class WeightScale : ControllerDependent
    {
    }
}
