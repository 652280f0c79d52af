/*
 * Drives the short confirmation blink an interactable plays after a single-answer click. The
 * object's highlight alpha rises from 0 to 0.5 over half a second and then falls back over another
 * half second. It is tinted green when the object is correct and red otherwise. After that it runs
 * its action and returns to focus. In exam mode it skips the blink, acts at once and goes passive.
 */
using Core.OpenWorld;
using UnityEngine;

namespace CoreNonVr.OpenWorld.InteractableObject
{
    public class InteractableObjectBlinkStatePeripheral : InteractableObjectState<OpenWorldViewNonVr>
    {
        /// <summary>
        /// Length of each of the two blink phases, in seconds.
        /// </summary>
        private const float HighlightPeriod = .5f;
        private float _timer;
        private bool _firstPhase = true;
        
        public InteractableObjectBlinkStatePeripheral(InteractableObjectState<OpenWorldViewNonVr> previous) : base(previous) { }
        
        public override void Enter()
        {
            Io.SetLayer(IOLayer.ActiveObject);
            Owc.view.SetAnswerDescription(null);
        }

        public override InteractableObjectState<OpenWorldViewNonVr> Update()
        {
            if (Owc.IsExamMode)
            {
                Io.DoSingleAction();
                return new InteractableObjectPassiveStatePeripheral(this);
            }

            _timer += Time.deltaTime;
            // Alpha is the phase progress scaled to 0..0.5; at _timer 0.25 it is 0.25/0.5*0.5 =
            // 0.25 in either phase, because the second phase counts down from HighlightPeriod.
            Io.SetColorAndAlpha(Io.IsCorrect ? Color.green : Color.red, (_firstPhase ? _timer : HighlightPeriod - _timer) / HighlightPeriod * .5f);
            if (_timer > HighlightPeriod)
            {
                if (!_firstPhase)
                {
                    Io.DoSingleAction();
                    return new InteractableObjectFocusStatePeripheral(this);
                }
                // Ending the first phase flips the ramp direction and restarts the timer, so the
                // fade-out takes the full period again.
                _firstPhase = false;
                _timer = 0;
            }
            return null;
        }
    }
}
