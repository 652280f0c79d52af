namespace Core.Bluetooth.Common
{
    /// <summary>Where the link to the manikin stands.</summary>
    public enum BleConnectionState
    {
        Disconnected = 0,
        Connecting,
        Connected,
        Failed
    }
}
