// Stand-in for UnityEngine.AvatarBuilder: a plain stand-in written from this program's callers. Builds
// avatars from a description; no skeleton is checked here.
using System;

namespace UnityEngine
{
    public static class AvatarBuilder
    {
        public static Avatar BuildHumanAvatar(GameObject go, HumanDescription humanDescription)
        {
            var avatar = new Avatar { name = go != null ? go.name : "" };
            avatar.SetDescription(humanDescription);
            return avatar;
        }

        public static Avatar BuildGenericAvatar(GameObject go, string rootMotionTransformName)
        {
            return new Avatar { name = go != null ? go.name : "" };
        }
    }
}
