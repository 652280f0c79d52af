using System;
using Supyrb;

namespace Core.Signals
{
    public class ConnectionSignal : Signal<bool> { }
    
    /// <summary>
    /// The string names the source of the exception, which travels alongside it.
    /// </summary>
    public class ExceptionInNetworkModulesSignal : Signal<string, Exception>
    {
        /// <summary>The failing method is reported as part of the source, "Source.Method".</summary>
        public void Dispatch(string source, Exception exception, string method) => Dispatch($"{source}.{method}", exception);
    }
}
