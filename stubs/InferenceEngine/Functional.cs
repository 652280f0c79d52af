// Stands in for the inference engine's functional API (FunctionalGraph, FunctionalTensor,
// Functional): a plain stand-in written from this program's callers. A graph is kept as
// functions over the input tensors and compiled into a Model that runs on the CPU.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Unity.InferenceEngine
{
    /// <summary>
    /// DOTween is not involved here: this is the inference engine's FunctionalTensor, and this stub
    /// gives it no arithmetic operators or indexers, which the engine's FunctionalTensor has.
    /// </summary>
    public class FunctionalTensor
    {
        internal FunctionalTensor(DataType dataType, Func<Tensor[], Tensor> evaluate)
        {
            this.dataType = dataType;
            Evaluate = evaluate;
        }

        public DataType dataType { get; }

        internal Func<Tensor[], Tensor> Evaluate { get; }
    }

    public class FunctionalGraph
    {
        private readonly List<(DataType type, DynamicTensorShape shape)> _inputs = new List<(DataType, DynamicTensorShape)>();

        public FunctionalTensor AddInput(DataType dataType, DynamicTensorShape shape)
        {
            var index = _inputs.Count;
            _inputs.Add((dataType, shape));
            return new FunctionalTensor(dataType, inputs =>
            {
                var tensor = inputs[index];
                if (tensor.dataType != dataType || !shape.Accepts(tensor.shape))
                {
                    throw new ArgumentException($"Input {index} has type {tensor.dataType} and shape {tensor.shape}, which the model does not take");
                }
                return tensor;
            });
        }

        public Model Compile(params FunctionalTensor[] outputs)
        {
            // Here the compiled model is a closure that evaluates every output again from the
            // input tensors on each run. The engine instead builds a Model of layers that a Worker
            // runs on the chosen backend.
            return new Model(null, inputs => outputs.Select(o => o.Evaluate(inputs)).ToArray(), _inputs.Count);
        }
    }

    public static class Functional
    {
        /// <summary>Index of the largest value along an axis (the first one on ties).</summary>
        public static FunctionalTensor ArgMax(FunctionalTensor input, int dim = 0, bool keepdim = false)
        {
            return new FunctionalTensor(DataType.Int, inputs => ArgMax(input.Evaluate(inputs), dim, keepdim));
        }

        private static Tensor<int> ArgMax(Tensor tensor, int dim, bool keepdim)
        {
            var values = tensor is Tensor<float> f ? f.Data : ((Tensor<int>)tensor).Data.Select(v => (float)v).ToArray();
            var dims = tensor.shape.ToArray();
            var axis = dim < 0 ? dim + dims.Length : dim;
            var outer = dims.Take(axis).Aggregate(1, (a, b) => a * b);
            var inner = dims.Skip(axis + 1).Aggregate(1, (a, b) => a * b);
            var size = dims[axis];
            var result = new int[outer * inner];
            for (var o = 0; o < outer; o++)
            {
                for (var i = 0; i < inner; i++)
                {
                    var best = 0;
                    for (var k = 1; k < size; k++)
                    {
                        if (values[(o * size + k) * inner + i] > values[(o * size + best) * inner + i])
                        {
                            best = k;
                        }
                    }
                    result[o * inner + i] = best;
                }
            }
            var outDims = dims.ToList();
            if (keepdim)
            {
                outDims[axis] = 1;
            }
            else
            {
                outDims.RemoveAt(axis);
            }
            return new Tensor<int>(new TensorShape(outDims.ToArray()), result);
        }
    }
}
