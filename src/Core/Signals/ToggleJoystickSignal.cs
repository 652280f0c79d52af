/*
 * A single boolean signal for toggling the joystick.
 */
using Supyrb;
using UnityEngine;

namespace Core.Signals
{
    public class ToggleJoystickSignal : Signal<bool> { }
}
