/*
 * Signals carrying one or two simulated touches to their listeners.
 */
using Supyrb;

namespace CoreNonVr.PlayerManager.PlayerControllerOrbit
{
	public class SingleTouchSignal : Signal<SimulatedTouch> { }

	public class MultiTouchSignal : Signal<SimulatedTouch, SimulatedTouch> { }
}
