/*
 * Approves every download at once, whatever its size, and ignores requests to show or hide
 * loading.
 */
using Cysharp.Threading.Tasks;

namespace Core.DownloadConfirmer
{
    public class AlwaysAllowDownloadConfirmer : IDownloadConfirmer
    {
        public UniTask<bool> Confirm(long downloadSize)
        {
            // The result is already completed, so awaiting callers continue without delay.
            return UniTask.FromResult(true);
        }

        public void ShowLoadingToggle(bool show)
        {
        }
    }
}
