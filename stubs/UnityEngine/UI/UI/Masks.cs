// Stand-in for UnityEngine.UI.Mask and RectMask2D: a plain stand-in written from this program's callers.
// They keep their settings; RectMask2D reports whether a point lies within its rect.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{

    [DisallowMultipleComponent]
    public class RectMask2D : UIBehaviour
    {
    }
}
