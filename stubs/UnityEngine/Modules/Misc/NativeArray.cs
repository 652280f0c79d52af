// Stand-in for Unity.Collections.NativeArray<T>, Allocator and NativeArrayOptions: plain stand-ins written
// from this program's callers. The array lives in a managed array.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator { Invalid = 0, None = 1, Temp = 2, TempJob = 3, Persistent = 4, AudioKernel = 5 }

    public enum NativeArrayOptions { UninitializedMemory = 0, ClearMemory = 1 }

    public struct NativeArray<T> : IDisposable, IEnumerable<T>, IEquatable<NativeArray<T>> where T : struct
    {
        private T[] _items;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length), "Length must be >= 0");
            if (allocator <= Allocator.None) throw new ArgumentException("Allocator must be Temp, TempJob or Persistent", nameof(allocator));
            _items = new T[length];
        }

        public NativeArray(T[] array, Allocator allocator) : this(array?.Length ?? 0, allocator)
        {
            Array.Copy(array, _items, _items.Length);
        }

        public NativeArray(NativeArray<T> array, Allocator allocator) : this(array.ToArray(), allocator) { }
        public int Length { get { return Items.Length; } }

        private T[] Items
        {
            get
            {
                if (_items == null) throw new ObjectDisposedException("The NativeArray has been deallocated, it is not allowed to access it");
                return _items;
            }
        }

        public T this[int index]
        {
            get { return Items[index]; }
            set { Items[index] = value; }
        }

        /// <summary>
        /// Only this copy of the struct loses its array: other copies keep working and a second
        /// Dispose does not throw, while Unity's safety checks invalidate every copy and throw on a
        /// repeated Dispose.
        /// </summary>
        public void Dispose() { _items = null; }
        public T[] ToArray() { return (T[])Items.Clone(); }

        public IEnumerator<T> GetEnumerator() { return ((IEnumerable<T>)Items).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        public bool Equals(NativeArray<T> other) { return ReferenceEquals(_items, other._items); }
        public override bool Equals(object obj) { return obj is NativeArray<T> o && Equals(o); }
        public override int GetHashCode() { return _items?.GetHashCode() ?? 0; }
    }
}
