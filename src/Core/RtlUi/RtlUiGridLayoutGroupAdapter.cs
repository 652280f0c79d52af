/*
 * Flips a grid's start corner horizontally under RTL. It works from the corner captured at
 * startup, so turning RTL off restores it exactly and repeated toggles do not compound.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Core.RtlUi
{
    [RequireComponent(typeof(GridLayoutGroup))]
    [DisallowMultipleComponent]
    public class RtlUiGridLayoutGroupAdapter : RtlUiResponsiveComponent
    {
        private GridLayoutGroup _gridLayoutGroup;
        private GridLayoutGroup.Corner _defaultCorner;

        protected override void PostAwake()
        {
            _gridLayoutGroup = GetComponent<GridLayoutGroup>();
            _defaultCorner = _gridLayoutGroup.startCorner;
        }

        protected override void OnRtlToggle(bool rtlOn)
        {
            if (!rtlOn)
            {
                _gridLayoutGroup.startCorner = _defaultCorner;
                return;
            }

            // Only the horizontal side swaps and the vertical side is kept: UpperLeft becomes
            // UpperRight, and LowerRight becomes LowerLeft. A corner value not listed here throws.
            _gridLayoutGroup.startCorner = _defaultCorner switch
            {
                GridLayoutGroup.Corner.UpperLeft => GridLayoutGroup.Corner.UpperRight,
                GridLayoutGroup.Corner.UpperRight => GridLayoutGroup.Corner.UpperLeft,
                GridLayoutGroup.Corner.LowerLeft => GridLayoutGroup.Corner.LowerRight,
                GridLayoutGroup.Corner.LowerRight => GridLayoutGroup.Corner.LowerLeft,
                _ => throw new System.ArgumentOutOfRangeException()
            };
        }
    }
}
