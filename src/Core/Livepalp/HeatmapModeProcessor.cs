/*
 * Abstract base for display modes that colour cells on a heat scale. Subclasses supply the cross,
 * saving and colour rules, and can turn an excess into a gradient colour through HeatColor.
 */
using UnityEngine;

namespace Core.Livepalp
{
    public abstract class HeatmapModeProcessor : ILivePalpModeProcessor
    {
        public abstract bool ShouldShowCross(bool wasFlashed, bool isFlashingZone);
        public abstract bool SavesPeakExcess { get; }
        public abstract bool SavesPainFlash { get; }

        public abstract Color GetCellColor(float currentExcess, float peakExcess,
            bool wasFlashed, bool isFlashingZone,
            float painThreshold, float maxExcess,
            Color zoneRestingColor, Color darkBg, bool hasZone);

        /// <summary>
        /// Excess is divided by maxExcess and clamped to 0..1. For example, 3 of a maximum 6 gives
        /// gradient position 0.5; anything above maxExcess saturates at 1, and negative excess sits
        /// at 0.
        /// </summary>
        protected Color HeatColor(float excess, float maxExcess)
            => LivePalpPalette.HeatGradient(Mathf.Clamp01(excess / maxExcess));
    }
}
