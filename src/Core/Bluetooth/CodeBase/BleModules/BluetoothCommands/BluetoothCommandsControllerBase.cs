/*
 * Holds the connection state shared by all platform links. Subclasses supply ConnectDevice,
 * SendToDevice and DisconnectDevice, and call Receive for each notification. Connect moves the
 * state to Connecting, then to Connected or Failed; cancellation returns it to Disconnected.
 * OnStateChanged fires only on an actual change.
 */
using System;
using System.Threading;
using Core.Bluetooth.Common;
using Core.Common;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.Bluetooth.CodeBase.BleModules.BluetoothCommands
{
    /// <summary>
    /// What every platform link shares: the state, the events and the rule that nothing is sent
    /// while disconnected. A platform supplies the radio part.
    /// </summary>
    public abstract class BluetoothCommandsControllerBase : MonoBehaviour, IBluetoothCommandsController
    {
        public BleConnectionState State { get; private set; }
        public event Action<BleConnectionState> OnStateChanged;
        public event Action<string> OnMessageReceived;

        protected string DeviceName { get; private set; }

        public async UniTask<Res> Connect(string deviceName, string serviceUuid, CancellationToken cancellationToken)
        {
            // A repeated Connect while connected succeeds at once, without contacting the device.
            if (State == BleConnectionState.Connected) return Res.Ok();

            DeviceName = deviceName;
            SetState(BleConnectionState.Connecting);
            Res res;
            try
            {
                res = await ConnectDevice(deviceName, serviceUuid, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // Cancellation resets the state to Disconnected and rethrows, so the caller sees
                // the exception instead of a failed result.
                SetState(BleConnectionState.Disconnected);
                throw;
            }

            // A failed result leaves State at Failed, and Send then refuses as well.
            SetState(res.IsOk() ? BleConnectionState.Connected : BleConnectionState.Failed);
            return res;
        }

        public UniTask<Res> Send(string command, CancellationToken cancellationToken = default)
        {
            // Any state other than Connected gives an error result without reaching the device.
            if (State != BleConnectionState.Connected) return UniTask.FromResult(Res.Err("Manikin is not connected"));
            return SendToDevice(command, cancellationToken);
        }

        public void Disconnect()
        {
            // From Failed or Connecting, DisconnectDevice is still called.
            if (State == BleConnectionState.Disconnected) return;
            DisconnectDevice();
            SetState(BleConnectionState.Disconnected);
        }

        protected abstract UniTask<Res> ConnectDevice(string deviceName, string serviceUuid, CancellationToken cancellationToken);
        protected abstract UniTask<Res> SendToDevice(string command, CancellationToken cancellationToken);
        protected abstract void DisconnectDevice();

        /// <summary>A notification from the device, handed on to the listeners.</summary>
        protected void Receive(string message)
        {
            // Notifications arriving while not Connected, or empty ones, are dropped.
            if (State == BleConnectionState.Connected && !string.IsNullOrEmpty(message)) OnMessageReceived?.Invoke(message);
        }

        protected void SetState(BleConnectionState state)
        {
            // No event is raised when the state is unchanged.
            if (State == state) return;
            State = state;
            OnStateChanged?.Invoke(state);
        }

        /// <summary>
        /// Destroying the component closes the link through Disconnect.
        /// </summary>
        protected virtual void OnDestroy() => Disconnect();
    }
}
