/*
 * Contract for asynchronously deciding whether a download of a given size may go ahead, and for
 * toggling a loading display.
 */
using Cysharp.Threading.Tasks;

namespace Core.DownloadConfirmer
{
    public interface IDownloadConfirmer
    {
        UniTask<bool> Confirm(long downloadSize);
        void ShowLoadingToggle(bool show);
    }
}
