using Supyrb;
using UnityEngine;

namespace Core.Signals
{
    /// <summary>
    /// None is 0 and so is the default value.
    /// </summary>
    public enum KeyboardAnchorType
    {
        None,
        Tablet,
        Top,
        Bottom,
        Left,
        Right,
        Center,

        // Other names the program uses for the same places.
        Middle = Center,
        BELOW = Bottom
    }
    
    public class KeyboardAddAnchorPointSignal : Signal<Transform, KeyboardAnchorType> { }

    public class KeyboardOpenSignal : Signal<GameObject, KeyboardAnchorType> { }
}
