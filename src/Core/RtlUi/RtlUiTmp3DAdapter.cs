/*
 * Applies RTL to a 3D RTL text. ForceFix follows the RTL flag, and the optional alignment flip
 * swaps Left and Right each time RTL changes. PostAwake adds an RtlUiTmpForceFixer if none is
 * present, so the text also rebuilds on RTL and refresh signals.
 */
using TMPro;
using RTLTMPro;
using UnityEngine;

namespace Core.RtlUi
{
    [RequireComponent(typeof(RTLTextMeshPro3D))]
    [DisallowMultipleComponent]
    public class RtlUiTmp3DAdapter : RtlUiResponsiveComponent
    {
        [SerializeField] public bool flipHorizontalAlignment;

        private RTLTextMeshPro3D _tmp;

        protected override void PostAwake()
        {
            _tmp = this.GetComponent<RTLTextMeshPro3D>();
            if (!TryGetComponent(out RtlUiTmpForceFixer _))
            {
                gameObject.AddComponent<RtlUiTmpForceFixer>();
            }
        }

        protected override void OnRtlToggle(bool rtlOn)
        {
            _tmp.ForceFix = rtlOn;

            if (!flipHorizontalAlignment || _tmp.horizontalAlignment == HorizontalAlignmentOptions.Center)
            {
                return;
            }

            // Flips the current value rather than a stored default; any alignment other than Left
            // or Center, such as Justified, ends up as Left.
            _tmp.horizontalAlignment = _tmp.horizontalAlignment == HorizontalAlignmentOptions.Left
                ? HorizontalAlignmentOptions.Right
                : HorizontalAlignmentOptions.Left;
        }
    }
}
