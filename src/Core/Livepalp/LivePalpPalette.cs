using UnityEngine;

namespace Core.Livepalp
{
    public static class LivePalpPalette
    {
        // Below MidThreshold: White → Blue; above: Blue → Red
        const float MidThreshold = 0.4f;

        /// <summary>
        /// Example: norm 0.2 is halfway from white to blue; norm 0.7 is halfway from blue to soft
        /// red. norm is expected in 0..1.
        /// </summary>
        public static Color HeatGradient(float norm) =>
            norm < MidThreshold
                ? Color.Lerp(Low, Mid, norm / MidThreshold)
                : Color.Lerp(Mid, High, (norm - MidThreshold) / (1f - MidThreshold));

        // BG — cell outside any zone: dark slate-blue, fully transparent.
        public static readonly Color DarkBg = new(0.101960786f, 0.101960786f, 0.18039216f, 0f);
        // BG — no-data cell: very dark crimson.
        public static readonly Color NoDataBg = new(0.078431375f, 0.019607844f, 0.019607844f, 0);
        // HeatMap colors
        static readonly Color Low = Color.white;
        static readonly Color Mid = Color.blue;
        static readonly Color High = new(1f, 0.41960785f, 0.41960785f); // soft red, not aggressive crimson
    }
}
