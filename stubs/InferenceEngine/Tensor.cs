// Stands in for the inference engine's tensors: a plain stand-in written from this program's
// callers. Data lives in a managed array on the CPU; Upload writes into it, reading back clones it.
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Unity.InferenceEngine
{
    public abstract class Tensor : IDisposable
    {
        public TensorShape shape { get; protected set; }

        public abstract DataType dataType { get; }

        public bool disposed { get; private set; }

        public bool pinned { get; private set; }

        /// <summary>Keeps the tensor's data on its backend (here: always the CPU array).</summary>
        public void Pin()
        {
            pinned = true;
        }

        public abstract Tensor CloneTensor();

        /// <summary>A copy of the tensor whose data can be read on the CPU.</summary>
        public Task<Tensor> ReadbackAndCloneAsync()
        {
            return Task.FromResult(CloneTensor());
        }

        public void Dispose()
        {
            disposed = true;
        }
    }

    public class Tensor<T> : Tensor where T : unmanaged
    {
        private T[] _data;

        public Tensor(TensorShape shape, bool clearOnInit = true)
        {
            this.shape = shape;
            _data = new T[shape.length];
            dataOnBackend = new TensorData(this);
        }

        public Tensor(TensorShape shape, T[] srcData, int dataStartIndex = 0) : this(shape)
        {
            Array.Copy(srcData, dataStartIndex, _data, 0, Math.Min(_data.Length, srcData.Length - dataStartIndex));
        }

        public override DataType dataType => typeof(T) == typeof(int) ? DataType.Int : DataType.Float;

        public TensorData dataOnBackend { get; }

        internal T[] Data => _data;

        public T this[int index]
        {
            get => _data[index];
            set => _data[index] = value;
        }

        /// <summary>Changes the shape; the storage grows when the new shape needs more room.</summary>
        public void Reshape(TensorShape newShape)
        {
            if (newShape.length > _data.Length)
            {
                Array.Resize(ref _data, newShape.length);
            }
            shape = newShape;
        }

        public T[] DownloadToArray()
        {
            var copy = new T[shape.length];
            Array.Copy(_data, copy, copy.Length);
            return copy;
        }

        public override Tensor CloneTensor()
        {
            return new Tensor<T>(shape, DownloadToArray());
        }

        public sealed class TensorData
        {
            private readonly Tensor<T> _owner;

            internal TensorData(Tensor<T> owner)
            {
                _owner = owner;
            }

            /// <summary>Writes the first srcCount values (a NativeArray is enumerable).</summary>
            public void Upload<TData>(IEnumerable<TData> data, int srcCount) where TData : unmanaged
            {
                if (typeof(TData) != typeof(T))
                {
                    throw new InvalidOperationException($"Cannot upload {typeof(TData).Name} data to a {typeof(T).Name} tensor");
                }
                var i = 0;
                foreach (var value in data)
                {
                    if (i >= srcCount)
                    {
                        break;
                    }
                    _owner._data[i++] = (T)(object)value;
                }
            }
        }
    }
}
