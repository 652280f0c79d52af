// Stand-in for UniTask's AsyncUnit (the "no value" result): a plain stand-in written from this
// program's callers.
using System;

namespace Cysharp.Threading.Tasks
{
    public readonly struct AsyncUnit : IEquatable<AsyncUnit>
    {
        public static readonly AsyncUnit Default = new AsyncUnit();

        public bool Equals(AsyncUnit other) => true;

        public override bool Equals(object obj) => obj is AsyncUnit;

        public override int GetHashCode() => 0;

        public override string ToString() => "()";
    }
}
