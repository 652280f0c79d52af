namespace Core.Bluetooth.CodeBase.BleModules.BluetoothCommands.Controllers
{
    /// <summary>
    /// Device stand-in for the Windows Bluetooth LE link: this machine has no Windows Bluetooth stack, so
    /// the manikin without a radio stands in for it; whoever does the device's part pushes its readings
    /// (MockBluetoothController.Simulate).
    /// </summary>
    public class WinBluetoothController : MockBluetoothController
    {
    }
}
