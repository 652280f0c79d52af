// Stand-in for UnityEngine.AnimatorControllerParameter: a plain stand-in written from this program's callers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public int nameHash { get { return Animator.StringToHash(name); } }
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }
}
