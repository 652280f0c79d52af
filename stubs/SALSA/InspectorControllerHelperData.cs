// Stands in for SALSA's InspectorControllerHelperData and TformBase: a plain stand-in written from
// this program's callers. It keeps what one part of an expression drives: a blend shape of a
// skinned mesh, or a bone moved between two stored poses.
using UnityEngine;

namespace CrazyMinnow.SALSA
{
    public class TformBase
    {
        public Vector3 pos;
        public Quaternion rot = Quaternion.identity;
        public Vector3 scale = Vector3.one;

        public TformBase()
        {
        }

        public TformBase(Vector3 pos, Quaternion rot, Vector3 scale)
        {
            this.pos = pos;
            this.rot = rot;
            this.scale = scale;
        }
    }

    public class InspectorControllerHelperData
    {
        public SkinnedMeshRenderer smr;
        public int blendIndex;
        public float minShape;
        public float maxShape = 1f;
        public Transform bone;
        public TformBase startTform = new TformBase();
        public TformBase endTform = new TformBase();

        /// <summary>Stores the bone's current local pose as the rest pose.</summary>
        public void StoreStartTform()
        {
            startTform = new TformBase(bone.localPosition, bone.localRotation, bone.localScale);
        }

        /// <summary>Stores the bone's current local pose as the target pose.</summary>
        public void StoreEndTform()
        {
            endTform = new TformBase(bone.localPosition, bone.localRotation, bone.localScale);
        }

        public InspectorControllerHelperData Clone()
        {
            var copy = (InspectorControllerHelperData)MemberwiseClone();
            copy.startTform = new TformBase(startTform.pos, startTform.rot, startTform.scale);
            copy.endTform = new TformBase(endTform.pos, endTform.rot, endTform.scale);
            return copy;
        }
    }
}
