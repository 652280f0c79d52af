namespace Core.Diagnostic.InteractableAssets
{
    /// <summary>
    /// The flashlight (visual inspection): taken in hand when its instrument is chosen.
    /// </summary>
    public class Flashlight : Carriable
    {
    }
}
