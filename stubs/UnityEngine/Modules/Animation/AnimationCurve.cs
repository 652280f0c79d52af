// Stand-in for UnityEngine.AnimationCurve and Keyframe: plain stand-ins written from this
// program's callers. Evaluate interpolates linearly between keys and clamps outside them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{

    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        private List<Keyframe> _keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            _keys = (keys ?? new Keyframe[0]).OrderBy(k => k.time).ToList();
        }

        public AnimationCurve() : this(new Keyframe[0]) { }

        public float Evaluate(float time)
        {
            if (_keys.Count == 0) return 0f;
            if (time <= _keys[0].time) return _keys[0].value;
            var last = _keys[_keys.Count - 1];
            if (time >= last.time) return last.value;
            for (int i = 1; i < _keys.Count; i++)
            {
                var b = _keys[i];
                if (time > b.time) continue;
                var a = _keys[i - 1];
                float span = b.time - a.time;
                return span <= 0f ? b.value : a.value + (b.value - a.value) * (time - a.time) / span;
            }
            return last.value;
        }
        /// <summary>
        /// The two keys get zero tangents, but Evaluate here ignores tangents, so this gives a
        /// straight line between the ends rather than Unity's eased S-shape.
        /// </summary>
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) { return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd)); }
    }
}
