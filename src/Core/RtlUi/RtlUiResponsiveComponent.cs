/*
 * Base for components that react to RTL. It subscribes to the RTL toggle signal in Awake, then
 * lets subclasses capture their defaults in PostAwake. On every enable it reads the stored RTL
 * flag from session data. Both the signal and the enable path go through OnRtlToggleCached, which
 * forwards only actual changes.
 */
using Core.Common;
using Core.Signals;
using UnityEngine;

namespace Core.RtlUi
{
    public abstract class RtlUiResponsiveComponent : MonoBehaviour
    {
        private RtlToggleSignal _signal;
        /// <summary>
        /// Starts false, so a component enabled while RTL is off never calls OnRtlToggle and keeps
        /// its authored layout.
        /// </summary>
        protected bool RtlEnabled;

        private void Awake()
        {
            _signal = Supyrb.Signals.Get<RtlToggleSignal>();
            _signal.AddListener(OnRtlToggleCached);

            PostAwake();
        }

        protected virtual void PostAwake()
        {
        }

        private void OnEnable()
        {
            var languageRtlIsOn = SessionData.Get(SessionData.Key.LocalizationLanguageRtlIsOn, false);
            OnRtlToggleCached(languageRtlIsOn);
        }

        private void OnRtlToggleCached(bool rtlOn)
        {
            // Ignores calls made before Awake has run, while the references that subclasses set in
            // PostAwake are still unset.
            if (!didAwake)
            {
                return;
            }

            // The alignment-flipping text adapters and the scrollbar toggle current values, so
            // they rely on this guard to avoid flipping twice.
            if (RtlEnabled == rtlOn)
            {
                return;
            }

            RtlEnabled = rtlOn;
            OnRtlToggle(rtlOn);
        }

        protected abstract void OnRtlToggle(bool rtlOn);

        private void OnDestroy()
        {
            _signal?.RemoveListener(OnRtlToggleCached);
        }
    }
}
