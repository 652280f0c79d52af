/*
 * Mirrors a vertical layout's child alignment for RTL, using the alignment captured in PostAwake.
 * Unlike the horizontal adapter, it changes no order and has no option to skip the mirror, so RTL
 * always swaps the left and right anchors. Turning RTL off restores the captured value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Core.RtlUi
{
    [RequireComponent(typeof(VerticalLayoutGroup))]
    [DisallowMultipleComponent]
    public class RtlUiVerticalLayoutGroupAdapter : RtlUiResponsiveComponent
    {
        private VerticalLayoutGroup _verticalLayoutGroup;
        private TextAnchor _defaultAlignment;

        protected override void PostAwake()
        {
            _verticalLayoutGroup = GetComponent<VerticalLayoutGroup>();
            _defaultAlignment = _verticalLayoutGroup.childAlignment;
        }

        protected override void OnRtlToggle(bool rtlOn)
        {
            if (!rtlOn)
            {
                _verticalLayoutGroup.childAlignment = _defaultAlignment;
                return;
            }

            // Example: LowerLeft becomes LowerRight and MiddleCenter stays. An unlisted value
            // throws ArgumentOutOfRangeException before the assignment, leaving the alignment
            // unchanged.
            _verticalLayoutGroup.childAlignment = _defaultAlignment switch
            {
                TextAnchor.UpperLeft => TextAnchor.UpperRight,
                TextAnchor.UpperCenter => TextAnchor.UpperCenter,
                TextAnchor.UpperRight => TextAnchor.UpperLeft,
                TextAnchor.MiddleLeft => TextAnchor.MiddleRight,
                TextAnchor.MiddleCenter => TextAnchor.MiddleCenter,
                TextAnchor.MiddleRight => TextAnchor.MiddleLeft,
                TextAnchor.LowerLeft => TextAnchor.LowerRight,
                TextAnchor.LowerCenter => TextAnchor.LowerCenter,
                TextAnchor.LowerRight => TextAnchor.LowerLeft,
                _ => throw new System.ArgumentOutOfRangeException()
            };
        }
    }
}
