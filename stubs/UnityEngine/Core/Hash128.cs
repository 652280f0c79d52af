// Stand-in for UnityEngine.Hash128: a plain stand-in written from this program's callers.
// A 128-bit hash (MD5 of the UTF-8 text here); ToString gives 32 hex digits.
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    [Serializable]
    public struct Hash128 : IComparable<Hash128>, IEquatable<Hash128>
    {
        private ulong _u0;
        private ulong _u1;

        public Hash128(ulong u64_0, ulong u64_1) { _u0 = u64_0; _u1 = u64_1; }

        public static Hash128 Compute(string data) { return Compute(Encoding.UTF8.GetBytes(data ?? "")); }

        public static Hash128 Compute(byte[] data)
        {
            // Unity's Compute uses a different hash function, so a value made here will not equal
            // Unity's for the same input.
            var h = MD5.HashData(data ?? new byte[0]);
            return new Hash128(BitConverter.ToUInt64(h, 0), BitConverter.ToUInt64(h, 8));
        }

        public override string ToString() { return _u0.ToString("x16") + _u1.ToString("x16"); }
        public int CompareTo(Hash128 o) { int c = _u0.CompareTo(o._u0); return c != 0 ? c : _u1.CompareTo(o._u1); }
        public bool Equals(Hash128 o) { return _u0 == o._u0 && _u1 == o._u1; }
        public override bool Equals(object obj) { return obj is Hash128 h && Equals(h); }
        public override int GetHashCode() { return _u0.GetHashCode() ^ _u1.GetHashCode(); }
        public static bool operator ==(Hash128 a, Hash128 b) { return a.Equals(b); }
        public static bool operator !=(Hash128 a, Hash128 b) { return !a.Equals(b); }
        public static bool operator <(Hash128 a, Hash128 b) { return a.CompareTo(b) < 0; }
        public static bool operator >(Hash128 a, Hash128 b) { return a.CompareTo(b) > 0; }
    }
}
