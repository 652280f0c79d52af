using Cysharp.Threading.Tasks;

namespace Core.Common
{
    /// <summary>
    /// A menu module that launches content (scenarios, lessons, flash cards). The one that
    /// launched last is kept, so others can ask whether content is loading or running and stop it.
    /// </summary>
    public interface ISelectorController
    {
        static ISelectorController LastActiveController { get; set; }

        bool IsRunning();
        bool IsLoading();
        UniTask Interrupt();
    }
}
