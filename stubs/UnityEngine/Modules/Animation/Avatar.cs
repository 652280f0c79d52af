// Stand-in for UnityEngine.Avatar and its description (HumanDescription, HumanBone, SkeletonBone,
// HumanLimit): plain stand-ins written from this program's callers. A blank avatar maps no bones.
using System;

namespace UnityEngine
{
    public struct HumanLimit
    {
        public Vector3 min;
        public Vector3 max;
        public Vector3 center;
        public float axisLength;
        public bool useDefaultValues;
    }

    public struct HumanBone
    {
        public string boneName;
        public string humanName;
        public HumanLimit limit;
    }

    public struct SkeletonBone
    {
        public string name;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;
    }

    public struct HumanDescription
    {
        public HumanBone[] human;
        public SkeletonBone[] skeleton;
    }

    public class Avatar : Object
    {
        private HumanDescription _description = new HumanDescription { human = Array.Empty<HumanBone>(), skeleton = Array.Empty<SkeletonBone>() };

        public bool isValid { get { return _description.human.Length > 0 || _description.skeleton.Length > 0; } }
        public bool isHuman { get { return _description.human.Length > 0; } }
        public HumanDescription humanDescription { get { return _description; } }

        internal void SetDescription(HumanDescription description)
        {
            _description = description;
            _description.human ??= Array.Empty<HumanBone>();
            _description.skeleton ??= Array.Empty<SkeletonBone>();
        }
    }
}
