using System;
using System.Collections.Generic;
using System.Linq;
using Core.SpeechKit;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Playables;

namespace Core.ControlInstructions {

    /// <summary>
    /// Drives the controllable's timeline for one scenario step: plays it, keeps or cycles the end
    /// while the voice speaks, and reports the end. The step's "control" field chooses the kind:
    /// its first parameter is the code (CV, CVR, TP, TPCV, TPCVR, MTP, MTPCV, MTPCVR), the rest
    /// are the kind's own parameters; an empty or unknown code plays the clip once.
    /// </summary>
    public abstract class ControlInstruction {
        /// <summary>Separators between the parameters of the "control" field.</summary>
        private static readonly char[] ParameterSeparators = { ';', '|' };

        protected readonly IControllableByInstruction Controllable;

        protected ControlInstruction(IControllableByInstruction controllable) {
            Controllable = controllable;
        }

        protected PlayableDirector Playable => Controllable?.GetPlayable();

        protected bool CanPlayAnimation => Controllable != null && Controllable.CanPlayAnimation();

        /// <summary>The playhead reached the end time of the step's animation.</summary>
        protected bool IsAnimationEnded =>
            Playable == null || Playable.time >= Controllable.GetAnimationEndTime();

        public abstract UniTask Play();

        public abstract void Clean();

        /// <summary>
        /// Moves the playhead; with tick the controllable is told about the new time.
        /// </summary>
        protected void SetTime(float time, bool tick) {
            if (Playable != null) {
                Playable.time = time;
                Playable.Evaluate();
            }

            if (tick) {
                Controllable?.OnAnimationTick(time);
            }
        }

        /// <summary>
        /// Stops at the end time and reports the animation finished.
        /// </summary>
        protected void EndAnimation(bool tick) {
            if (Playable != null) {
                Playable.Pause();
            }

            SetTime((float) Controllable.GetAnimationEndTime(), tick);
            Controllable.OnAnimationFinished().Forget();
        }

        /// <summary>
        /// Going forward: the playhead passed the end; going back: it passed the cycle start.
        /// </summary>
        protected bool IsOutOfCycleTime(bool goingReverse, float cycleStartTime) {
            var time = Playable != null ? Playable.time : Controllable.GetAnimationEndTime();
            return goingReverse ? time <= cycleStartTime : time >= Controllable.GetAnimationEndTime();
        }

        /// <summary>
        /// Advances (or, going back, rewinds) the playhead by one frame of game time.
        /// </summary>
        protected void TickTime(bool tick, bool goingReverse) {
            if (Playable == null) {
                return;
            }

            if (Playable.state == PlayState.Playing) {
                Playable.Pause();
            }

            var step = Time.deltaTime * (goingReverse ? -1f : 1f);
            var time = Math.Min(Math.Max(0d, Playable.time + step), Controllable.GetAnimationEndTime());
            SetTime((float) time, tick);
        }

        /// <summary>
        /// Builds the instruction named by the step's control field; when its parameters are wrong
        /// (the builder logs why) the step falls back to plain playback.
        /// </summary>
        public static ControlInstruction Generate(IControllableByInstruction controllable, string control,
            string[] controlText, Speaker speaker) {
            var parameters = (control ?? string.Empty)
                .Split(ParameterSeparators)
                .Select(p => p.Trim())
                .ToList();
            var code = parameters[0].ToUpperInvariant();

            ControlInstruction instruction = code switch {
                "CV" => CycleVoiceControlInstruction.Build(controllable, parameters, speaker),
                "CVR" => CycleVoiceControlInstruction.Build(controllable, parameters, speaker, true),
                "TP" => TextPanelControlInstruction.Build(controllable, speaker, parameters, controlText),
                "TPCV" => TextPanelCycleVoiceControlInstruction.Build(controllable, parameters, controlText, speaker),
                "TPCVR" => TextPanelCycleVoiceControlInstruction.Build(controllable, parameters, controlText, speaker, true),
                "MTP" => MultiTextPanelControlInstruction.Build(controllable, speaker, parameters, controlText),
                "MTPCV" => MultiTextPanelCycleVoiceControlInstruction.Build(controllable, parameters, controlText, speaker),
                "MTPCVR" => MultiTextPanelCycleVoiceControlInstruction.Build(controllable, parameters, controlText, speaker, true),
                _ => null
            };

            if (instruction == null && code.Length > 0 && !KnownCodes.Contains(code)) {
                Debug.LogWarning($"Unknown control instruction '{control}', the step plays once");
            }

            return instruction ?? new DefaultControlInstruction(controllable, speaker);
        }

        private static readonly HashSet<string> KnownCodes =
            new() { "CV", "CVR", "TP", "TPCV", "TPCVR", "MTP", "MTPCV", "MTPCVR" };
    }
}
