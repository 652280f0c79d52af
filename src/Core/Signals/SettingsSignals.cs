/*
 * Settings-related signals for cache clearing, mode switches, units, resolution options, language,
 * right-to-left text and touch sensitivity. Each carries at most two payload values.
 */
using Supyrb;
using UnityEngine;

namespace Core.Signals
{
    public class ClearCacheSignal : Signal { }

    public class DevModeChangedSignal : Signal<bool> { }

    public class DiagnosesModeChangedSignal : Signal<bool> { }
    
    public class UnitTypeChangedSignal : Signal { }

    /// <summary>
    /// The second flag is a nullable bool, so a dispatch can leave it unset with null.
    /// </summary>
    public class SetupResolutionOptionsSignal : Signal<bool, bool?> { }

    public class RefillLanguageDropdownSignal : Signal { }
    
    public class RestartAppBecauseOfLanguageSignal : Signal { }
    
    public class RtlToggleSignal : Signal<bool> { }
    
    public class RtlRefreshTextSignal : Signal<Transform> { }
    
    public class SetTouchProcessorSensSignal : Signal<float> {}
}
