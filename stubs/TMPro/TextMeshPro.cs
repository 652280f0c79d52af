// Stand-in for TMPro.TextMeshPro (text in the 3D world): a plain stand-in written from this program's callers.
using UnityEngine;

namespace TMPro
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class TextMeshPro : TMP_Text
    {
    }
}
