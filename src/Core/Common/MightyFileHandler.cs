/*
 * Wrappers over System.IO that turn exceptions into Res values, so callers branch on IsOk or IsErr
 * instead of catching. The async methods do their work at once on the calling thread and return a
 * completed UniTask, checking the token only before they start. Writes go through Write, which
 * creates the folder, fills a sibling ".tmp" file and then moves it over the target.
 * TryOperation5TimesAsync is the one method that waits, retrying any action between frames.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace Core.Common
{
    /// <summary>
    /// File reads and writes that report failures as Res instead of throwing. Writes create the
    /// folder and replace the file through a temporary one, so a failed write leaves the old file.
    /// Cancellation still throws OperationCanceledException.
    /// </summary>
    public static class MightyFileHandler
    {
        /// <summary>
        /// With five attempts and a delay only between them, a failing operation waits four times,
        /// about 400 ms in all.
        /// </summary>
        private const int Attempts = 5;
        private const int RetryDelayMs = 100;

        public static Res<byte[]> ReadBytesFile(string path)
        {
            try
            {
                return Res<byte[]>.Ok(File.ReadAllBytes(path));
            }
            catch (Exception e)
            {
                return Res<byte[]>.Err(e);
            }
        }

        public static UniTask<Res<byte[]>> ReadBytesFileAsync(string path, CancellationToken cancellationToken = default)
        {
            // The token is checked once, so the read itself cannot be stopped partway.
            cancellationToken.ThrowIfCancellationRequested();
            return UniTask.FromResult(ReadBytesFile(path));
        }

        /// <summary>
        /// Streaming assets are plain files on this platform.
        /// </summary>
        public static UniTask<Res<byte[]>> ReadBytesFileStreamingAssetsAsync(string path, CancellationToken cancellationToken = default) =>
            ReadBytesFileAsync(path, cancellationToken);

        public static UniTask<Res<string>> ReadTextFileAsync(string path, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                return UniTask.FromResult(Res<string>.Ok(File.ReadAllText(path, Encoding.UTF8)));
            }
            catch (Exception e)
            {
                return UniTask.FromResult(Res<string>.Err(e));
            }
        }

        public static UniTask<Res> WriteBytesFileAsync(string path, byte[] bytes, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Null bytes write an empty file rather than failing.
            return UniTask.FromResult(Write(path, temp => File.WriteAllBytes(temp, bytes ?? Array.Empty<byte>())));
        }

        public static UniTask<Res> WriteTextFileAsync(string path, string text, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Writes UTF-8 without a byte order mark, and null text writes an empty file.
            return UniTask.FromResult(Write(path, temp => File.WriteAllText(temp, text ?? string.Empty, new UTF8Encoding(false))));
        }

        public static Res DeleteFile(string path)
        {
            try
            {
                // A missing file counts as deleted and gives Ok.
                if (File.Exists(path)) File.Delete(path);
                return Res.Ok();
            }
            catch (Exception e)
            {
                return e;
            }
        }

        public static Res DeleteDirectory(string path)
        {
            try
            {
                // Deletes recursively, contents included.
                if (Directory.Exists(path)) Directory.Delete(path, true);
                return Res.Ok();
            }
            catch (Exception e)
            {
                return e;
            }
        }

        /// <summary>
        /// Runs a file operation, trying again up to five times in all while it throws (files can
        /// be held briefly by other processes). Gives the last error.
        /// </summary>
        public static async UniTask<Res> TryOperation5TimesAsync(Action operation, CancellationToken cancellationToken = default)
        {
            Exception last = null;
            for (var attempt = 0; attempt < Attempts; attempt++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The filter lets OperationCanceledException out of the loop, so cancellation
                // inside the operation throws instead of being retried.
                try
                {
                    operation();
                    return Res.Ok();
                }
                catch (Exception e) when (e is not OperationCanceledException)
                {
                    last = e;
                }

                // The delay ignores time scale, so a paused game does not stall the retries.
                if (attempt < Attempts - 1) await UniTask.Delay(RetryDelayMs, true, PlayerLoopTiming.Update, cancellationToken);
            }

            return Res.Err(last);
        }

        private static Res Write(string path, Action<string> writeTo)
        {
            // Example: data/a.json is first written as data/a.json.tmp.
            var temp = path + ".tmp";
            try
            {
                var folder = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
                writeTo(temp);
                // Overwrite is on, so an existing target is replaced in one move, and until then
                // the old file is untouched.
                File.Move(temp, path, true);
                return Res.Ok();
            }
            catch (Exception e)
            {
                try
                {
                    // A partly written temporary file is removed so it does not linger beside the
                    // target.
                    if (File.Exists(temp)) File.Delete(temp);
                }
                catch (IOException)
                {
                    // The temporary file stays; the next write replaces it.
                }

                return e;
            }
        }
    }
}
