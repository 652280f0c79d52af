namespace Core.Diagnostic.InteractableAssets
{
    /// <summary>
    /// The ophthalmoscope: taken in hand when its instrument is chosen.
    /// </summary>
    public class Ophthalmoscope : Carriable
    {
    }
}
