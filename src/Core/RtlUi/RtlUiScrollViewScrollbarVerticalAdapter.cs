/*
 * Moves a vertical scrollbar to the opposite side under RTL. It anchors the bar to the left edge
 * when RTL is on and to the right edge when it is off. It also negates the bar's X position and
 * mirrors the first child's horizontal offsets.
 */
using UnityEngine;

namespace Core.RtlUi
{
    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public class RtlUiScrollViewScrollbarVerticalAdapter : RtlUiResponsiveComponent
    {
        private RectTransform _rectTransform;
        private RectTransform _slidingAreaRectTransform;

        protected override void PostAwake()
        {
            _rectTransform = GetComponent<RectTransform>();
            // Requires at least one child; the first child is taken as the sliding area.
            _slidingAreaRectTransform = transform.GetChild(0).GetComponent<RectTransform>();
        }

        protected override void OnRtlToggle(bool rtlOn)
        {
            // Despite the names, these are the new anchor X values: 0 pins the bar to the left, 1
            // to the right.
            var prevMinX = rtlOn ? 0 : 1;
            var prevMinY = _rectTransform.anchorMin.y;

            var prevMaxX = rtlOn ? 0 : 1;
            var prevMaxY = _rectTransform.anchorMax.y;

            _rectTransform.anchorMax = new Vector2(prevMaxX, prevMaxY);
            _rectTransform.anchorMin = new Vector2(prevMinX, prevMinY);
            // Negation mirrors the position around the new anchor; this is a toggle, so it depends
            // on being called only on real changes.
            _rectTransform.anchoredPosition = new Vector2(-_rectTransform.anchoredPosition.x, _rectTransform.anchoredPosition.y);

            // Swapping and negating the two X offsets mirrors the inset: an offsetMin.x of 5 with
            // an offsetMax.x of -10 becomes 10 and -5.
            var prevSlidingAreaRectMin = new Vector2(-_slidingAreaRectTransform.offsetMax.x, _slidingAreaRectTransform.offsetMin.y);
            var prevSlidingAreaRectMax = new Vector2(-_slidingAreaRectTransform.offsetMin.x, _slidingAreaRectTransform.offsetMax.y);

            _slidingAreaRectTransform.offsetMin = prevSlidingAreaRectMin;
            _slidingAreaRectTransform.offsetMax = prevSlidingAreaRectMax;
        }
    }
}
