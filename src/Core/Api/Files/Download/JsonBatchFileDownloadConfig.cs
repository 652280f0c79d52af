/*
 * Config for JSON files that carries the update entry's remote path, encryption flag and remote
 * last-modified value. It writes the body to the temp path either as text or encrypted.
 */
using System.Threading;
using Core.Common;
using Cysharp.Threading.Tasks;
using UnityEngine.Networking;

namespace Core.Api.Files.Download
{
    public class JsonBatchFileDownloadConfig : BatchFileDownloadConfig
    {
        public readonly string RemotePath;
        public readonly bool EncryptLocally;
        public readonly string LastModifiedOnRemote;

        /// <summary>
        /// LocalPath and RemotePath come from the update config, while the URL and last-modified
        /// value are passed in separately.
        /// </summary>
        public JsonBatchFileDownloadConfig(JsonFileUpdateConfig fileUpdateConfig, string url, string lastModifiedOnRemote)
            : base(url, fileUpdateConfig.LocalPath)
        {
            RemotePath = fileUpdateConfig.RemotePath;
            EncryptLocally = fileUpdateConfig.EncryptLocally;
            LastModifiedOnRemote = lastModifiedOnRemote;
        }

        public override async UniTask<Res> SaveAsTemp(DownloadHandler downloadHandler, CancellationToken cancellationToken)
        {
            string jsonString = downloadHandler.text;
            // Without encryption the text is written as is; otherwise Decipher turns it into
            // bytes, which are written instead.
            if (!EncryptLocally)
                return await MightyFileHandler.WriteTextFileAsync(LocalTempPath, jsonString, cancellationToken);
            
            var bytes = Decipher.EncryptStringToBytes_Des(jsonString);
            return await MightyFileHandler.WriteBytesFileAsync(LocalTempPath, bytes, cancellationToken);
        }
    }
}
