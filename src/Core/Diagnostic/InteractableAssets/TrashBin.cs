namespace Core.Diagnostic.InteractableAssets
{
    /// <summary>
    /// The trash bin for used gloves and consumables.
    /// </summary>
    public class TrashBin : ControllerDependent
    {
    }
}
