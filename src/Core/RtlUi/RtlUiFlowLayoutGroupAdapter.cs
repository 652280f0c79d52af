/*
 * Mirrors a flow layout for right-to-left languages. When RTL turns on, it inverts the child order
 * relative to the order captured at startup and, if enabled, swaps the child alignment's left and
 * right sides. When RTL turns off, both captured values are restored. Because every toggle starts
 * from the captured values, repeated toggles cannot drift.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;

namespace Core.RtlUi
{
    [RequireComponent(typeof(FlowLayoutGroup))]
    [DisallowMultipleComponent]
    public class RtlUiFlowLayoutGroupAdapter : RtlUiResponsiveComponent
    {
        /// <summary>
        /// When false, RTL only inverts the child order and keeps the authored alignment.
        /// </summary>
        [SerializeField] private bool reverseAlignment = false;
        /// <summary>
        /// Captured once in PostAwake; RTL on negates this value rather than forcing true, so a
        /// layout authored as inverted runs forward under RTL.
        /// </summary>
        private bool _invertOrderByDefault;
        private TextAnchor _defaultAlignment;
        private FlowLayoutGroup _flowLayoutGroup;

        protected override void PostAwake()
        {
            _flowLayoutGroup = GetComponent<FlowLayoutGroup>();
            _invertOrderByDefault = _flowLayoutGroup.invertOrder;
            _defaultAlignment = _flowLayoutGroup.childAlignment;
        }

        protected override void OnRtlToggle(bool rtlOn)
        {
            if (!rtlOn)
            {
                _flowLayoutGroup.invertOrder = _invertOrderByDefault;
                _flowLayoutGroup.childAlignment = _defaultAlignment;
                return;
            }

            _flowLayoutGroup.invertOrder = !_invertOrderByDefault;

            if (!reverseAlignment)
            {
                _flowLayoutGroup.childAlignment = _defaultAlignment;
                return;
            }

            // Each left anchor becomes its right counterpart, and the reverse; for example,
            // MiddleLeft becomes MiddleRight. Center anchors map to themselves, and any value
            // outside the nine listed anchors throws.
            _flowLayoutGroup.childAlignment = _defaultAlignment switch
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
