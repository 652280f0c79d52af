/*
 * Builds a per-cell baseline for a 256-cell matrix by averaging 60 frames passed to Accumulate,
 * then raises OnComplete. Reset starts a new run, and GetBaseline returns 0 until a baseline
 * exists.
 */
using System;

namespace Core.Livepalp
{
    // Accumulates raw sensor frames until calibration is complete.
    internal class LivePalpCalibration
    {
        private const int MatrixSize        = 256;
        private const int CalibrationFrames = 60;

        private readonly float[] _baseline = new float[MatrixSize];
        private readonly float[] _accum    = new float[MatrixSize];
        private int _frames;

        public bool IsCalibrated { get; private set; }

        public event Action OnComplete;

        public void Reset()
        {
            IsCalibrated = false;
            _frames      = 0;
            // _baseline is left as is, but GetBaseline hides it while IsCalibrated is false.
            Array.Clear(_accum, 0, MatrixSize);
        }

        /// <summary>
        /// values must hold at least 256 entries, and each is added to its cell's running sum.
        /// </summary>
        public void Accumulate(int[] values)
        {
            for (int i = 0; i < MatrixSize; i++)
                _accum[i] += values[i];

            if (++_frames >= CalibrationFrames)
            {
                for (int i = 0; i < MatrixSize; i++)
                    _baseline[i] = _accum[i] / CalibrationFrames;

                IsCalibrated = true;
                OnComplete?.Invoke();
            }
        }

        public float GetBaseline(int cellIndex)
            => IsCalibrated && cellIndex >= 0 && cellIndex < MatrixSize
                ? _baseline[cellIndex] : 0f;
    }
}
