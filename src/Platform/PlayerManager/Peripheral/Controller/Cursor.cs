/*
 * Keeps the mouse cursor either free and visible or locked and hidden, switching on input in
 * Update and on a signal, and tells the reticule display about each switch. A block flag set
 * through a second signal stops every switch until it is cleared, and OnEnable resets that flag.
 */
using Core.Signals;
using Supyrb;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Platform.PlayerManager.Peripheral.Controller
{
	public class Cursor : MonoBehaviour
	{
		private ToggleCursorBlockSignal _toggleCursorBlockSignal;
		private ToggleCursorSignal _toggleCursorSignal;
		private bool _blocked;

		private void Awake()
		{
			Signals.Get(out _toggleCursorSignal);
			_toggleCursorSignal.AddListener(ActivateCursor);

			Signals.Get(out _toggleCursorBlockSignal);
			_toggleCursorBlockSignal.AddListener(ToggleBlock);
		}

		private void OnEnable()
		{
			_blocked = false;
			ActivateCursor(true);
		}

		private void Update()
		{
			if (_blocked)
				return;

			// Middle click or Escape frees the cursor, and a left click outside UI locks it; if
			// both happen in one frame, the lock wins because it runs last.
			if (Input.GetMouseButtonDown(2) || Input.GetKeyDown(KeyCode.Escape))
				ActivateCursor(true);

			if (Input.GetMouseButtonDown(0) && !EventSystem.current.IsPointerOverGameObject())
				ActivateCursor(false);
		}

		private void ToggleBlock(bool val)
		{
			_blocked = val;
		}
		
		private void ActivateCursor(bool val)
		{
			if (_blocked) return;
			
			UnityEngine.Cursor.lockState = val ? CursorLockMode.None : CursorLockMode.Locked;
			UnityEngine.Cursor.visible = val;

			Signals.Get<ToggleReticulesSignal>().Dispatch(!val);
		}

		private void OnDestroy()
		{
			_toggleCursorSignal?.RemoveListener(ActivateCursor);
			_toggleCursorBlockSignal?.RemoveListener(ToggleBlock);
		}
	}
}
