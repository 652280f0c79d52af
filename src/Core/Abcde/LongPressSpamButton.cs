using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;

namespace Core.Abcde
{
    /// <summary>
    /// Button that, besides its normal click, repeats onClick while held after an initial delay.
    /// </summary>
    public class LongPressSpamButton : Button
    {
        const float TimeBetweenClicks = 0.05f;
        const float TimeBeforeSpam = 0.5f;


        float _pointerDownTime;
        float _lastClickTime;
        bool _isPointerDown;


        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            _isPointerDown = false;
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            _isPointerDown = true;
            _pointerDownTime = Time.time;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Clearing the flag on disable stops repeats from resuming after the object is enabled
            // again.
            _isPointerDown = false;
        }

        void Update()
        {
            if (!_isPointerDown || !IsInteractable())
                return;

            // For example, pressed at t = 1.0 s, the first repeat fires on the first frame after t
            // = 1.5 s. Later repeats need more than 0.05 s since the last one, giving at most
            // about twenty per second, and frame rate may lower that.
            if (Time.time - _pointerDownTime <= TimeBeforeSpam)
                return;

            if (Time.time - _lastClickTime <= TimeBetweenClicks)
                return;
            _lastClickTime = Time.time;
            onClick?.Invoke();

            // Resets the visual state to Normal after each repeat without a fade, so the button
            // does not stay shown as pressed.
            DoStateTransition(SelectionState.Normal, false);
        }
    }
}
