/*
 * Forwards the start and end of a drag on this object to OnDragStarted and OnDragEnded, which
 * ScrollHintController uses to pause its automatic scrolling.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Core.UI
{
    public class ScrollHintDragger : MonoBehaviour, IBeginDragHandler, IEndDragHandler
    {
        public Action OnDragStarted;
        public Action OnDragEnded;

        public void OnBeginDrag(PointerEventData data)
        {
            OnDragStarted?.Invoke();
        }

        public void OnEndDrag(PointerEventData data)
        {
            OnDragEnded?.Invoke();
        }
    }
}
