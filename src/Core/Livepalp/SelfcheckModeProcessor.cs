using UnityEngine;

namespace Core.Livepalp
{
    /// <summary>
    /// Self-check: the pad shows only the pressure of the moment, crosses only on the zone that
    /// hurts right now, and nothing is kept for the report.
    /// </summary>
    public sealed class SelfcheckModeProcessor : HeatmapModeProcessor
    {
        public override bool ShouldShowCross(bool wasFlashed, bool isFlashingZone) => isFlashingZone;
        public override bool SavesPeakExcess => false;
        public override bool SavesPainFlash  => false;

        public override Color GetCellColor(float currentExcess, float peakExcess,
            bool wasFlashed, bool isFlashingZone,
            float painThreshold, float maxExcess,
            Color zoneRestingColor, Color darkBg, bool hasZone)
        {
            // Any pressure above the baseline is coloured, so the trainee sees each press.
            if (currentExcess > 0f)
                return HeatColor(currentExcess, maxExcess);
            return hasZone ? zoneRestingColor : darkBg;
        }
    }
}
