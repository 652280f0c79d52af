/*
 * Lets the monitor panel be dragged with the left mouse button. Update tracks the cursor and, on
 * the press frame, records the grab offset from the panel's position. OnDrag then places the panel
 * at the cursor minus that offset, and the background stays partly transparent while dragging.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Core.Diagnostic.ScenarioUI.Components.VitalSignsMonitor
{
	public class VitalSignsMonitor : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
	{
		[SerializeField] private Image background;
		
		private Vector2 mousePosition;
		private Vector2 startPosition;
		private Vector2 differencePoint;

		private void Update()
		{
			if (Input.GetMouseButton(0))
			{
				UpdateMousePosition();
			}
			// GetMouseButton is also true on the press frame, so mousePosition is already current
			// before the offset is taken; for example, a cursor at (300,200) over a panel at
			// (250,180) gives an offset of (50,20).
			if (Input.GetMouseButtonDown(0))
			{
				UpdateStartPosition();
				UpdateDifferencePoint();
			}
		}
		
		/// <summary>
		/// Subtracting the offset keeps the grabbed point under the cursor: with offset (50,20), a
		/// cursor at (400,300) puts the panel at (350,280).
		/// </summary>
		public void OnDrag(PointerEventData eventData) => transform.position = mousePosition - differencePoint;

		public void OnBeginDrag(PointerEventData eventData)
		{
			var color = background.color;
			// Only alpha changes and RGB is kept; OnEndDrag restores it to 1.
			color.a = 0.8f;
			background.color = color;
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			var color = background.color;
			color.a = 1;
			background.color = color;
		}

		private void UpdateMousePosition()
		{
			mousePosition.x = Input.mousePosition.x;
			mousePosition.y = Input.mousePosition.y;
		}

		private void UpdateStartPosition()
		{
			startPosition.x = transform.position.x;
			startPosition.y = transform.position.y;
		}

		private void UpdateDifferencePoint() => differencePoint = mousePosition - startPosition;
	}
}
