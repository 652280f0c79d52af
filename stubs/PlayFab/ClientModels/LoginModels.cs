// Stands in for the PlayFab SDK's client login models: a plain stand-in written from this program's callers.
using System;
using System.Collections.Generic;
using PlayFab.DataModels;

namespace PlayFab.ClientModels
{
    public class LoginWithCustomIDRequest
    {
        public string CustomId;
        public bool? CreateAccount;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class LoginWithPlayFabRequest
    {
        public string TitleId;
        public string Username;
        public string Password;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class LoginWithEmailAddressRequest
    {
        public string Email;
        public string Password;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    /// <summary>
    /// The SDK's version has many more Get flags, such as those for inventory, statistics and user
    /// data; only these three exist here.
    /// </summary>
    public class GetPlayerCombinedInfoRequestParams
    {
        public bool GetUserAccountInfo;
        public bool GetPlayerProfile;
        public bool GetTitleData;
        public PlayerProfileViewConstraints ProfileConstraints;
    }

    public class PlayerProfileViewConstraints
    {
        public bool ShowDisplayName;
        public bool ShowContactEmailAddresses;
    }

    public class LoginResult
    {
        public string PlayFabId;
        public string SessionTicket;
        public bool NewlyCreated;
        public DateTime? LastLoginTime;
        public EntityTokenResponse EntityToken;
        public GetPlayerCombinedInfoResultPayload InfoResultPayload;
        public object CustomData;
    }

    public class EntityTokenResponse
    {
        public EntityKey Entity;
        public string EntityToken;
        public DateTime? TokenExpiration;
    }

    public class GetPlayerCombinedInfoResultPayload
    {
        public UserAccountInfo AccountInfo;
        public PlayerProfileModel PlayerProfile;
        public Dictionary<string, string> TitleData;
    }
}
