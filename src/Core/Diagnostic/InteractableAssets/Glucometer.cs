namespace Core.Diagnostic.InteractableAssets
{
    /// <summary>
    /// The glucometer: taken in hand when its instrument is chosen.
    /// </summary>
    public class Glucometer : Carriable
    {
    }
}
