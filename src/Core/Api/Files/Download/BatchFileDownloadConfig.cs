using System.Threading;
using Core.Common;
using Cysharp.Threading.Tasks;
using UnityEngine.Networking;

namespace Core.Api.Files.Download
{
    /// <summary>
    /// One file of a batch download: where it comes from and where it is kept. The downloader saves the
    /// response to the temp path, backs up the current file and then moves the temp file into place.
    /// </summary>
    public abstract class BatchFileDownloadConfig
    {
        public readonly string Url;
        public readonly string LocalPath;

        public string LocalTempPath => LocalPath + ".tmp";
        public string LocalBackupPath => LocalPath + ".bck";

        protected BatchFileDownloadConfig(string url, string localPath)
        {
            Url = url;
            LocalPath = localPath.Replace("\\", "/");
        }

        public abstract UniTask<Res> SaveAsTemp(DownloadHandler downloadHandler, CancellationToken cancellationToken);
    }
}
