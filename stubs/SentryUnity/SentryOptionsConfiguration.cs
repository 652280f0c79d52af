// Stands in for Sentry's Unity options-configuration asset: a plain stand-in written from this
// program's callers. A subclass adjusts the options before the SDK starts.
using UnityEngine;

namespace Sentry.Unity
{
    public abstract class SentryOptionsConfiguration : ScriptableObject
    {
        public abstract void Configure(SentryUnityOptions options);
    }
}
