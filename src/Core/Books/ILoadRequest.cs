/*
 * Describes a load job: local and remote paths, whether to encrypt locally, a frozen flag and a
 * cancellation token.
 */
using System.Threading;

namespace Core.Books
{
    public interface ILoadRequest
    {
        string LocalPath();
        string RemotePath();
        bool EncryptLocally();
        bool Frozen();
        CancellationToken CancellationToken();
    }
}
