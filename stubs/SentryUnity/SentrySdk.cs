// Stands in for Sentry's Unity SDK entry point: a plain stand-in written from this program's
// callers. It forwards to the real Sentry package's SentrySdk (which does nothing until started).
using System;

namespace Sentry.Unity
{
    public static class SentrySdk
    {
        public static SentryId CaptureMessage(string message, Action<Scope> configureScope, SentryLevel level = SentryLevel.Info)
        {
            return global::Sentry.SentrySdk.CaptureMessage(message, configureScope, level);
        }

        public static void CaptureFeedback(string message, string contactEmail = null, string name = null, string replayId = null,
            string url = null, SentryId? associatedEventId = null, Scope scope = null, SentryHint hint = null)
        {
            global::Sentry.SentrySdk.CaptureFeedback(message, contactEmail, name, replayId, url, associatedEventId, scope, hint);
        }
    }
}
