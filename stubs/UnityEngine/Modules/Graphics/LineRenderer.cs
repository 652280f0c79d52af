// Stand-in for UnityEngine.LineRenderer: a plain stand-in written from this program's callers. Keeps its
// positions and settings; nothing is drawn.
using System;

namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[2];

        public int positionCount { get { return _positions.Length; } set { Array.Resize(ref _positions, Math.Max(0, value)); } }
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public AnimationCurve widthCurve { get; set; }
        public Gradient colorGradient { get; set; }

        public void SetPosition(int index, Vector3 position) { _positions[index] = position; }
        public Vector3 GetPosition(int index) { return _positions[index]; }
        public void SetPositions(Vector3[] positions) { _positions = (Vector3[])(positions ?? new Vector3[0]).Clone(); }

        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, _positions.Length);
            Array.Copy(_positions, positions, n);
            return n;
        }
    }
}
