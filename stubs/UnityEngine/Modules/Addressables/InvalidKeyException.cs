// Stand-in for UnityEngine.AddressableAssets.InvalidKeyException: a plain stand-in written from this
// program's callers. The error of a load whose key no catalog holds.
using System;

namespace UnityEngine.AddressableAssets
{
    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(object key) : this(key, typeof(object)) { }

        public InvalidKeyException(object key, Type type)
        {
            Key = key;
            Type = type;
        }

        public object Key { get; }
        public Type Type { get; }
        public override string Message { get { return $"No Location found for Key={Key}, Type={Type}"; } }
    }
}
