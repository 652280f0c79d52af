/*
 * Builds ready-to-send PlayFab login and account-linking request objects and checks credential
 * strings locally before they are sent. The device-ID login creates an account if needed; the
 * add-username request then stores the PlayFab ID as the username with a password, and the
 * username-login builders take that same ID and password back. Validation returns a ResCustomError
 * holding the first failing PlayFabErrorCode, or Ok. A lookup marks error codes that come from
 * connection, availability, throttling or timeout conditions.
 */
using System;
using System.Text.RegularExpressions;
using Core.Common;
using JetBrains.Annotations;
using PlayFab;
using PlayFab.ClientModels;

namespace Core.PF.Util
{
    public static class PlayfabServiceHelper
    {
        /// <summary>
        /// Only the init and logout username-login requests set TitleId from this constant; the
        /// other builders leave it unset on the request.
        /// </summary>
        public const string TitleId = "YOUR_TITLE_ID";
        
        /// <summary>
        /// Logs in by SessionData.DeviceUid with CreateAccount on, so an unknown device gets a new
        /// account, and asks for profile, account info and title data in the same response. Every
        /// call returns a new object, so callers may change it freely.
        /// </summary>
        [Pure]
        public static LoginWithCustomIDRequest GetInitLoginWithCustomIdRequest()
        {
            return new LoginWithCustomIDRequest
            {
                CustomId = SessionData.DeviceUid,
                CreateAccount = true,
                InfoRequestParameters = new GetPlayerCombinedInfoRequestParams
                {
                    GetPlayerProfile = true, GetUserAccountInfo = true, GetTitleData = true,
                    ProfileConstraints = new PlayerProfileViewConstraints
                    {
                        ShowDisplayName = true,
                        ShowContactEmailAddresses = true
                    }
                }
            };
        }

        /// <summary>
        /// Uses the anonymous PlayFab ID as the username, matching what
        /// GetAfterInitLoginSuccessAddUserNamePasswordRequest stored for that account.
        /// </summary>
        [Pure]
        public static LoginWithPlayFabRequest GetInitLoginWithPlayFabRequest(string anonPlayFabId, string password)
        {
            return new LoginWithPlayFabRequest()
            {
                InfoRequestParameters = new GetPlayerCombinedInfoRequestParams()
                {
                    GetPlayerProfile = true, GetUserAccountInfo = true, GetTitleData = true,
                    ProfileConstraints = new PlayerProfileViewConstraints
                    {
                        ShowDisplayName = true,
                        ShowContactEmailAddresses = true
                    }
                },
                Username = anonPlayFabId,
                Password = password,
                TitleId = TitleId
            };
        }

        [Pure]
        public static AddUsernamePasswordRequest GetAfterInitLoginSuccessAddUserNamePasswordRequest(string playFabId, string password)
        {
            return new AddUsernamePasswordRequest()
            {
                Username = playFabId,
                Email = playFabId + "@PLAYERS.EXAMPLE",
                Password = password
            };
        }

        /// <summary>
        /// Unlike the init, register and logout builders, this one asks for no title data and sets
        /// no TitleId.
        /// </summary>
        [Pure]
        public static LoginWithEmailAddressRequest GetLoginLoginWithEmailAddressRequest(string email, string password)
        {
            return new LoginWithEmailAddressRequest()
            {
                Email = email,
                Password = password,
                InfoRequestParameters = new GetPlayerCombinedInfoRequestParams()
                {
                    GetPlayerProfile = true, GetUserAccountInfo = true,
                    ProfileConstraints = new PlayerProfileViewConstraints
                    {
                        ShowDisplayName = true,
                        ShowContactEmailAddresses = true
                    }
                }
            };
        }

        /// <summary>
        /// Same info request as the email login; only the identifier field differs.
        /// </summary>
        [Pure]
        public static LoginWithPlayFabRequest GetLoginLoginWidthPlayFabRequest(string username, string password)
        {
            return new LoginWithPlayFabRequest()
            {
                Username = username,
                Password = password,
                InfoRequestParameters = new GetPlayerCombinedInfoRequestParams()
                {
                    GetPlayerProfile = true, GetUserAccountInfo = true,
                    ProfileConstraints = new PlayerProfileViewConstraints
                    {
                        ShowDisplayName = true,
                        ShowContactEmailAddresses = true
                    }
                }
            };
        }

        /// <summary>
        /// Builds the same request as GetInitLoginWithCustomIdRequest.
        /// </summary>
        [Pure]
        public static LoginWithCustomIDRequest GetRegisterLoginWithCustomIdRequest()
        {
            return new LoginWithCustomIDRequest()
            {
                CustomId = SessionData.DeviceUid,
                CreateAccount = true,
                InfoRequestParameters = new GetPlayerCombinedInfoRequestParams()
                {
                    GetPlayerProfile = true, GetUserAccountInfo = true, GetTitleData = true,
                    ProfileConstraints = new PlayerProfileViewConstraints
                    {
                        ShowDisplayName = true,
                        ShowContactEmailAddresses = true
                    }
                }
            };
        }

        /// <summary>
        /// Same fields as GetInitLoginWithPlayFabRequest, including title data and TitleId.
        /// </summary>
        [Pure]
        public static LoginWithPlayFabRequest GetLogoutLoginWithPlayFabRequest(string playfabId, string password)
        {
            return new LoginWithPlayFabRequest()
            {
                InfoRequestParameters = new GetPlayerCombinedInfoRequestParams()
                {
                    GetPlayerProfile = true, GetUserAccountInfo = true, GetTitleData = true,
                    ProfileConstraints = new PlayerProfileViewConstraints
                    {
                        ShowDisplayName = true,
                        ShowContactEmailAddresses = true
                    }
                },
                Username = playfabId,
                Password = password,
                TitleId = TitleId
            };
        }
        
        /// <summary>
        /// A call with two string arguments binds to this overload, not to the three-parameter one
        /// with defaults. Empty checks come first, so an empty login returns InvalidAccount even
        /// when the password is also empty.
        /// </summary>
        public static ResCustomError<PlayFabError> CheckCredentials(string login, string password)
        {
            if (string.IsNullOrEmpty(login))
                return new PlayFabError {Error = PlayFabErrorCode.InvalidAccount};
            if (string.IsNullOrEmpty(password))
                return new PlayFabError {Error = PlayFabErrorCode.InvalidPassword};
            
            return login.Contains("@") ? CheckCredentials(login, "", password) : CheckCredentials("", login, password);
        }

        /// <summary>
        /// Checks run username, then email, then password, and the first failure is returned. An
        /// empty username or email skips that check, so a password-only call validates just the
        /// password.
        /// </summary>
        public static ResCustomError<PlayFabError> CheckCredentials(
            string email = "",
            string username = "",
            string password = "")
        {
            if (!string.IsNullOrEmpty(username))
            {
                // Allows 3 to 20 characters: "ab" fails and a 20-character name passes.
                if (username.Length is < 3 or > 20)
                    return new PlayFabError {Error = PlayFabErrorCode.InvalidUsername};
            }

            if (!string.IsNullOrEmpty(email))
            {
                // Returns CheckEmail's error unchanged, so an email failure yields
                // InvalidEmailAddress.
                if (CheckEmail(email).IsErr(out PlayFabError e)) return e;
            }

            // Allows 6 to 100 characters. The empty default fails here with InvalidPassword.
            if (password.Length is >= 6 and <= 100)
                return ResCustomError<PlayFabError>.Ok();
            
            return new PlayFabError {Error = PlayFabErrorCode.InvalidPassword};
        }

        public static ResCustomError<PlayFabError> CheckEmail(string email)
        {
            if (!Regex.IsMatch(email,
                    @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z",
                    RegexOptions.IgnoreCase)) 
                return new PlayFabError {Error = PlayFabErrorCode.InvalidEmailAddress};

            return ResCustomError<PlayFabError>.Ok();
        }

        public static bool ErrorCodeRelatesToNetworkProblem(PlayFabErrorCode code)
        {
            // The 20 codes below return true, covering connection failures, unavailable services,
            // rate or concurrency limits, concurrent edits and request timeouts. Any other code,
            // including credential errors, returns false.
            switch (code)
            {
                case PlayFabErrorCode.ConnectionError:
                case PlayFabErrorCode.ServiceUnavailable:
                case PlayFabErrorCode.DownstreamServiceUnavailable:
                case PlayFabErrorCode.ConcurrentEditError:
                case PlayFabErrorCode.APIClientRequestRateLimitExceeded:
                case PlayFabErrorCode.CloudScriptHTTPRequestError:
                case PlayFabErrorCode.OverLimit:
                case PlayFabErrorCode.DataUpdateRateExceeded:
                case PlayFabErrorCode.APIConcurrentRequestLimitExceeded:
                case PlayFabErrorCode.RequestMultiplayerServersThrottledFromRateLimiter:
                case PlayFabErrorCode.MatchmakingServiceUnavailable:
                case PlayFabErrorCode.MatchmakingTooManyRequests:
                case PlayFabErrorCode.MatchmakingInternalServerError:
                case PlayFabErrorCode.MatchmakingRequestTimeout:
                case PlayFabErrorCode.CatalogThrottled:
                case PlayFabErrorCode.LobbyServiceUnavailable:
                case PlayFabErrorCode.LobbyTooManyRequests:
                case PlayFabErrorCode.LobbyInternalServerError:
                case PlayFabErrorCode.LobbyRequestTimeout:
                case PlayFabErrorCode.LobbyConnectionFailed:
                    return true;
                default:
                    return false;
            }
        }
    }
}
