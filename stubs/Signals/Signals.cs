// Stands in for Supyrb Signals' static registry: a plain stand-in written from this program's
// callers. Each signal type has one instance, created on first use.
using System;
using System.Collections.Generic;

namespace Supyrb
{
    public static class Signals
    {
        private static readonly Dictionary<Type, ISignal> Instances = new Dictionary<Type, ISignal>();

        public static T Get<T>() where T : ISignal, new()
        {
            return (T)Get(typeof(T));
        }

        public static void Get<T>(out T signal) where T : ISignal, new()
        {
            signal = Get<T>();
        }

        public static ISignal Get(Type signalType)
        {
            lock (Instances)
            {
                if (!Instances.TryGetValue(signalType, out var signal))
                {
                    signal = (ISignal)Activator.CreateInstance(signalType, true);
                    Instances.Add(signalType, signal);
                }
                return signal;
            }
        }
    }
}
