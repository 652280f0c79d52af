// Stand-in for UnityEngine.RuntimeAnimatorController: a plain stand-in written from this program's callers.
// A controller is a list of clips.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        private readonly List<AnimationClip> _clips = new List<AnimationClip>();

        public virtual AnimationClip[] animationClips { get { return _clips.ToArray(); } }
    }
}
