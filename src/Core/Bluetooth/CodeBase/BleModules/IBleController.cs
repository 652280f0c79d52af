using System;
using System.Collections.Generic;
using Core.Bluetooth.CodeBase.Managers;
using Core.Bluetooth.CodeBase.Models.BraydenModels.Cycle;
using Core.Bluetooth.CodeBase.Models.MainDataModels;
using Core.Bluetooth.CodeBase.Models.MonitorDataModels;
using Cysharp.Threading.Tasks;

namespace Core.Bluetooth.CodeBase.BleModules
{
    /// <summary>The CPR manikin: connect, switch its state, record CPR cycles for the report.</summary>
    public interface IBleController
    {
        SettingsManager SettingsManager { get; }
        bool IsConnected { get; }
        bool IsMonitorActive { get; }
        event Action<MonitorData> OnMonitorDataChanged;

        /// <summary>Connects if needed; onReady runs only once the manikin is connected.</summary>
        void Initialize(Action onReady);
        void ResetData();
        UniTask SetMannequinState(MannequinState state);

        /// <summary>
        /// Records cyclesCount cycles; each finished cycle goes to onCyclesRecorded, and onFinished
        /// runs after the last one.
        /// </summary>
        UniTask ActivateBraydenMonitor(int cyclesCount, Action onFinished, Action<List<BraydenCycle>> onCyclesRecorded);
        void DeactivateBraydenMonitor();

        /// <summary>Builds the cycle pictures that the printable report embeds.</summary>
        UniTask CaptureCycleScreens(List<BraydenCycle> cycles);
    }
}
