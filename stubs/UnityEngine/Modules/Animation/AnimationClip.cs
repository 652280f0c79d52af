// Stand-ins for UnityEngine.Motion, AnimationClip, RuntimeAnimatorController and AnimatorOverrideController:
// plain stand-ins written from this program's callers. A controller is a list of clips.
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
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool isLooping { get; set; }
        public bool legacy { get; set; }
        public bool empty { get { return false; } }
    }

    public class RuntimeAnimatorController : Object
    {
        private readonly List<AnimationClip> _clips = new List<AnimationClip>();

        public virtual AnimationClip[] animationClips { get { return _clips.ToArray(); } }

        // The stand-in's own way to give a controller clips, as an asset would carry them.
        public void AddClip(AnimationClip clip)
        {
            if (clip != null) _clips.Add(clip);
        }
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly Dictionary<string, AnimationClip> _overrides = new Dictionary<string, AnimationClip>();

        public AnimatorOverrideController() { }

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            runtimeAnimatorController = controller;
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public int overridesCount { get { return runtimeAnimatorController?.animationClips.Length ?? 0; } }

        public AnimationClip this[string name]
        {
            get { return _overrides.TryGetValue(name, out var c) ? c : runtimeAnimatorController?.animationClips.FirstOrDefault(a => a.name == name); }
            set { _overrides[name] = value; }
        }

        public AnimationClip this[AnimationClip clip]
        {
            get { return clip == null ? null : this[clip.name]; }
            set { if (clip != null) _overrides[clip.name] = value; }
        }

        public override AnimationClip[] animationClips
        {
            get { return (runtimeAnimatorController?.animationClips ?? new AnimationClip[0]).Select(c => this[c.name] ?? c).ToArray(); }
        }

        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            overrides.Clear();
            foreach (var c in runtimeAnimatorController?.animationClips ?? new AnimationClip[0])
                overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(c, _overrides.TryGetValue(c.name, out var o) ? o : null));
        }

        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            foreach (var kv in overrides) this[kv.Key] = kv.Value;
        }
    }
}
