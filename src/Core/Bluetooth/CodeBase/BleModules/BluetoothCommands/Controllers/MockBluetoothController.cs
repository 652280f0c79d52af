using System.Collections.Generic;
using System.Threading;
using Core.Common;
using Cysharp.Threading.Tasks;

namespace Core.Bluetooth.CodeBase.BleModules.BluetoothCommands.Controllers
{
    /// <summary>
    /// A manikin without a radio: it always connects, keeps the commands it is sent, and passes on
    /// the readings pushed into it with Simulate (e.g. "C:52;110;1", "B:500;1.0").
    /// </summary>
    public class MockBluetoothController : BluetoothCommandsControllerBase
    {
        private readonly List<string> _sentCommands = new List<string>();

        public IReadOnlyList<string> SentCommands => _sentCommands;

        public void Simulate(string message) => Receive(message);

        protected override UniTask<Res> ConnectDevice(string deviceName, string serviceUuid, CancellationToken cancellationToken) =>
            UniTask.FromResult(Res.Ok());

        protected override UniTask<Res> SendToDevice(string command, CancellationToken cancellationToken)
        {
            _sentCommands.Add(command);
            return UniTask.FromResult(Res.Ok());
        }

        protected override void DisconnectDevice() => _sentCommands.Clear();
    }
}
