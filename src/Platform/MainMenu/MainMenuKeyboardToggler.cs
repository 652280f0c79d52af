/*
 * Each frame, dispatches MainMenuToggleSignal when Q is pressed. It skips this while a
 * TMP_InputField is selected, so typing Q in a field doesn't toggle the menu. It also skips while
 * the last active selector controller is running, or in scaling presentation mode.
 */
using Core.Common;
using Core.Signals;
using Supyrb;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Platform.MainMenu
{
	public class MainMenuKeyboardToggler : MonoBehaviour
	{
		void Update()
		{
			if(EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null)
			{
				if (EventSystem.current.currentSelectedGameObject.TryGetComponent<TMP_InputField>(out _))
				{
					return;
				}
			}

			if(ISelectorController.LastActiveController?.IsRunning() ?? false) {
				return;
			}

			if (!Input.GetKeyDown(KeyCode.Q))
			{
				return;
			}

			if (SessionData.Get(SessionData.Key.SCALING_MODE_PRESENTATION, false))
			{
				return;
			}

			Signals.Get<MainMenuToggleSignal>().Dispatch();
		}
	}
}
