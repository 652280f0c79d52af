/*
 * Shows or hides its GameObject whenever ExpoModeToggledSignal is dispatched, starting hidden;
 * Awake subscribes and OnDestroy unsubscribes so a destroyed object stops listening.
 */
using Core.Signals;
using Supyrb;
using UnityEngine;

namespace Core.Expo
{
    public class ExpoToggleListener : MonoBehaviour
    {
        private ExpoModeToggledSignal _signal;

        private void Awake()
        {
            Supyrb.Signals.Get(out _signal);
            _signal.AddListener(OnToggled);

            OnToggled(false);
        }

        private void OnToggled(bool active)
        {
            gameObject.SetActive(active);
        }

        private void OnDestroy()
        {
            _signal?.RemoveListener(OnToggled);
        }
    }
}
