/*
 * Contract for a blackout whose show call yields BlackoutSignals holding operation and hide flags.
 */
using Cysharp.Threading.Tasks;

namespace Core.Blackout
{
    public interface IBlackout
    {
        bool IsBlackInProgress();
        void Reset();
        UniTask<BlackoutSignals> ShowAndGetHideTask(float showDelay = 0, float hideDelay = 0);
    }
}
