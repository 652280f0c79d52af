/*
 * Passes a UI drag's begin and end events on to two Action fields, and does nothing for an event
 * that has no subscriber.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Core.UI.MessageHint
{
    public class MessageHintScrollDragger : MonoBehaviour, IBeginDragHandler, IEndDragHandler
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
