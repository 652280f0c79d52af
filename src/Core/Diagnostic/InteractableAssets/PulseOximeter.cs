namespace Core.Diagnostic.InteractableAssets
{
    /// <summary>
    /// The pulse oximeter: taken in hand when its instrument is chosen.
    /// </summary>
    public class PulseOximeter : Carriable
    {
    }
}
