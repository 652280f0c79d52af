using Cysharp.Threading.Tasks;
using UnityEngine;
using Zenject;
using Core.Bluetooth;
using Core.Bluetooth.Common;
using Core.Bluetooth.Configs;
using Core.Common;
using Core.Loading;
using Core.Signals;
using Core.Saving;
using Statistics;
using Core.Languages;
using Supyrb;
using Core.CasePlayer;

namespace Core.ScenarioSelector
{
    /// <summary>
    /// Disabled is zero, so a default-initialised status hides the mannequin option.
    /// </summary>
    public enum MannequinToggleStatus
    {
        Disabled = 0,
        EnabledToggle,
        EnabledWarning,
    }
}
