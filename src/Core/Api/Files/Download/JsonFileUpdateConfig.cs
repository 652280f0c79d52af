/*
 * Extends the file update config with a local-encryption flag, on by default, and an optional id.
 * Instances are built only through two factories that derive the local path from the remote one.
 */
using Core.Common;
using JetBrains.Annotations;

namespace Core.Api.Files.Download {
    public sealed class JsonFileUpdateConfig : FileUpdateConfig {
        public bool EncryptLocally { get; private set; } = true;
        [CanBeNull] public readonly string Id;

        private JsonFileUpdateConfig(string remotePath, string localPath, string id) : base(remotePath, localPath) =>
            Id = id;

        /// <summary>
        /// Returns the same instance, so it can be chained after a factory call.
        /// </summary>
        public JsonFileUpdateConfig SetEncryption(bool encryptLocally) {
            EncryptLocally = encryptLocally;
            return this;
        }

        /// <summary>
        /// Plain string concatenation: localDirectory must end with a separator, e.g. remote
        /// "a/b/c.json" with "cache/" gives "cache/c.json".
        /// </summary>
        public static JsonFileUpdateConfig ForGs(string remotePath, string localDirectory, string id = null) =>
            new
            JsonFileUpdateConfig(remotePath, localDirectory + System.IO.Path.GetFileName(remotePath), id);

        /// <summary>
        /// The whole remote path, including its subfolders, is appended to the database directory.
        /// </summary>
        public static JsonFileUpdateConfig ForDb(string remoteFilePath, string id = null) =>
            new JsonFileUpdateConfig(remoteFilePath, DirectoryPath.DB + remoteFilePath, id);
    }
}
