/*
 * Holds the remote and local path pair for one file update, derives a sibling backup path by
 * appending ".bck" to the local path, and carries a frozen flag that callers can change after
 * construction.
 */
namespace Core.Api.Files.Download {
    public class FileUpdateConfig {
        public readonly string RemotePath;
        public readonly string LocalPath;

        public string LocalBackupPath => LocalPath + ".bck";

        public bool BackupAvailable() {
            try {
                return System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(LocalBackupPath)) &&
                       System.IO.File.Exists(LocalBackupPath);
            } catch {
                // Any exception from the path checks, such as a malformed path, is reported as no
                // backup.
                return false;
            }
        }

        public bool Frozen { get; private set; }

        public FileUpdateConfig(string remotePath, string localPath) {
            RemotePath = remotePath;
            // Backslashes become forward slashes, so LocalPath and LocalBackupPath always use one
            // separator style.
            LocalPath = localPath.Replace("\\", "/");
        }

        public void SetFrozen(bool frozen) {
            Frozen = frozen;
        }
    }
}
