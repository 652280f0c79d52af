// Part of the local stand-in for the PlayFab backend (written from this program's callers): one player
// account as kept in <data folder>/accounts/<PlayFabId>.json.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PlayFab.ClientModels;

namespace PlayFab.Internal
{
    internal class AccountRecord
    {
        public string PlayFabId;
        public string EntityId;
        public string EntityType = "title_player_account";
        public DateTime Created;
        public DateTime? LastLogin;
        public string SessionTicket; // the last sign-in's, which the backend stand-in checks callers against
        public string Username;
        public string Email;
        public string PasswordSalt;
        public string PasswordHash;
        public string DisplayName;
        public List<string> CustomIds = new List<string>();
        public uint DataVersion;
        public Dictionary<string, DataEntry> UserData = new Dictionary<string, DataEntry>();
        public Dictionary<string, DataEntry> PublisherData = new Dictionary<string, DataEntry>();
        public int ProfileVersion;
        public Dictionary<string, FileEntry> Files = new Dictionary<string, FileEntry>();
        public List<string> PendingUploads = new List<string>();

        internal class DataEntry
        {
            public string Value;
            public DateTime LastUpdated;
            [JsonConverter(typeof(StringEnumConverter))]
            public UserDataPermission Permission;
        }

        internal class FileEntry
        {
            public int Size;
            public string Checksum;
            public DateTime LastModified;
        }
    }
}
