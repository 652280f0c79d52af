/*
 * Contract for each display mode: whether a cell shows a cross, which per-cell values to keep, and
 * what colour to draw a cell from its pressure state.
 */
using UnityEngine;

namespace Core.Livepalp
{
    public interface ILivePalpModeProcessor
    {
        bool ShouldShowCross(bool wasFlashed, bool isFlashingZone);
        bool SavesPeakExcess { get; }
        bool SavesPainFlash { get; }

        Color GetCellColor(
            float currentExcess, float peakExcess,
            bool  wasFlashed,   bool  isFlashingZone,
            float painThreshold, float maxExcess,
            Color zoneRestingColor, Color darkBg,
            bool  hasZone
        );
    }
}
