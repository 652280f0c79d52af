// Stand-in for UnityEngine.AnimatorOverrideController: a plain stand-in written from this program's callers.
// Clips are overridden by name.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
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
