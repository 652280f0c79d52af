/*
 * Describes one file to fetch: its remote path, a local path under the DB directory, a
 * cancellation token and two opt-in flags.
 */
using System.Threading;
using Core.Common;

namespace Core.Books.V2.Source {
    public class FileLoadRequest : ILoadRequest {
        private readonly string _remotePath;
        private readonly CancellationToken _token;

        private readonly string _localPath;
        private          bool   _encryptLocally;
        private          bool   _frozen;

        public FileLoadRequest(string remotePath, CancellationToken token = default) {
            _remotePath = remotePath;
            _token      = token;
            // The DB directory prefix and the remote path are joined with no separator, so the
            // remote folder layout is mirrored locally.
            _localPath  = DirectoryPath.DB + remotePath;
        }

        /// <summary>
        /// Returns this so the flags can be chained after construction; both flags start false and
        /// nothing clears them.
        /// </summary>
        public FileLoadRequest SetEncryption() {
            _encryptLocally = true;
            return this;
        }

        public FileLoadRequest SetFrozen() {
            _frozen = true;
            return this;
        }

        public string LocalPath() {
            return _localPath;
        }

        public string RemotePath() {
            return _remotePath;
        }

        public bool EncryptLocally() {
            return _encryptLocally;
        }

        public bool Frozen() {
            return _frozen;
        }

        public CancellationToken CancellationToken() {
            return _token;
        }
    }
}
