/*
 * Turns the controller's pressure frames into a history of completed presses and sums them up as
 * percentages. Initialize subscribes OnMatrixUpdated, which runs a per-cell state machine. A press
 * starts when a reading is at least 50 above the cell baseline and keeps its highest value while
 * it stays there. When the reading falls back, CommitEntry records the press, only for cells that
 * have a zone. GetPalpationStats takes each cell's strongest committed press and grades it against
 * the pain threshold and the visualizer's excess range. Dispose unsubscribes and clears the
 * history.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core.Livepalp
{
    /// <summary>
    /// Records palpation events and generates palpation reports.
    /// Subscribes to LivePalpController to accumulate data over time.
    /// </summary>
    public class LivePalpReportController
    {
        readonly LivePalpController _controller;

        [Serializable]
        public struct PalpationEntry
        {
            public int cellId;
            public int row;
            public int col;
            public string organName;
            public float peakForce;
            public DateTime Timestamp;
            public float duration; // seconds contact lasted above threshold
        }

        /// <summary>
        /// All four values are whole percentages: Palpated is a share of zone cells, and the other
        /// three are shares of palpated cells.
        /// </summary>
        public struct PalpationStats
        {
            public int Palpated;
            public int Excessive;
            public int Normal;
            public int Insufficient;
        }

        const float PressureThreshold = 50f; // filters sensor noise
        
        readonly List<PalpationEntry> _history = new();
        readonly CellTrackingState[] _cellState = new CellTrackingState[LivePalpController.GridCells];

        public LivePalpReportController(LivePalpController controller) => _controller = controller;

        public void Initialize()
        {
            // Skipped when no controller is present; Dispose makes the same check, so subscribe
            // and unsubscribe stay paired.
            if (_controller)
                _controller.OnMatrixUpdated += OnMatrixUpdated;
        }

        public void Dispose()
        {
            if (_controller)
                _controller.OnMatrixUpdated -= OnMatrixUpdated;
            ClearHistory();
        }

        public PalpationStats GetPalpationStats()
        {
            var maxExcessPerCell = new float[LivePalpController.GridCells];
            // Presses still in progress are not counted, since an entry exists only after release.
            foreach (var entry in _history)
                if (entry.peakForce > maxExcessPerCell[entry.cellId])
                    maxExcessPerCell[entry.cellId] = entry.peakForce;

            float pain = _controller.PainThreshold;
            float maxExcess = _controller.Visualizer?.MaxExcess ?? 300f;
            int total = 0, palpatedCount = 0, excessive = 0, normal = 0, insufficient = 0;

            for (int i = 0; i < LivePalpController.GridCells; i++)
            {
                // Only cells with a zone count toward the total.
                if (LivePalpController.GetZone(i) == null) continue;
                total++;
                if (maxExcessPerCell[i] < pain) continue;
                palpatedCount++;
                // Example with pain 100 and maxExcess 300: a peak of 340 gives 0.8, excessive; 200
                // gives 0.33, normal; 130 gives 0.1, insufficient; a peak of 90 is not palpated.
                float norm = Mathf.Clamp01((maxExcessPerCell[i] - pain) / maxExcess);
                if (norm >= 0.7f) excessive++;
                else if (norm >= 0.2f) normal++;
                else insufficient++;
            }
            // Each share is rounded on its own, so three equal thirds give 33 each and the three
            // can add up to less than 100.
            return new PalpationStats
            {
                Palpated = total > 0 ? Mathf.RoundToInt(palpatedCount * 100f / total) : 0,
                Excessive = palpatedCount > 0 ? Mathf.RoundToInt(excessive * 100f / palpatedCount) : 0,
                Normal = palpatedCount > 0 ? Mathf.RoundToInt(normal * 100f / palpatedCount) : 0,
                Insufficient = palpatedCount > 0 ? Mathf.RoundToInt(insufficient * 100f / palpatedCount) : 0
            };
        }

        public void ClearHistory()
        {
            _history.Clear();
            // Wiping the tracking state drops any press in progress without recording an entry.
            Array.Clear(_cellState, 0, LivePalpController.GridCells);
        }

        void OnMatrixUpdated(int[] matrix)
        {
            var now = DateTime.Now;
            for (int i = 0; i < LivePalpController.GridCells; i++)
            {
                // Example: a reading of 180 on a baseline of 120 gives 60, which meets the
                // threshold of 50, so a press starts or continues.
                float rel = matrix[i] - _controller.GetCellBaseline(i);
                bool above = rel >= PressureThreshold;

                ref CellTrackingState s = ref _cellState[i];

                if (above && !s.Active)
                {
                    s.Active = true;
                    s.PeakForce = rel;
                    s.OnsetTime = now;
                    s.OnsetWallTime = DateTime.Now;
                }
                else if (above)
                {
                    if (rel > s.PeakForce) s.PeakForce = rel;
                }
                else if (s.Active)
                {
                    s.Active = false;
                    // The release frame's time ends the duration, so a press seen on frames at
                    // 0.00 s and 0.05 s and gone at 0.10 s lasts 0.10 s.
                    CommitEntry(i, s.PeakForce, s.OnsetTime, s.OnsetWallTime, now);
                }
            }
        }

        struct CellTrackingState
        {
            public bool Active;
            public float PeakForce;
            public DateTime OnsetTime;
            public DateTime OnsetWallTime;
        }

        void CommitEntry(int cellId, float force, DateTime onsetTime, DateTime wallTime, DateTime releaseTime)
        {
            // Presses on cells without a zone are dropped.
            if (string.IsNullOrEmpty(LivePalpController.GetZone(cellId))) return;
            _history.Add(new PalpationEntry
            {
                cellId = cellId,
                row = cellId / LivePalpController.GridCols,
                col = cellId % LivePalpController.GridCols,
                organName = LivePalpController.GetZone(cellId) ?? "Unknown",
                peakForce = force,
                Timestamp = wallTime,
                duration = (float)(releaseTime - onsetTime).TotalSeconds
            });
        }
    }
}
