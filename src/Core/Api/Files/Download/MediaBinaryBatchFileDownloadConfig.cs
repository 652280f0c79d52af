/*
 * Binary config for media files that can keep the remote path and last-modified value of an update
 * entry.
 */
namespace Core.Api.Files.Download
{
    public sealed class MediaBinaryBatchFileDownloadConfig : BinaryBatchFileDownloadConfig
    {
        public readonly string LastModifiedOnRemote;
        public readonly string RemotePath;

        public MediaBinaryBatchFileDownloadConfig(FileUpdateConfig updateConfig, string url, string lastModifiedOnRemote)
            : base(url, updateConfig.LocalPath)
        {
            LastModifiedOnRemote = lastModifiedOnRemote;
            RemotePath = updateConfig.RemotePath;
        }

        /// <summary>
        /// Used for downloads with no update entry, so both remote fields stay null. Parameters
        /// come as localPath then url, the reverse of the base constructor.
        /// </summary>
        public MediaBinaryBatchFileDownloadConfig(string localPath, string url)
            : base(url, localPath)
        {
            LastModifiedOnRemote = null;
            RemotePath = null;
        }
    }
}
