/*
 * Shows or hides the on-screen stick whenever the toggle signal fires, listening from Awake until
 * OnDestroy.
 */
using Core.Signals;
using Supyrb;
using UnityEngine;

namespace CoreNonVr.PlayerManager.Joystick
{
	public class FixedJoystick : Joystick
	{
		private ToggleJoystickSignal _toggleJoystickSignal;

        private void Awake()
        {
	        Signals.Get(out _toggleJoystickSignal);
	        _toggleJoystickSignal.AddListener(OnToggleJoystickSignal);
        }

        private void OnToggleJoystickSignal(bool toggle)
        {
	        // Zeroing the handle and the input first keeps the stick reporting no direction while
	        // hidden and when it is shown again.
	        handle.anchoredPosition = Vector2.zero;
	        input = Vector2.zero;
	        gameObject.SetActive(toggle);
        }
        
        private void OnDestroy()
        {
	        _toggleJoystickSignal.RemoveListener(OnToggleJoystickSignal);
        }
	}
}
