using System;
using Newtonsoft.Json;

namespace Core.Api.Helpdesk
{
    /// <summary>
    /// One message of the support chat, from the user or from the operator. Two messages are equal when
    /// their id, text and author match, so a message reloaded from the server or the cache equals the one
    /// that was sent.
    /// </summary>
    public class SupportChatMessageData : IEquatable<SupportChatMessageData>
    {
        [JsonProperty(PropertyName = "id")]
        public string Id = Guid.NewGuid().ToString("N");
        [JsonProperty(PropertyName = "message")]
        public string Message;
        [JsonProperty(PropertyName = "fromUser")]
        public bool FromUser;
        [JsonProperty(PropertyName = "createdAt")]
        public DateTime CreatedAt = DateTime.UtcNow;

        public bool Equals(SupportChatMessageData other)
        {
            if (ReferenceEquals(other, null))
                return false;
            return Id == other.Id && Message == other.Message && FromUser == other.FromUser;
        }

        public override bool Equals(object obj) => Equals(obj as SupportChatMessageData);

        public override int GetHashCode() => HashCode.Combine(Id, Message, FromUser);

        public static bool operator ==(SupportChatMessageData a, SupportChatMessageData b) =>
            ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);

        public static bool operator !=(SupportChatMessageData a, SupportChatMessageData b) => !(a == b);
    }
}
