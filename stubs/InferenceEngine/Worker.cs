// Stands in for the inference engine's Worker: a plain stand-in written from this program's
// callers. It runs models built with FunctionalGraph on the CPU; for a model loaded from a file it
// reports, when scheduled, that no engine can run it here.
using System;
using System.Collections.Generic;

namespace Unity.InferenceEngine
{
    public class Worker : IDisposable
    {
        private readonly Model _model;
        private readonly Dictionary<string, Tensor> _namedInputs = new Dictionary<string, Tensor>();
        private Tensor[] _outputs = new Tensor[0];
        private bool _disposed;

        public Worker(Model model, BackendType backendType)
        {
            _model = model ?? throw new ArgumentNullException(nameof(model));
            this.backendType = backendType;
        }

        public BackendType backendType { get; }

        public void SetInput(string name, Tensor input)
        {
            _namedInputs[name] = input;
        }

        public void Schedule(params Tensor[] inputs)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(Worker));
            }
            if (_model.Run == null)
            {
                throw new InvalidOperationException(
                    $"No inference engine is available to run the model loaded from {_model.SourcePath}");
            }
            if (inputs.Length == 0)
            {
                inputs = new List<Tensor>(_namedInputs.Values).ToArray();
            }
            if (inputs.Length != _model.InputCount)
            {
                throw new ArgumentException($"The model takes {_model.InputCount} inputs, {inputs.Length} given");
            }
            _outputs = _model.Run(inputs);
        }

        public Tensor PeekOutput()
        {
            return _outputs.Length > 0 ? _outputs[0] : null;
        }

        public Tensor PeekOutput(string name)
        {
            // Models built in code name their outputs output_0, output_1, ...
            return name != null && name.StartsWith("output_") && int.TryParse(name.Substring(7), out var i) && i < _outputs.Length
                ? _outputs[i]
                : null;
        }

        public void Dispose()
        {
            _disposed = true;
            _outputs = new Tensor[0];
        }
    }
}
