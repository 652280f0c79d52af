namespace Core.Diagnostic.InteractableAssets
{
    /// <summary>
    /// The blood pressure monitor: taken in hand when its instrument is chosen.
    /// </summary>
    public class Tonometer : Carriable
    {
    }
}
