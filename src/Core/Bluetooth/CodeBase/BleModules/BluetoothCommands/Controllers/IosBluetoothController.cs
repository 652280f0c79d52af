using System.Threading;
using Core.Common;
using Cysharp.Threading.Tasks;

namespace Core.Bluetooth.CodeBase.BleModules.BluetoothCommands.Controllers
{
    /// <summary>
    /// Device stand-in for the iOS Bluetooth LE link: this machine has no iOS Bluetooth stack, so
    /// no manikin can be found and connecting fails as it does when none is in range.
    /// </summary>
    public class IosBluetoothController : BluetoothCommandsControllerBase
    {
        protected override UniTask<Res> ConnectDevice(string deviceName, string serviceUuid, CancellationToken cancellationToken) =>
            UniTask.FromResult(Res.Err($"No Bluetooth device \"{deviceName}\" found (iOS Bluetooth is not available here)"));

        protected override UniTask<Res> SendToDevice(string command, CancellationToken cancellationToken) =>
            UniTask.FromResult(Res.Err("iOS Bluetooth is not available here"));

        protected override void DisconnectDevice()
        {
            // Nothing was opened, so nothing is closed.
        }
    }
}
