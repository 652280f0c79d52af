/*
 * Forwards each drag on this object to OnDragEvent subscribers.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Core.UI.DiseaseHistoryTablet
{
	public class TabletTitleBar : MonoBehaviour, IDragHandler
	{
		public event Action<PointerEventData> OnDragEvent;

		public void ClearOnDrag()
		{
			OnDragEvent = null;
		}
		
		public void OnDrag(PointerEventData eventData)
		{
			OnDragEvent?.Invoke(eventData);
		}
	}
}
