// Stands in for the inference engine's TensorShape and DynamicTensorShape: a plain stand-in written
// from this program's callers.
using System;
using System.Linq;

namespace Unity.InferenceEngine
{
    public readonly struct TensorShape
    {
        private readonly int[] _dimensions;

        /// <summary>
        /// This stub accepts a shape of any rank, while the inference engine's TensorShape holds at
        /// most 8 dimensions.
        /// </summary>
        public TensorShape(params int[] dimensions)
        {
            if (dimensions.Any(d => d < 0))
            {
                throw new ArgumentException("A tensor dimension cannot be negative");
            }
            _dimensions = (int[])dimensions.Clone();
        }

        public int rank => _dimensions?.Length ?? 0;

        public int length => _dimensions == null ? 0 : _dimensions.Aggregate(1, (a, b) => a * b);

        public int this[int axis] => _dimensions[axis < 0 ? axis + rank : axis];

        public int[] ToArray() => (int[])(_dimensions ?? new int[0]).Clone();

        public override string ToString() => "(" + string.Join(", ", _dimensions ?? new int[0]) + ")";
    }

    /// <summary>A shape whose dimensions may be unknown (-1) until a tensor is given.</summary>
    public readonly struct DynamicTensorShape
    {
        private readonly int[] _dimensions;

        public DynamicTensorShape(params int[] dimensions)
        {
            _dimensions = (int[])dimensions.Clone();
        }

        public int rank => _dimensions.Length;

        public bool Accepts(TensorShape shape)
        {
            if (shape.rank != rank)
            {
                return false;
            }
            for (var i = 0; i < rank; i++)
            {
                if (_dimensions[i] >= 0 && _dimensions[i] != shape[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
