/*
 * Holds one row from JSON with a contact point name, a position and a rotation of three floats
 * each, and the names of a bone and a human bone.
 */
using Newtonsoft.Json;

namespace Core.Books.V2.Source
{
    public class Cp
    {
        /// <summary>
        /// Every property here is marked Required.Always, so Json.NET throws when a row lacks any
        /// of these keys or has null for one.
        /// </summary>
        [JsonProperty(PropertyName = "id", Required = Required.Always)]
        public int Id;
        [JsonProperty(PropertyName = "contact_point", Required = Required.Always)]
        public string ContactPoint;
        [JsonProperty(PropertyName = "pos_x", Required = Required.Always)]
        public float PosX;
        [JsonProperty(PropertyName = "pos_y", Required = Required.Always)]
        public float PosY;
        [JsonProperty(PropertyName = "pos_z", Required = Required.Always)]
        public float PosZ;
        [JsonProperty(PropertyName = "rot_x", Required = Required.Always)]
        public float RotX;
        [JsonProperty(PropertyName = "rot_y", Required = Required.Always)]
        public float RotY;
        [JsonProperty(PropertyName = "rot_z", Required = Required.Always)]
        public float RotZ;
        [JsonProperty(PropertyName = "bone", Required = Required.Always)]
        public string Bone;
        [JsonProperty(PropertyName = "human_bone", Required = Required.Always)]
        public string HumanBone;
    }
}
