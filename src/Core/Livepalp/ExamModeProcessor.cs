/*
 * Exam-mode display rules: no cell ever shows a cross, neither peak excess nor pain flash is
 * saved, and every cell is drawn transparent whatever its pressure.
 */
using UnityEngine;

namespace Core.Livepalp
{
    public sealed class ExamModeProcessor : ILivePalpModeProcessor
    {
        public bool ShouldShowCross(bool wasFlashed, bool isFlashingZone) => false;
        public bool SavesPeakExcess => false;
        public bool SavesPainFlash => false;

        /// <summary>
        /// All inputs are ignored, so the grid stays blank during this mode.
        /// </summary>
        public Color GetCellColor(float currentExcess, float peakExcess,
            bool wasFlashed, bool isFlashingZone,
            float painThreshold, float maxExcess,
            Color zoneRestingColor, Color darkBg, bool hasZone)
            => Color.clear;
    }
}
