namespace Core.Diagnostic.InteractableAssets
{
    /// <summary>
    /// The infrared thermometer: taken in hand when its instrument is chosen.
    /// </summary>
    public class InfraredThermometer : Carriable
    {
    }
}
