/*
 * Learning-mode rules: a cross marks every flashed cell, and both peak excess and pain flash are
 * kept. Cell colour follows the recorded peak, not the current pressure.
 */
using UnityEngine;

namespace Core.Livepalp
{
    public sealed class LearningModeProcessor : HeatmapModeProcessor
    {
        public override bool ShouldShowCross(bool wasFlashed, bool isFlashingZone) => wasFlashed;
        public override bool SavesPeakExcess => true;
        public override bool SavesPainFlash  => true;

        public override Color GetCellColor(float currentExcess, float peakExcess,
            bool wasFlashed, bool isFlashingZone,
            float painThreshold, float maxExcess,
            Color zoneRestingColor, Color darkBg, bool hasZone)
        {
            // Only the peak is compared, so a cell stays hot after release. For example, threshold
            // 2, peak 5 and maximum 6 give HeatColor(3, 6), which is gradient position 0.5.
            if (peakExcess >= painThreshold)
                return HeatColor(peakExcess - painThreshold, maxExcess);
            // Below the threshold, cells in a zone get the resting colour and all other cells get
            // the dark background.
            if (!hasZone) return darkBg;
            return zoneRestingColor;
        }
    }
}
