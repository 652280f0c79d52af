namespace Core.Bluetooth.CodeBase.Models.MainDataModels
{
    /// <summary>
    /// Working state the manikin is switched to: Off when no case uses it, Compressions and
    /// Ventilations while a CPR cycle is being recorded.
    /// </summary>
    public enum MannequinState
    {
        Off = 0,
        Idle,
        Compressions,
        Ventilations
    }
}
