/*
 * Replaces the standalone module's per-frame processing with a mouse-and-keyboard-only version:
 * touches stop simulating mouse events, and nothing is processed while the event system lacks
 * focus.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Platform.PlayerManager.Peripheral.Controller
{
    public class MouseStandaloneInputModule : StandaloneInputModule
    {
        private void Awake()
        {
            base.Awake();
            Input.simulateMouseWithTouches = false;
        }

        private bool ShouldIgnoreEventsOnNoFocus()
        {
            return true;
        }

        public override void Process()
        {
            if (!eventSystem.isFocused && ShouldIgnoreEventsOnNoFocus())
                return;

            // Navigation goes by priority: a move event is sent only if the selected object did
            // not use the update event, and submit only if neither event was used.
            bool usedEvent = SendUpdateEventToSelectedObject();
            ProcessMouseEvent();

            if (eventSystem.sendNavigationEvents)
            {
                if (!usedEvent) usedEvent |= SendMoveEventToSelectedObject();
                if (!usedEvent) SendSubmitEventToSelectedObject();
            }
        }

        private static bool MouseInputCaught()
        {
            bool captured = false;
            for (int i = 0; i < 3; i++)
            {
                captured |= Input.GetMouseButton(i);
                captured |= Input.GetMouseButtonUp(i);
                captured |= Input.GetMouseButtonDown(i);
                if (captured) break;
            }

            captured |= Input.mouseScrollDelta != Vector2.zero;
            return captured;
        }
    }
}
