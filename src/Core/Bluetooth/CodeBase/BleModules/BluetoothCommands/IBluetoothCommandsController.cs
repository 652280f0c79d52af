using System;
using System.Threading;
using Core.Bluetooth.Common;
using Core.Common;
using Cysharp.Threading.Tasks;

namespace Core.Bluetooth.CodeBase.BleModules.BluetoothCommands
{
    /// <summary>
    /// The platform's Bluetooth LE link to the manikin: connect to a device by name, send it
    /// commands, receive its notifications (one text message each).
    /// </summary>
    public interface IBluetoothCommandsController
    {
        BleConnectionState State { get; }
        event Action<BleConnectionState> OnStateChanged;
        event Action<string> OnMessageReceived;

        UniTask<Res> Connect(string deviceName, string serviceUuid, CancellationToken cancellationToken);
        UniTask<Res> Send(string command, CancellationToken cancellationToken = default);
        void Disconnect();
    }
}
