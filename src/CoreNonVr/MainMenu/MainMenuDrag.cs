/*
 * Lets a left-button drag move the panel that holds the RectTransform of the MainMenuView's
 * componentPlantTarget, scaling pointer movement by the inverse of the stored "ZOOM" preference.
 * OnBeginDrag records the offset between panel and scaled pointer and dims the background to 0.8
 * alpha. OnDrag reapplies that offset to each new pointer position, and OnEndDrag restores full
 * alpha. Awake must run first so the RectTransform is cached.
 */
using Core.MainMenu;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CoreNonVr.MainMenu
{
	public class MainMenuDrag : MonoBehaviour, IBeginDragHandler, IEventSystemHandler, IDragHandler, IEndDragHandler
	{
		public Image background;

		private Vector2 _pointerTabletDelta = Vector2.zero;
		private float _reverseScaleFactor;
		private RectTransform _tabletRectTransform;

		void Awake()
		{
			MainMenuView mainMenuView = GetComponent<MainMenuView>();
			_tabletRectTransform = mainMenuView.componentPlantTarget.GetComponent<RectTransform>();
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;

			float zoom = PlayerPrefs.GetFloat("ZOOM", 0f);
			if (zoom == 0f)
			{
				// A zero factor is the flag OnDrag checks to ignore the drag, which also avoids
				// dividing by zero.
				_reverseScaleFactor = 0f;
				return;
			}
			_reverseScaleFactor = 1f / zoom;

			// With zoom 2 (factor 0.5), panel (100,50) and pointer (400,300), the delta is
			// (-100,-100). A pointer at (420,300) then puts the panel at (110,50).
			_pointerTabletDelta = _tabletRectTransform.anchoredPosition - eventData.position * _reverseScaleFactor;

			Color c = background.color;
			c.a = 0.8f;
			background.color = c;
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || _reverseScaleFactor == 0f)
				return;

			// eventData.position is pointer location in screen coordinates
			Vector2 position = eventData.position * _reverseScaleFactor + _pointerTabletDelta;

			_tabletRectTransform.anchoredPosition = position;
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;

			Color c = background.color;
			c.a = 1f;
			background.color = c;
		}
	}
}
