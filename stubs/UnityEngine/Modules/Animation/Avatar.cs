// Stand-in for UnityEngine.Avatar and its description (HumanDescription, HumanBone, SkeletonBone,
// HumanLimit): plain stand-ins written from this program's callers. A blank avatar maps no bones; a
// humanoid one (a placeholder model's, see Animator.avatar) maps each humanoid bone it is given.
using System;

namespace UnityEngine
{

    public struct HumanBone
    {
        public string boneName;
        public string humanName;
    }

    public struct SkeletonBone
    {
    }

    public struct HumanDescription
    {
        public HumanBone[] human;
        public SkeletonBone[] skeleton;
    }

    public class Avatar : Object
    {
        private HumanDescription _description = new HumanDescription { human = Array.Empty<HumanBone>(), skeleton = Array.Empty<SkeletonBone>() };
        public HumanDescription humanDescription { get { return _description; } }

        public Avatar() { }
        internal Avatar(HumanBone[] human) { _description.human = human; }
    }
}
