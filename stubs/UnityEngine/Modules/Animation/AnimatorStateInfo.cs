// Stand-in for UnityEngine.AnimatorStateInfo: a plain stand-in written from this program's callers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string Name;
        internal string LayerName;
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }

        public bool IsName(string name) { return name == Name || name == LayerName + "." + Name; }
    }
}
