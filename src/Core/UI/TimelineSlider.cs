/*
 * Slider that raises onPointerDown and onPointerUp after its own pointer handling, so listeners
 * can react to the start and end of a press.
 */
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Core.UI
{
    public class TimelineSlider : Slider
    {
        public UnityEvent onPointerUp;
        public UnityEvent onPointerDown;

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            onPointerUp?.Invoke();
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            onPointerDown?.Invoke();
        }
    }
}
