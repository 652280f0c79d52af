/*
 * Contract for objects an instruction drives: the instruction reads their director and end time,
 * checks whether playing may go on, and reports ticks and completion.
 */
using Cysharp.Threading.Tasks;
using UnityEngine.Playables;

namespace Core.ControlInstructions {
    public interface IControllableByInstruction {
        PlayableDirector GetPlayable();
        UniTask OnAnimationFinished();
        double GetAnimationEndTime();
        bool CanPlayAnimation();
        void CreateCycleButton(string actionButtonName, string stopButtonName, System.Action onActionPressed, System.Action onStopPressed);
        void OnAnimationTick(float time);
    }
}
