// Stands in for ModestTree.Util.ValuePair (shipped with Zenject): a plain stand-in written from this
// program's callers; the container keeps its execution orders in these.
using System.Collections.Generic;

namespace ModestTree.Util
{
    public class ValuePair<T1, T2>
    {
        public ValuePair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }

        public T1 First { get; }
        public T2 Second { get; }

        public override bool Equals(object obj)
        {
            return obj is ValuePair<T1, T2> other && EqualityComparer<T1>.Default.Equals(First, other.First)
                                                  && EqualityComparer<T2>.Default.Equals(Second, other.Second);
        }

        public override int GetHashCode()
        {
            return (First?.GetHashCode() ?? 0) * 31 + (Second?.GetHashCode() ?? 0);
        }
    }
}
