/*
 * A single signal that dispatches a string together with a Transform.
 */
using Supyrb;
using UnityEngine;

namespace Core.Signals
{
    public class LightSetupSignal : Signal<string, Transform> { }
}
