namespace Core.Diagnostic.InteractableAssets
{
    /// <summary>
    /// The otoscope: taken in hand when its instrument is chosen.
    /// </summary>
    public class Otoscope : Carriable
    {
    }
}
