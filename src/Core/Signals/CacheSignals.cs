using Supyrb;

namespace Core.Signals
{
    /// <summary>
    /// Carries the new PlayFab id as a string.
    /// </summary>
    public class PlayfabIdChangedSignal : Signal<string> { }

    public class CacheResetRequestSignal : Signal { }
    
    /// <summary>
    /// Validation progress is reported through the Began and Finish signals that follow.
    /// </summary>
    public class CacheValidationRequestSignal : Signal
    {
        /// <summary>The caller's name is not passed on; listeners get a plain dispatch.</summary>
        public void Dispatch(string caller) => Dispatch();
    }

    public class CacheValidationBeganSignal : Signal { }
    
    public class CacheValidationFinishSignal : Signal { }

    public class NewCaseCachedSignal : Signal<bool> { }
}
