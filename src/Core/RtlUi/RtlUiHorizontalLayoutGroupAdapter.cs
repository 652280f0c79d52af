/*
 * Adapts a horizontal layout for RTL. Turning RTL on flips reverseArrangement relative to its
 * authored value and, when reverseAlignment is set, mirrors the child alignment left to right.
 * Turning RTL off restores both authored values captured in PostAwake. Because the stored defaults
 * are the reference, applying RTL twice gives the same result as applying it once.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Core.RtlUi
{
    [RequireComponent(typeof(HorizontalLayoutGroup))]
    [DisallowMultipleComponent]
    public class RtlUiHorizontalLayoutGroupAdapter : RtlUiResponsiveComponent
    {
        /// <summary>
        /// Off by default; RTL then reverses the child order only and keeps the alignment as
        /// authored.
        /// </summary>
        [SerializeField] private bool reverseAlignment;
        private HorizontalLayoutGroup _horizontalLayoutGroup;
        private bool _reverseArrangementByDefault;
        private TextAnchor _defaultAlignment;

        protected override void PostAwake()
        {
            _horizontalLayoutGroup = GetComponent<HorizontalLayoutGroup>();
            _reverseArrangementByDefault = _horizontalLayoutGroup.reverseArrangement;
            _defaultAlignment = _horizontalLayoutGroup.childAlignment;
        }

        protected override void OnRtlToggle(bool rtlOn)
        {
            if (!rtlOn)
            {
                _horizontalLayoutGroup.reverseArrangement = _reverseArrangementByDefault;
                _horizontalLayoutGroup.childAlignment = _defaultAlignment;
                return;
            }

            // Negated rather than forced true, so a group authored as reversed runs forward under
            // RTL.
            _horizontalLayoutGroup.reverseArrangement = !_reverseArrangementByDefault;

            if (!reverseAlignment)
            {
                _horizontalLayoutGroup.childAlignment = _defaultAlignment;
                return;
            }

            // Example: UpperLeft becomes UpperRight, and the three center anchors stay as they
            // are. Values outside the nine anchors throw ArgumentOutOfRangeException.
            _horizontalLayoutGroup.childAlignment = _defaultAlignment switch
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
