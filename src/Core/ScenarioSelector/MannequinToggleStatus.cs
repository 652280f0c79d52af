/*
 * Lists the three ways the mannequin toggle can be shown; Disabled is explicitly zero, so it is
 * the enum's default value.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using Zenject;
using Core.Bluetooth;
using Core.Bluetooth.Common;
using Core.Common;
using Core.Loading;
using Core.Signals;
using Supyrb;

namespace Core.ScenarioSelector
{
    public enum MannequinToggleStatus
    {
        Disabled = 0,
        EnabledToggle,
        EnabledWarning,
    }
}
