/*
 * Plays a timeline and, once it reaches the end, keeps looping a section while the speaker is
 * still talking; it finishes only after speech has stopped. Build parses the loop start from the
 * parameters. Play picks either a forward-only loop or a back-and-forth loop, and Clean cancels
 * whichever is running through the shared token source.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Core.SpeechKit;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Core.ControlInstructions {

    // CV(R)
    public class CycleVoiceControlInstruction : ControlInstruction {
        protected CycleVoiceControlInstruction(
            IControllableByInstruction controllable,
            float cycleStartTime,
            Speaker speaker,
            bool reverse
        ) : base(controllable) {
            _cycleStartTime = cycleStartTime;
            _reverse = reverse;
            _speaker = speaker;
        }

        private CancellationTokenSource _cts;
        private readonly float _cycleStartTime;
        private readonly bool _reverse;
        private readonly Speaker _speaker;

        public static CycleVoiceControlInstruction Build(IControllableByInstruction controllable,
            List<string> parameters, Speaker speaker, bool reverse = false) {
            // parameters[1] holds the loop start, parsed with invariant culture so "2.5" reads the
            // same in any locale; on failure Build returns null, which callers must check.
            var cycleStartTimeRaw = parameters[1];
            if (!float.TryParse(cycleStartTimeRaw, NumberStyles.Any, CultureInfo.InvariantCulture,
                    out var cycleStartTime)) {
                Debug.LogError("CV(R) | 'cycle start time' parameter error");
                return null;
            }

            return new CycleVoiceControlInstruction(controllable, cycleStartTime, speaker, reverse);
        }

        public override async UniTask Play() {
            // Cancelling first stops any earlier Play of this instance before the new run starts.
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            if (_reverse) {
                await PlayWithReverse(_cts.Token);
            }
            else {
                await PlayDefault(_cts.Token);
            }
        }

        public override void Clean() {
            _cts?.Cancel();
        }

        /// <summary>
        /// Forwards the timeline time each frame until the end is first reached, then reports the
        /// end time once and stops forwarding ticks. Each later end jumps back to _cycleStartTime,
        /// so with start 2 and end 5 the 2 to 5 section repeats. The loop ends with
        /// EndAnimation(true) at the first end reached after the speaker falls silent.
        /// </summary>
        private async UniTask PlayDefault(CancellationToken cancellationToken) {
            var cycling = false;

            Playable.Play();

            while (CanPlayAnimation) {
                if (IsAnimationEnded) {
                    if (!cycling) {
                        Controllable.OnAnimationTick((float) Controllable.GetAnimationEndTime());
                        cycling = true;
                    }

                    if (!_speaker.IsSpeaking) {
                        EndAnimation(true);
                        return;
                    }

                    SetTime(_cycleStartTime, false);
                    await UniTask.Yield(cancellationToken);
                }

                if (!cycling) {
                    Controllable.OnAnimationTick((float) Playable.time);
                }

                await UniTask.Yield(cancellationToken);
            }
        }

        /// <summary>
        /// The direction flips at each boundary, and the run ends only at a boundary reached while
        /// going forward with the speaker silent. If speech stops during a reverse pass, a full
        /// forward pass still follows.
        /// </summary>
        private async UniTask PlayWithReverse(CancellationToken cancellationToken) {
            var cyclingFlag = false;
            var goingReverse = false;
            while (CanPlayAnimation) {
                if (IsOutOfCycleTime(goingReverse, _cycleStartTime)) {
                    if (!cyclingFlag) {
                        Controllable.OnAnimationTick((float) Controllable.GetAnimationEndTime());
                        cyclingFlag = true;
                    }

                    if (!goingReverse && !_speaker.IsSpeaking) {
                        EndAnimation(true);
                        return;
                    }

                    goingReverse = !goingReverse;

                    await UniTask.Yield(cancellationToken);
                }

                TickTime(!cyclingFlag, goingReverse);

                await UniTask.Yield(cancellationToken);
            }
        }
    }
}
