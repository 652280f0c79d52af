// Stands in for Sentry's Unity options: a plain stand-in written from this program's callers,
// built on the real Sentry package's SentryOptions.
namespace Sentry.Unity
{
    public class SentryUnityOptions : SentryOptions
    {
    }
}
