namespace Core.Diagnostic.InteractableAssets
{
    /// <summary>
    /// The sink where the doctor washes hands.
    /// </summary>
    public class Sink : ControllerDependent
    {
    }
}
