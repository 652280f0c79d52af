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

        public int fullPathHash { get { return Animator.StringToHash(LayerName + "." + Name); } }
        public int shortNameHash { get { return Animator.StringToHash(Name); } }
        public int nameHash { get { return fullPathHash; } }
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public float speed { get; internal set; }
        public float speedMultiplier { get { return 1f; } }
        public int tagHash { get { return 0; } }
        public bool loop { get; internal set; }

        public bool IsName(string name) { return name == Name || name == LayerName + "." + Name; }
        public bool IsTag(string tag) { return false; }
    }
}
