/*
 * Fills one line of a report: a dotted paragraph number, a description and, depending on which
 * Init method is called, a detail text box and/or one of four status icons, each shown by
 * activating its object. Every public Init path goes through InitEmpty for the number and the
 * description. The detail variants then show the detail text, give it and the description the same
 * color, and set the box width from the depth of the paragraph number. An icon is switched on
 * first, and the width either leaves room for it or, in InitDetailFull without an icon, grows by
 * 68.
 */
using System;
using Core.Common;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Physiology.Internal.Report
{
    public class ReportAttributeLineViewController : MonoBehaviour
    {
        /// <summary>
        /// Detail text box; each detail Init rewrites the width of its RectTransform and keeps the
        /// height.
        /// </summary>
        [SerializeField, Header("DetailBox")] private TextMeshProUGUI detailTMP;
        /// <summary>
        /// Status icons; InitIcon only ever activates one of these and never hides any of them.
        /// </summary>
        [SerializeField] private GameObject detailDoneIcon;
        [SerializeField] private GameObject detailNotDoneIcon;
        [SerializeField] private GameObject detailErrorIcon;
        [SerializeField] private GameObject detailTimeIcon;

        [SerializeField, Header("Description")]
        private LayoutElement paragraphElement;

        [SerializeField] private TextMeshProUGUI paragraphTMP;
        [SerializeField] private TextMeshProUGUI descriptionTMP;

        public void InitEmpty(int[] paragraph, string description)
        {
            descriptionTMP.text = description;
            // A dot follows each level, so {2, 1, 3} gives "2.1.3." and {4} gives "4.".
            paragraphTMP.text = string.Join(".", paragraph) + ".";
        }

        public void InitDetailText(int[] paragraph, string description, string detailText, Color descriptionAndDetailTextColor, int additionalDetailTmpWidth = 0)
        {
            InitEmpty(paragraph, description);
            // The base width comes from the paragraph depth, and callers can add extra width on
            // top of it.
            SetDetailTmpWidth(GetDetailTmpWidth(paragraph) + additionalDetailTmpWidth);
            detailTMP.gameObject.SetActive(true);
            detailTMP.text = detailText;
            detailTMP.color = descriptionAndDetailTextColor;
            descriptionTMP.color = descriptionAndDetailTextColor;
        }

        public void InitDescriptionWithIcon(int[] paragraph, string description, Opt<DetailIconType> icon, Color descriptionAndDetailTextColor)
        {
            // With no icon the line is laid out the same way; only no icon object is activated.
            if (icon.IsSome(out var iconType))
            {
                InitIcon(iconType);
            }

            InitDetailText(paragraph, description, "", descriptionAndDetailTextColor);
        }

        private static float GetDetailTmpWidth(int[] paragraph)
        {
            // 60 for a one-level number plus 25 for each further level: {1} gives 60 and {2, 1, 3}
            // gives 110.
            var detailTmpWidth = 60 + paragraph.Length * 25 - 25;
            return detailTmpWidth;
        }

        private void SetDetailTmpWidth(float width)
        {
            // Only the width changes; the height is taken from the current sizeDelta.
            detailTMP.GetComponent<RectTransform>().sizeDelta = new Vector2(width, detailTMP.GetComponent<RectTransform>().sizeDelta.y);
        }

        public void InitDetailIcon(int[] paragraph, string description, DetailIconType iconType)
        {
            InitIcon(iconType);
            var descriptionAndDetailTextColor = Color.black;
            InitDetailText(paragraph, description, "", descriptionAndDetailTextColor);
            // Overrides the width InitDetailText just set, taking 68 off to make room for the
            // icon: for {2, 1} the width becomes 85 - 68 = 17.
            SetDetailTmpWidth(GetDetailTmpWidth(paragraph) - 43 - 25);
        }

        public void InitDetailFull(int[] paragraph, string description, string detailText, Color descriptionAndDetailColor, Opt<DetailIconType> iconTypeOpt)
        {
            var additionalDetailTmpWidth = 0;
            if (iconTypeOpt.IsSome(out var iconType))
            {
                InitIcon(iconType);
            }
            else
            {
                // Without an icon the text takes the icon's space, so for {2, 1} the width is 85 +
                // 68 = 153 instead of 85.
                additionalDetailTmpWidth = 68;
            }

            InitDetailText(paragraph, description, detailText, descriptionAndDetailColor, additionalDetailTmpWidth);
        }

        private void InitIcon(DetailIconType iconType)
        {
            switch (iconType)
            {
                case DetailIconType.Done:
                    detailDoneIcon.SetActive(true);
                    break;
                case DetailIconType.NotDone:
                    detailNotDoneIcon.SetActive(true);
                    break;
                case DetailIconType.Error:
                    detailErrorIcon.SetActive(true);
                    break;
                case DetailIconType.Time:
                    detailTimeIcon.SetActive(true);
                    break;
                default:
                    // The aliases share the four values, so only a cast from an undefined number
                    // reaches this throw.
                    throw new ArgumentOutOfRangeException(nameof(iconType), iconType, null);
            }
        }


        // The other names are the same four icons under the names the Abcde report code uses
        // (status words: Done "correct", NotDone "skipped", Error "wrong", Time "not in time").
        public enum DetailIconType
        {
            Done,
            NotDone,
            Error,
            Time,
            Checkmark = Done, Tick = Done, Green = Done, CorrectAction = Done, correct = Done,
            Exclamation = NotDone, Grey = NotDone, NeutralAction = NotDone, unsolved = NotDone,
            Cross = Error, Red = Error, IncorrectAction = Error, wrong = Error,
            Clock = Time, NoActivity = Time, wrongTime = Time
        }
    }
}
