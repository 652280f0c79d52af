/*
 * A single boolean signal for toggling the profile's olympiad button.
 */
using Supyrb;

namespace Core.Signals
{
    public class ProfileToggleOlympiadButtonSignal : Signal<bool> { }
}
