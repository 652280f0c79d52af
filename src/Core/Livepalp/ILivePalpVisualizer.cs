/*
 * Declares how a controller drives a grid display: activation with a LivePalpController, loading
 * and lattice toggles, starting and stopping palpation against a root Transform, colouring cells
 * by integer grid coordinates, and an awaitable screenshot capture.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.Livepalp
{
    /// <summary>
    /// Draws pad cells by grid position; crosses are toggled as a group.
    /// </summary>
    public interface ILivePalpVisualizer
    {
        float MaxExcess { get; }

        void Activate(LivePalpController controller);
        void Deactivate();
        void ShowLoading();
        void HideLoading();
        void Reset();
        void ToggleLattice(bool value);
        void StartPalpation(Transform abdRoot, Vector3 localPos, Vector3 localRot);
        void StopPalpation();

        void Clear();
        void ShowAll(List<Vector2Int> zones, Color color);
        void ShowZone(Vector2Int zone, Color color);
        void ShowMany(List<Vector2Int> zones, Color color);
        void HighlightMany(List<Vector2Int> zones, Color color);
        void SetCrossesVisible(bool visible);
        /// <summary>
        /// The string result comes through a UniTask, so callers must await it before using the
        /// value.
        /// </summary>
        UniTask<string> CaptureHistoryScreenshotAsync();
    }
}
