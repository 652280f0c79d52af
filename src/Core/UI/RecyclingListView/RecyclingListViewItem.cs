/*
 * Base for rows in a recycling list. It records which row index the item currently shows and
 * caches its RectTransform. It can also tint a background by the highest score, from red through
 * yellow to green, always at quarter opacity.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Common;
using Core.SpeechKit;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Core.UI.RecyclingListView
{
    [RequireComponent(typeof(RectTransform))]
    public class RecyclingListViewItem : MonoBehaviour
    {
        private int currentRow;

        public int CurrentRow => currentRow;

        private RectTransform rectTransform;

        /// <summary>
        /// Fetches the component on first use, so the property works even when read before Awake.
        /// </summary>
        public RectTransform RectTransform
        {
            get
            {
                if (rectTransform == null)
                {
                    rectTransform = GetComponent<RectTransform>();
                }

                return rectTransform;
            }
        }

        protected readonly Color InactiveColor = new Color(0.8f, 0.8f, 0.8f);

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
        }

        public void NotifyCurrentAssignment(int row)
        {
            currentRow = row;
        }

        /// <summary>
        /// A null or empty list leaves the tint white. Either way the alpha is then forced to 0.25.
        /// </summary>
        protected static void SetBackgroundColor(Image background,
            List<double> scores)
        {
            background.color = Color.white;

            if (scores.IsNullOrEmpty() == false)
            {
                background.color = GetBackgroundColorFromPercentage(scores.Max());
            }

            var color = background.color;
            color.a = 0.25f;
            background.color = color;
        }

        /// <summary>
        /// Treats the value as 0–100. For example, 25 gives red 1 and green 0.5, 50 gives yellow
        /// (1, 1), and 75 gives red 0.5 and green 1. Values outside the range clamp to pure red or
        /// pure green.
        /// </summary>
        private static Color GetBackgroundColorFromPercentage(double percentage)
        {
            var normalizedPercentage = (float)percentage / 100;
            return new Color(
                Mathf.Clamp(2 * (1 - normalizedPercentage), 0, 1),
                Mathf.Clamp(2 * normalizedPercentage, 0, 1),
                0
            );
        }
    }
}
