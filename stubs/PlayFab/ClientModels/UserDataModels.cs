// Stands in for the PlayFab SDK's client user-data models: a plain stand-in written from this program's callers.
using System;
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    public enum UserDataPermission
    {
        Private,
        Public
    }

    /// <summary>
    /// The SDK's request also carries CustomTags, which this stub lacks.
    /// </summary>
    public class UpdateUserDataRequest
    {
        public Dictionary<string, string> Data;
        public List<string> KeysToRemove;
        public UserDataPermission? Permission;
    }

    public class UpdateUserDataResult
    {
        public uint DataVersion;
    }

    public class GetUserDataRequest
    {
        public string PlayFabId;
        public List<string> Keys;
        public uint? IfChangedFromDataVersion;
    }

    public class GetUserDataResult
    {
        public Dictionary<string, UserDataRecord> Data;
        public uint DataVersion;
    }

    public class UserDataRecord
    {
        public string Value;
        public DateTime LastUpdated;
        public UserDataPermission? Permission;
    }
}
