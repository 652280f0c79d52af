// Stand-ins for UnityEngine.Motion and AnimationClip: plain stand-ins written from this program's callers.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Motion : Object
    {
    }

    public sealed class AnimationClip : Motion
    {
        private float _length = 1f;

        public float length { get { return _length; } set { _length = value; } }
        public bool isLooping { get; set; }
    }
}
