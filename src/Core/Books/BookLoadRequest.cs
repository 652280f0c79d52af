/*
 * Describes one download: a remote path, a local target path derived from it, an optional request
 * for local encryption and a cancellation token, all returned through the ILoadRequest accessors.
 */
using System.IO;
using System.Threading;

namespace Core.Books
{
    public class BookLoadRequest : ILoadRequest
    {
        private readonly string _remotePath;
        private readonly CancellationToken _token;
        private bool _encryptLocally;
        private readonly string _localPath;

        public BookLoadRequest(string remotePath, string localFolder, CancellationToken token = default)
        {
            _remotePath = remotePath;
            _token = token;
            // The folder is joined to the bare file name with no separator added, so "books/" and
            // "a/b/c.pdf" give "books/c.pdf".
            _localPath = localFolder + Path.GetFileName(remotePath);
        }

        public BookLoadRequest SetEncryption()
        {
            _encryptLocally = true;
            return this;
        }

        public string LocalPath()
        {
            return _localPath;
        }

        public string RemotePath()
        {
            return _remotePath;
        }

        public bool EncryptLocally()
        {
            return _encryptLocally;
        }

        public bool Frozen()
        {
            return false;
        }


        public CancellationToken CancellationToken()
        {
            return _token;
        }
    }
}
