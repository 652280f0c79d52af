/*
 * Base for configs whose download is saved as raw bytes: SaveAsTemp writes the handler's data
 * unchanged to LocalTempPath, and the downloader then moves that file to its final path.
 */
using System.Threading;
using Core.Common;
using Cysharp.Threading.Tasks;
using UnityEngine.Networking;

namespace Core.Api.Files.Download
{
    public abstract class BinaryBatchFileDownloadConfig : BatchFileDownloadConfig
    {
        protected BinaryBatchFileDownloadConfig(string url, string localPath)
            : base(url, localPath)
        {
        }

        public override UniTask<Res> SaveAsTemp(DownloadHandler downloadHandler, CancellationToken cancellationToken)
        {
            return MightyFileHandler.WriteBytesFileAsync(LocalTempPath, downloadHandler.data, cancellationToken);
        }
    }
}
