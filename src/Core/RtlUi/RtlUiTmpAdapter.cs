/*
 * Applies RTL to a UI RTL text the same way: ForceFix tracks the flag, and alignment optionally
 * swaps sides on each change. A force fixer is attached in PostAwake when missing, so signals also
 * trigger text rebuilds.
 */
using TMPro;
using RTLTMPro;
using UnityEngine;

namespace Core.RtlUi
{
    [RequireComponent(typeof(RTLTextMeshPro))]
    [DisallowMultipleComponent]
    public class RtlUiTmpAdapter : RtlUiResponsiveComponent
    {
        [SerializeField] public bool flipHorizontalAlignment;

        private RTLTextMeshPro _tmp;

        protected override void PostAwake()
        {
            _tmp = GetComponent<RTLTextMeshPro>();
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

            // Works from the current alignment, so Left and Right alternate on each change, and
            // any other non-center value becomes Left.
            _tmp.horizontalAlignment = _tmp.horizontalAlignment == HorizontalAlignmentOptions.Left
                ? HorizontalAlignmentOptions.Right
                : HorizontalAlignmentOptions.Left;
        }
    }
}
