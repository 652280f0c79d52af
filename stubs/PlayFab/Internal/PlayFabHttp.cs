// Stands in for the PlayFab SDK's plain HTTP helper: a plain stand-in written from this program's callers.
// It fetches and stores bytes at a URL (file:// for the local backend's entity files, or http(s)) and
// answers through its callbacks on the main thread in the player loop.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace PlayFab.Internal
{
    public static class PlayFabHttp
    {
        private static readonly HttpClient Client = new HttpClient();

        public static void SimpleGetCall(string fullUrl, Action<byte[]> successCallback, Action<string> errorCallback)
        {
            Run(async uri =>
            {
                if (uri.IsFile)
                    return await File.ReadAllBytesAsync(uri.LocalPath);
                using var response = await Client.GetAsync(uri);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsByteArrayAsync();
            }, fullUrl, successCallback, errorCallback);
        }

        public static void SimplePutCall(string fullUrl, byte[] payload, Action<byte[]> successCallback,
            Action<string> errorCallback)
        {
            Run(async uri =>
            {
                if (uri.IsFile)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(uri.LocalPath));
                    await File.WriteAllBytesAsync(uri.LocalPath, payload ?? Array.Empty<byte>());
                    return Array.Empty<byte>();
                }
                using var response = await Client.PutAsync(uri, new ByteArrayContent(payload ?? Array.Empty<byte>()));
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsByteArrayAsync();
            }, fullUrl, successCallback, errorCallback);
        }

        private static void Run(Func<Uri, Task<byte[]>> call, string url, Action<byte[]> success, Action<string> error)
        {
            Task.Run(async () =>
            {
                try
                {
                    var bytes = await call(new Uri(url));
                    LocalBackend.Post(() => success?.Invoke(bytes));
                }
                catch (Exception e)
                {
                    LocalBackend.Post(() => error?.Invoke(e.Message));
                }
            });
        }
    }
}
