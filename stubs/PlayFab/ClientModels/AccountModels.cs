// Stands in for the PlayFab SDK's client account models: a plain stand-in written from this program's callers.
using System;
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    /// <summary>
    /// The SDK's UserAccountInfo also carries the player's other linked identities, such as
    /// platform and social accounts; this stub keeps only these fields.
    /// </summary>
    public class UserAccountInfo
    {
        public string PlayFabId;
        public DateTime Created;
        public string Username;
        public UserTitleInfo TitleInfo;
        public UserPrivateAccountInfo PrivateInfo;
        public UserCustomIdInfo CustomIdInfo;
    }

    public class UserTitleInfo
    {
        public string DisplayName;
        public DateTime Created;
        public DateTime LastLogin;
    }

    public class UserPrivateAccountInfo
    {
        public string Email;
    }

    public class UserCustomIdInfo
    {
        public string CustomId;
    }

    public class PlayerProfileModel
    {
        public string PlayerId;
        public string DisplayName;
        public List<ContactEmailInfoModel> ContactEmailAddresses;
    }

    /// <summary>
    /// This class is empty in the stub, while the SDK's ContactEmailInfoModel has EmailAddress,
    /// Name and VerificationStatus.
    /// </summary>
    public class ContactEmailInfoModel
    {
    }

    public class LinkCustomIDRequest
    {
        public string CustomId;
        public bool? ForceLink;
    }

    public class LinkCustomIDResult
    {
    }

    public class UnlinkCustomIDRequest
    {
        public string CustomId;
    }

    public class UnlinkCustomIDResult
    {
    }

    public class AddUsernamePasswordRequest
    {
        public string Username;
        public string Email;
        public string Password;
    }

    public class AddUsernamePasswordResult
    {
        public string Username;
    }

    public class UpdateUserTitleDisplayNameRequest
    {
        public string DisplayName;
    }

    public class UpdateUserTitleDisplayNameResult
    {
        public string DisplayName;
    }

    public class SendAccountRecoveryEmailRequest
    {
        public string TitleId;
        public string Email;
        public string EmailTemplateId;
    }

    public class SendAccountRecoveryEmailResult
    {
    }

    public class GetTimeRequest
    {
    }

    public class GetTimeResult
    {
        public DateTime Time;
    }
}
