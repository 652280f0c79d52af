/*
 * Plays the timeline once while reporting each frame's time, then holds the last frame until the
 * speaker finishes and signals that the animation is done; Clean cancels both the loop and the
 * wait.
 */
using System.Threading;
using Core.SpeechKit;
using Cysharp.Threading.Tasks;

namespace Core.ControlInstructions {

    public class DefaultControlInstruction : ControlInstruction {
        public DefaultControlInstruction(
            IControllableByInstruction controllable,
            Speaker speaker
            ) : base(controllable) {
            _speaker = speaker;
        }

        private CancellationTokenSource _cts;

        private Speaker _speaker;

        public override async UniTask Play() {
            _cts?.Cancel();
            _cts = new CancellationTokenSource();

            // Without a director, Play returns at once and OnAnimationFinished is never called.
            if (Playable != null) {
                Playable.Play();

                while (CanPlayAnimation) {
                    if (IsAnimationEnded) {
                        // Pausing and pinning the time to the end keeps the final frame shown
                        // while speech goes on; OnAnimationFinished is then started without being
                        // awaited.
                        Playable.Pause();
                        SetTime((float) Controllable.GetAnimationEndTime(), true);
                        await _speaker.WaitSpeaking(_cts.Token);
                        Controllable.OnAnimationFinished().Forget();
                        return;
                    }

                    Controllable?.OnAnimationTick((float) Playable.time);

                    await UniTask.Yield(_cts.Token);
                }
            }
        }

        public override void Clean() {
            _cts?.Cancel();
        }
    }
}
