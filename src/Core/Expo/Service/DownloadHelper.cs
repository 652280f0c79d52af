/*
 * Fetches a URL into the expo media directory under the URL's file name and returns the local
 * path. If a file with that name already exists, it is returned without a request. A failed
 * request returns the request error, and a failed write deletes the partial file and rethrows.
 */
using System.IO;
using System.Threading;
using Core.Common;
using Cysharp.Threading.Tasks;
using UnityEngine.Networking;

namespace Core.Expo.Service
{
  public static class DownloadHelper
  {
    public static async UniTask<Res<string>> Download(string url, CancellationToken cancellationToken)
    {
      // Two URLs that end in the same file name map to the same local file.
      var localPath = Path.Combine(DirectoryPath.ExpoMedia, Path.GetFileName(url));

      // An existing file is returned without checking its content, so a stale file stays in
      // use.
      if (File.Exists(localPath))
        return Res<string>.Ok(localPath);

      using var www = UnityWebRequest.Get(url);
      www.downloadHandler = new DownloadHandlerBuffer();

      // A cancelled token makes this await throw rather than return an error result.
      var op = await www.SendWebRequest().ToUniTask(cancellationToken: cancellationToken);
      if (op.result != UnityWebRequest.Result.Success)
        return Res<string>.Err(www.error);

      try
      {
        await File.WriteAllBytesAsync(localPath, www.downloadHandler.data, cancellationToken);
      }
      catch
      {
        File.Delete(localPath);
        throw;
      }

      return Res<string>.Ok(localPath);
    }
  }
}
