/*
 * Mirrors the element by setting its X scale to a signed copy of the magnitude captured at
 * startup, leaving Y and Z untouched.
 */
using UnityEngine;

namespace Core.RtlUi
{
    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public class RtlUiHorizontalFlipper : RtlUiResponsiveComponent
    {
        /// <summary>
        /// Authored sign of the X scale; the captured magnitude drops the sign, so this flag
        /// restores it.
        /// </summary>
        [SerializeField] private bool defaultScaleIsNegative;
        private RectTransform _rectTransform;
        private float _defaultScaleAbs;

        protected override void PostAwake()
        {
            _rectTransform = GetComponent<RectTransform>();
            _defaultScaleAbs = Mathf.Abs(_rectTransform.localScale.x);
        }

        protected override void OnRtlToggle(bool rtlOn)
        {
            // Example: a magnitude of 0.8 with the flag set gives -0.8 in LTR and 0.8 in RTL.
            var fixedScale = _defaultScaleAbs * (defaultScaleIsNegative ? -1 : 1);
            fixedScale *= rtlOn ? -1 : 1;

            var prevScale = _rectTransform.localScale;
            _rectTransform.localScale = new Vector3(fixedScale, prevScale.y, prevScale.z);
        }
    }
}
