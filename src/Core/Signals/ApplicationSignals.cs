/*
 * Declares Supyrb signal types for application start-up, load and update events. AppUpdateSignal
 * also has static helpers that fetch its shared instance and dispatch it in one call.
 */
using Supyrb;
using UnityEngine;

namespace Core.Signals
{
    public class SetControlBoxSignal : Signal<bool> { }
    
    public class ApplicationInitializedSignal : Signal { }
    
    public class ApplicationLoadedSignal : Signal { }
    
    public class AppUpdateSignal : Signal
    {
        public static AppUpdateSignal Get() => Supyrb.Signals.Get<AppUpdateSignal>();
        public static void Send() => Get().Dispatch();
    }
    
    public class AssetInitializedSignal : Signal<int, GameObject> { }
}
