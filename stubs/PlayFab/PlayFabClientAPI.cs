// Stands in for the PlayFab SDK's client API: a plain stand-in written from this program's callers. Each
// call is answered by the local backend (PlayFab.Internal.LocalBackend) through its callbacks, on a later
// turn of the player loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PlayFab.ClientModels;
using PlayFab.DataModels;
using PlayFab.Internal;
using B = PlayFab.Internal.LocalBackend;

namespace PlayFab
{
    /// <summary>
    /// Every call here ignores extraHeaders, which the SDK sends as extra HTTP request headers.
    /// </summary>
    public static class PlayFabClientAPI
    {
        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            B.Answer("/Client/LoginWithCustomID", () =>
            {
                if (string.IsNullOrEmpty(request?.CustomId))
                    throw B.Error(PlayFabErrorCode.InvalidParams, "CustomId is required.", "CustomId");
                var account = B.LoadAll().FirstOrDefault(a => a.CustomIds.Contains(request.CustomId));
                var created = false;
                if (account == null)
                {
                    if (request.CreateAccount != true)
                        throw B.Error(PlayFabErrorCode.AccountNotFound, "User not found");
                    account = B.Create();
                    account.CustomIds.Add(request.CustomId);
                    created = true;
                }
                return SignIn(account, created, request.InfoRequestParameters, customData);
            }, resultCallback, errorCallback, customData);
        }

        public static void LoginWithPlayFab(LoginWithPlayFabRequest request, Action<LoginResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            B.Answer("/Client/LoginWithPlayFab", () =>
            {
                if (string.IsNullOrEmpty(request?.Username) || string.IsNullOrEmpty(request.Password))
                    throw B.Error(PlayFabErrorCode.InvalidParams, "Username and Password are required.");
                var account = B.LoadAll().FirstOrDefault(a => Same(a.Username, request.Username));
                if (account == null)
                    throw B.Error(PlayFabErrorCode.AccountNotFound, "User not found");
                if (!B.PasswordMatches(account, request.Password))
                    throw B.Error(PlayFabErrorCode.InvalidUsernameOrPassword, "Invalid username or password");
                return SignIn(account, false, request.InfoRequestParameters, customData);
            }, resultCallback, errorCallback, customData);
        }

        public static void LoginWithEmailAddress(LoginWithEmailAddressRequest request, Action<LoginResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            B.Answer("/Client/LoginWithEmailAddress", () =>
            {
                if (string.IsNullOrEmpty(request?.Email) || string.IsNullOrEmpty(request.Password))
                    throw B.Error(PlayFabErrorCode.InvalidParams, "Email and Password are required.");
                var account = B.LoadAll().FirstOrDefault(a => Same(a.Email, request.Email));
                if (account == null)
                    throw B.Error(PlayFabErrorCode.AccountNotFound, "User not found");
                if (!B.PasswordMatches(account, request.Password))
                    throw B.Error(PlayFabErrorCode.InvalidEmailOrPassword, "Invalid email address or password");
                return SignIn(account, false, request.InfoRequestParameters, customData);
            }, resultCallback, errorCallback, customData);
        }

        public static void LinkCustomID(LinkCustomIDRequest request, Action<LinkCustomIDResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            B.Answer("/Client/LinkCustomID", () =>
            {
                var account = B.SignedIn();
                if (string.IsNullOrEmpty(request?.CustomId))
                    throw B.Error(PlayFabErrorCode.InvalidParams, "CustomId is required.", "CustomId");
                if (account.CustomIds.Contains(request.CustomId))
                    return new LinkCustomIDResult();
                var holder = B.LoadAll().FirstOrDefault(a => a.CustomIds.Contains(request.CustomId));
                if (holder != null)
                {
                    if (request.ForceLink != true)
                        throw B.Error(PlayFabErrorCode.LinkedIdentifierAlreadyClaimed,
                            "The custom id is already linked to another account.");
                    holder.CustomIds.Remove(request.CustomId);
                    B.Save(holder);
                }
                account.CustomIds.Add(request.CustomId);
                B.Save(account);
                return new LinkCustomIDResult();
            }, resultCallback, errorCallback, customData);
        }

        public static void UnlinkCustomID(UnlinkCustomIDRequest request, Action<UnlinkCustomIDResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            B.Answer("/Client/UnlinkCustomID", () =>
            {
                var account = B.SignedIn();
                // With no CustomId given, this stub unlinks the account's first linked id, where
                // the service uses the one most recently signed in with.
                var customId = request?.CustomId ?? account.CustomIds.FirstOrDefault();
                if (customId == null || !account.CustomIds.Remove(customId))
                    throw B.Error(PlayFabErrorCode.AccountNotLinked, "This custom id is not linked to the account.");
                B.Save(account);
                return new UnlinkCustomIDResult();
            }, resultCallback, errorCallback, customData);
        }

        public static void AddUsernamePassword(AddUsernamePasswordRequest request,
            Action<AddUsernamePasswordResult> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            B.Answer("/Client/AddUsernamePassword", () =>
            {
                var account = B.SignedIn();
                if (request == null || string.IsNullOrEmpty(request.Username) || string.IsNullOrEmpty(request.Email) ||
                    string.IsNullOrEmpty(request.Password))
                    throw B.Error(PlayFabErrorCode.InvalidParams, "Username, Email and Password are required.");
                if (request.Username.Length < 3 || request.Username.Length > 20)
                    throw B.Error(PlayFabErrorCode.InvalidUsername, "Username must be 3 to 20 characters.", "Username");
                if (!EmailPattern.IsMatch(request.Email))
                    throw B.Error(PlayFabErrorCode.InvalidEmailAddress, "Email address is not valid.", "Email");
                if (request.Password.Length < 6 || request.Password.Length > 100)
                    throw B.Error(PlayFabErrorCode.InvalidPassword, "Password must be 6 to 100 characters.", "Password");
                if (account.Username != null)
                    throw B.Error(PlayFabErrorCode.AccountAlreadyLinked, "The account already has a username and password.");
                var others = B.LoadAll().Where(a => a.PlayFabId != account.PlayFabId).ToList();
                if (others.Any(a => Same(a.Username, request.Username)))
                    throw B.Error(PlayFabErrorCode.UsernameNotAvailable, "Username not available", "Username");
                if (others.Any(a => Same(a.Email, request.Email)))
                    throw B.Error(PlayFabErrorCode.EmailAddressNotAvailable, "Email address not available", "Email");
                account.Username = request.Username;
                account.Email = request.Email;
                B.SetPassword(account, request.Password);
                B.Save(account);
                return new AddUsernamePasswordResult { Username = account.Username };
            }, resultCallback, errorCallback, customData);
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request,
            Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            B.Answer("/Client/UpdateUserTitleDisplayName", () =>
            {
                var account = B.SignedIn();
                var name = request?.DisplayName;
                if (name == null || name.Length < 3 || name.Length > 25)
                    throw B.Error(PlayFabErrorCode.InvalidParams, "DisplayName must be 3 to 25 characters.", "DisplayName");
                if (B.LoadAll().Any(a => a.PlayFabId != account.PlayFabId && Same(a.DisplayName, name)))
                    throw B.Error(PlayFabErrorCode.NameNotAvailable, "Name not available", "DisplayName");
                account.DisplayName = name;
                B.Save(account);
                return new UpdateUserTitleDisplayNameResult { DisplayName = name };
            }, resultCallback, errorCallback, customData);
        }

        // Nothing is mailed here: the request is recorded in <data folder>/recovery-emails.json.
        public static void SendAccountRecoveryEmail(SendAccountRecoveryEmailRequest request,
            Action<SendAccountRecoveryEmailResult> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            B.Answer("/Client/SendAccountRecoveryEmail", () =>
            {
                // Neither TitleId nor EmailTemplateId is checked here, where the service rejects a
                // request without a TitleId; both are only recorded.
                if (string.IsNullOrEmpty(request?.Email) || !EmailPattern.IsMatch(request.Email))
                    throw B.Error(PlayFabErrorCode.InvalidEmailAddress, "Email address is not valid.", "Email");
                var account = B.LoadAll().FirstOrDefault(a => Same(a.Email, request.Email));
                if (account == null)
                    throw B.Error(PlayFabErrorCode.AccountNotFound, "User not found");
                B.RecordRecoveryRequest(new
                {
                    request.Email, request.TitleId, request.EmailTemplateId, account.PlayFabId, Time = DateTime.UtcNow
                });
                return new SendAccountRecoveryEmailResult();
            }, resultCallback, errorCallback, customData);
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            B.Answer("/Client/UpdateUserData", () => UpdateData(request, a => a.UserData),
                resultCallback, errorCallback, customData);
        }

        public static void UpdateUserPublisherData(UpdateUserDataRequest request,
            Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            B.Answer("/Client/UpdateUserPublisherData", () => UpdateData(request, a => a.PublisherData),
                resultCallback, errorCallback, customData);
        }

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            B.Answer("/Client/GetUserData", () => ReadData(request, a => a.UserData),
                resultCallback, errorCallback, customData);
        }

        public static void GetUserPublisherData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            B.Answer("/Client/GetUserPublisherData", () => ReadData(request, a => a.PublisherData),
                resultCallback, errorCallback, customData);
        }

        public static void GetTime(GetTimeRequest request, Action<GetTimeResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            B.Answer("/Client/GetTime", () =>
            {
                B.SignedIn();
                return new GetTimeResult { Time = DateTime.UtcNow };
            }, resultCallback, errorCallback, customData);
        }

        private static bool Same(string a, string b) =>
            a != null && b != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        private static LoginResult SignIn(AccountRecord account, bool created,
            GetPlayerCombinedInfoRequestParams info, object customData)
        {
            var lastLogin = account.LastLogin;
            account.LastLogin = DateTime.UtcNow;
            var ticket = B.StartSession(account);
            B.Save(account);
            var payload = new GetPlayerCombinedInfoResultPayload();
            if (info?.GetUserAccountInfo == true)
            {
                payload.AccountInfo = new UserAccountInfo
                {
                    PlayFabId = account.PlayFabId,
                    Created = account.Created,
                    Username = account.Username,
                    TitleInfo = new UserTitleInfo
                    {
                        DisplayName = account.DisplayName, Created = account.Created, LastLogin = account.LastLogin.Value
                    },
                    PrivateInfo = new UserPrivateAccountInfo { Email = account.Email },
                    CustomIdInfo = account.CustomIds.Count == 0 ? null : new UserCustomIdInfo { CustomId = account.CustomIds[0] }
                };
            }
            if (info?.GetPlayerProfile == true)
            {
                var show = info.ProfileConstraints;
                payload.PlayerProfile = new PlayerProfileModel
                {
                    PlayerId = account.PlayFabId,
                    DisplayName = show?.ShowDisplayName == true ? account.DisplayName : null,
                    // Contact addresses are separate from the login e-mail and no call here sets one.
                    ContactEmailAddresses = show?.ShowContactEmailAddresses == true ? new List<ContactEmailInfoModel>() : null
                };
            }
            if (info?.GetTitleData == true)
            {
                payload.TitleData = B.TitleData();
            }
            // The entity token is just a random GUID's bytes in Base64, unlike the signed token
            // the service issues.
            return new LoginResult
            {
                PlayFabId = account.PlayFabId,
                SessionTicket = ticket,
                NewlyCreated = created,
                LastLoginTime = lastLogin,
                EntityToken = new EntityTokenResponse
                {
                    Entity = new EntityKey { Id = account.EntityId, Type = account.EntityType },
                    EntityToken = Convert.ToBase64String(Guid.NewGuid().ToByteArray()),
                    TokenExpiration = DateTime.UtcNow.AddDays(1)
                },
                InfoResultPayload = payload,
                CustomData = customData
            };
        }

        private static UpdateUserDataResult UpdateData(UpdateUserDataRequest request,
            Func<AccountRecord, Dictionary<string, AccountRecord.DataEntry>> store)
        {
            var account = B.SignedIn();
            var data = store(account);
            var now = DateTime.UtcNow;
            // This stub sets any number of keys per call, while the service caps an update at 10
            // keys.
            if (request?.Data != null)
            {
                foreach (var pair in request.Data)
                {
                    if (pair.Value == null)
                        data.Remove(pair.Key);
                    else
                        data[pair.Key] = new AccountRecord.DataEntry
                        {
                            Value = pair.Value, LastUpdated = now, Permission = request.Permission ?? UserDataPermission.Private
                        };
                }
            }
            if (request?.KeysToRemove != null)
            {
                foreach (var key in request.KeysToRemove)
                    data.Remove(key);
            }
            account.DataVersion++;
            B.Save(account);
            return new UpdateUserDataResult { DataVersion = account.DataVersion };
        }

        private static GetUserDataResult ReadData(GetUserDataRequest request,
            Func<AccountRecord, Dictionary<string, AccountRecord.DataEntry>> store)
        {
            var caller = B.SignedIn();
            var account = caller;
            if (!string.IsNullOrEmpty(request?.PlayFabId) && request.PlayFabId != caller.PlayFabId)
                account = B.Load(request.PlayFabId) ?? throw B.Error(PlayFabErrorCode.AccountNotFound, "User not found");
            var result = new GetUserDataResult { DataVersion = account.DataVersion, Data = new Dictionary<string, UserDataRecord>() };
            if (request?.IfChangedFromDataVersion != null && request.IfChangedFromDataVersion.Value >= account.DataVersion)
                return result;
            foreach (var pair in store(account))
            {
                if (request?.Keys != null && !request.Keys.Contains(pair.Key))
                    continue;
                // Another player's data shows only its public records.
                if (account != caller && pair.Value.Permission != UserDataPermission.Public)
                    continue;
                result.Data[pair.Key] = new UserDataRecord
                {
                    Value = pair.Value.Value, LastUpdated = pair.Value.LastUpdated, Permission = pair.Value.Permission
                };
            }
            return result;
        }
    }
}
