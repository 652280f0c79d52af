/*
 * Maps a Cp source row to an immutable contact point holding its name and bone names. Position and
 * rotation are packed into Vector3 values from their separate x, y and z columns. From is the only
 * way to create one, since the constructor is private.
 */
using Core.Books.V2.Source;
using UnityEngine;

namespace Core.Books.V2
{
    public class ContactPointRef
    {
        public readonly int Id;
        public readonly string Name;
        public readonly string Bone;
        public readonly string HumanBone;
        public readonly Vector3 Position;
        public readonly Vector3 Rotation;

        private ContactPointRef(int id, string name, string bone, string humanBone, Vector3 position, Vector3 rotation)
        {
            Id = id;
            Name = name;
            Bone = bone;
            HumanBone = humanBone;
            Position = position;
            Rotation = rotation;
        }

        public static ContactPointRef From(Source.Cp cp)
        {
            return new ContactPointRef(
                cp.Id,
                cp.ContactPoint,
                cp.Bone,
                cp.HumanBone,
                new Vector3(cp.PosX, cp.PosY, cp.PosZ),
                new Vector3(cp.RotX, cp.RotY, cp.RotZ)
            );
        }
    }
}
