namespace Core.Diagnostic.InteractableAssets
{
    /// <summary>
    /// The stethoscope: taken in hand when its instrument is chosen.
    /// </summary>
    public class Stethoscope : Carriable
    {
    }
}
