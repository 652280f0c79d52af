/*
 * Manages the player's PlayFab session: an anonymous sign-in by device id that can fall back to a
 * stored username and password, switching to an email or username account, registering, logging
 * out back to the anonymous account, and deleting the account. Each operation calls PlayFab
 * through PlayfabAdapter.A and returns a Res value instead of throwing, except on cancellation.
 * Errors pass through ErrorHandler or ExceptionHandler, which log them and can dispatch a
 * network-exception signal. A successful sign-in builds a PlayfabAuthData and assigns AuthData,
 * whose setter raises AuthDataChanged. A cached _loginResult lets Init skip a repeat login, and
 * every call shares _aliveCts, which Dispose cancels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Core.Api.Location;
using Core.Common;
using Core.PF.TitleData;
using Core.PF.Util;
using Core.Signals;
using Cysharp.Threading.Tasks;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.DataModels;
using PlayFab.Internal;
using UnityEngine;
using Zenject;
using static Core.Common.SessionData;
using Debug = UnityEngine.Debug;
using Result = Core.Common.ResCustomError<PlayFab.PlayFabError>;

namespace Core.PF
{
    /// <summary>
    /// Serves IApiAccessProvider by pairing title-data API info with the session ticket, and
    /// IUserNameProvider through AuthData. _titleData is filled by Zenject field injection, which
    /// happens after the parameterless constructor has run.
    /// </summary>
    public class PlayfabService : IApiAccessProvider, IUserNameProvider, IDisposable
    {
        /// <summary>
        /// Backing field for AuthData; null means no signed-in session, which makes Ready and
        /// LoggedIn false.
        /// </summary>
        private PlayfabAuthData _authData;
        /// <summary>
        /// Lifetime token passed to every PlayFab call and linked into the file operations; Dispose
        /// cancels it, so pending awaits end with OperationCanceledException.
        /// </summary>
        private readonly CancellationTokenSource _aliveCts;
        private readonly ConnectionSignal _connectionSignal;
        /// <summary>
        /// Supplies ApiInfo for the custom endpoints, and is loaded either from the login payload
        /// or from cache.
        /// </summary>
        [Inject] private PlayfabTitleData _titleData;
        /// <summary>
        /// Last completed anonymous login. Init reuses it instead of logging in again, and
        /// DeleteAccount and Logout clear it so the next Init performs a real login. Login and
        /// Register do not set it.
        /// </summary>
        private LoginResult _loginResult;

        /// <summary>
        /// Raised on every assignment of AuthData, including when the same object is assigned again
        /// after a display-name change; clearing sends Opt None.
        /// </summary>
        public event Action<Opt<PlayfabAuthData>> AuthDataChanged;
        /// <summary>
        /// Null while not signed in.
        /// </summary>
        public string UserName => AuthData?.UserName;

        #region Constructors

        /// <summary>
        /// Subscribes to the shared connection signal for this object's lifetime; Dispose removes
        /// the listener.
        /// </summary>
        public PlayfabService()
        {
            _aliveCts = new CancellationTokenSource();
            Supyrb.Signals.Get(out _connectionSignal);
            _connectionSignal.AddListener(OnConnection);
        }

        #endregion

        #region Public methods

        public PlayfabAuthData AuthData
        {
            get => _authData;
            private set
            {
                _authData = value;
                // The ternary compiles only through an implicit conversion from PlayfabAuthData to
                // Opt, so a non-null value reaches listeners wrapped and null becomes None.
                AuthDataChanged?.Invoke(_authData != null ? _authData : Opt<PlayfabAuthData>.None());
            }
        }

        /// <summary>
        /// Discards Init's Result, since Init has already logged and signalled any error itself.
        /// </summary>
        public async UniTask BootstrapAsync()
        {
            await Init();
        }

        /// <summary>
        /// Reacts to connectivity. On restore it runs Init without awaiting it. If _loginResult is
        /// cached, that Init skips the network login and only repeats AfterInitLoginSuccess, which
        /// reloads title data from the cached payload and sets AuthData again.
        /// </summary>
        private void OnConnection(bool connected)
        {
            Debug.Log("[PlayfabService] Recieved 'Connection " + (connected ? "Restored" : "Lost") + "' signal");

            if (connected)
            {
                BootstrapAsync().Forget();
            }
            else
            {
                // Falls back to cached title data only when nothing has been loaded yet, so data
                // already loaded from the net is kept. AuthData is cleared but _loginResult is
                // not, so reconnecting can rebuild the session from the cache.
                if (_titleData.Source == LoadSource.None)
                    _titleData.LoadFromCache();
                AuthData = null;
            }
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Logs the error. It dispatches the network signal, wrapped in a WebException, only for
        /// codes that the helper classes as network problems. It returns the same error, so callers
        /// can write return ErrorHandler(x) and rely on the implicit conversion to Result.
        /// </summary>
        private static PlayFabError ErrorHandler(PlayFabError error)
        {
            Debug.LogError($"[{nameof(PlayfabService)}] ErrorHandler: {error.Error} | {error}");
            if (PlayfabServiceHelper.ErrorCodeRelatesToNetworkProblem(error.Error))
                Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>().Dispatch(nameof(PlayfabService),
                    new WebException($"{nameof(PlayfabService)} error {error.Error}, {error.ErrorMessage}"));
            return error;
        }

        /// <summary>
        /// Rethrows cancellation so it leaves the caller's catch block and reaches whoever awaited.
        /// Any other exception is logged, always dispatched as a network-module exception, and
        /// turned into an UnknownError carrying the full exception text.
        /// </summary>
        private static PlayFabError ExceptionHandler(Exception e)
        {
            if (e is OperationCanceledException) throw e;
            Debug.LogError($"[{nameof(PlayfabService)}] ExceptionHandler: {e}");
            Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>().Dispatch(nameof(PlayfabService), e);
            return new PlayFabError {Error = PlayFabErrorCode.UnknownError, ErrorMessage = e.ToString()};
        }

        #endregion

        #region API methodss

        /// <summary>
        /// Anonymous sign-in. It logs in by custom device id, or reuses the cached result. If that
        /// fails with LoginSessionNotFound and an anonymous id is stored, it retries with that id
        /// and its password. It then finishes through AfterInitLoginSuccess.
        /// </summary>
        private async UniTask<Result> Init()
        {
            try
            {
                Debug.Log($"[PlayfabService] Saved country code: {PlayerPrefs.GetString("IP_COUNTRY_CODE", "undefined")}");
                // The cast wraps the cached LoginResult as an Ok result, so both branches produce
                // the same Res type.
                var loginResult = _loginResult == null
                    ? await PlayfabAdapter.A<LoginWithCustomIDRequest, LoginResult>(
                        PlayfabServiceHelper.GetInitLoginWithCustomIdRequest(), PlayFabClientAPI.LoginWithCustomID,
                        _aliveCts.Token)
                    : (Core.Common.Res<LoginResult, PlayFabError>) _loginResult;

                if (loginResult.IsErr(out var loginError))
                {
                    // Only the combination of LoginSessionNotFound and a stored anonymous id leads
                    // to the fallback; any other error, or no stored id, returns at once.
                    if (loginError.Error != PlayFabErrorCode.LoginSessionNotFound ||
                        !PlayerPrefs.HasKey("ANON_USER_PLAYFAB_ID"))
                    {
                        return ErrorHandler(loginError);
                    }

                    // The stored id serves as the username, matching what AfterInitLoginSuccess
                    // registers for anonymous accounts.
                    loginResult = await PlayfabAdapter.A<LoginWithPlayFabRequest, LoginResult>(
                        PlayfabServiceHelper.GetInitLoginWithPlayFabRequest(PlayerPrefs.GetString("ANON_USER_PLAYFAB_ID"),
                            PlayerPrefs.GetString("ANON_USER_PLAYFAB_PASSWORD", PlayerPrefs.GetString("ANON_USER_PLAYFAB_ID"))),
                        PlayFabClientAPI.LoginWithPlayFab, _aliveCts.Token);
                    if (loginResult.IsErr(out var playFabError))
                    {
                        return ErrorHandler(playFabError);
                    }
                }

                // Both failing paths have returned by now, so loginResult is Ok here. The success
                // branch turns an error from AfterInitLoginSuccess into a logged Result.
                return await loginResult.MatchAsync(
                    async inResult => (await AfterInitLoginSuccess(inResult)).IsErr(out var afterError)
                        ? (Result) ErrorHandler(afterError)
                        : Result.Ok(),
                    initError => ErrorHandler(initError));
            }
            catch (Exception e)
            {
                return ExceptionHandler(e);
            }
        }

        /// <summary>
        /// Finishes an anonymous login in order: give the account a username and password if it has
        /// none, load title data, build auth data, refresh the country code, then cache the result.
        /// It reads InfoResultPayload.AccountInfo and TitleData, and a null there throws and is
        /// reported as UnknownError.
        /// </summary>
        private async UniTask<Res<LoginResult, PlayFabError>> AfterInitLoginSuccess(LoginResult inResult)
        {
            try
            {
                if (string.IsNullOrEmpty(inResult.InfoResultPayload.AccountInfo.Username))
                {
                    var playfabId = inResult.PlayFabId;
                    // A random secret kept beside the id, as others may learn the id; an account registered
                    // before it has its id as the password, which the sign-ins by the stored id fall back to.
                    var password = Guid.NewGuid().ToString("N");
                    // The id and password are stored and flushed before AddUsernamePassword is
                    // called, and they stay stored even if that call then fails.
                    PlayerPrefs.SetString("ANON_USER_PLAYFAB_ID", playfabId);
                    PlayerPrefs.SetString("ANON_USER_PLAYFAB_PASSWORD", password);
                    PlayerPrefs.Save();

                    var usernameRes = await PlayfabAdapter.A<AddUsernamePasswordRequest, AddUsernamePasswordResult>(
                        PlayfabServiceHelper.GetAfterInitLoginSuccessAddUserNamePasswordRequest(playfabId, password),
                        PlayFabClientAPI.AddUsernamePassword, _aliveCts.Token);
                    if (usernameRes.IsErr(out var usernameError, out var addUsernamePasswordResult))
                    {
                        return ErrorHandler(usernameError);
                    }

                    // Copies the granted username into the payload so that InitFrom and the cached
                    // _loginResult both see it.
                    inResult.InfoResultPayload.AccountInfo.Username = addUsernamePasswordResult.Username;
                }

                // Must come before RefreshIpCountryCode, which reads _titleData.ApiInfo.
                _titleData.LoadFromNet(inResult.InfoResultPayload.TitleData);

                var data = PlayfabAuthData.InitFrom(inResult);
                // If InitFrom fails, the error is reported as DataUpdateFailed but the method
                // still returns success and caches the result, leaving AuthData unchanged.
                if (data.IsErr(out var initError, out var authData))
                {
                    ErrorHandler(new PlayFabError
                    {
                        Error = PlayFabErrorCode.DataUpdateFailed,
                        ErrorMessage = initError.ToString()
                    });
                }
                else
                {
                    // Runs before AuthData is assigned. On a first run this waits, so the country
                    // code is already in PlayerPrefs when AuthDataChanged listeners run.
                    await RefreshIpCountryCode(authData);
                    AuthData = authData;
                }

                // Cached so that a later Init, such as one after reconnecting, skips the network
                // login.
                _loginResult = inResult;
                return inResult;
            }

            catch (Exception e)
            {
                return ExceptionHandler(e);
            }
        }

        /// <summary>
        /// Without a saved code the lookup is awaited. With one, the refresh runs in the background
        /// and callers keep using the saved value meanwhile.
        /// </summary>
        private async UniTask RefreshIpCountryCode(PlayfabAuthData authData)
        {
            if (PlayerPrefs.HasKey("IP_COUNTRY_CODE"))
            {
                UpdateIpCountryCode(authData).Forget();
            }
            else
            {
                await UpdateIpCountryCode(authData);
            }
        }

        /// <summary>
        /// Looks up the country code for the device's IP through the custom location API and stores
        /// it. No exception leaves this method: every failure is logged and the stored code is left
        /// as it was. It uses CancellationToken.None, so Dispose does not stop it.
        /// </summary>
        private async UniTask UpdateIpCountryCode(PlayfabAuthData authData)
        {
            try
            {
                var titleDataApiInfo = _titleData.ApiInfo;
                if (titleDataApiInfo == null)
                {
                    Debug.LogError($"[PlayfabService] Update ip country code failed: no api info");
                    return;
                }

                var endpoint = titleDataApiInfo.GetEndpoint();
                // Takes the ticket from the argument rather than AuthData, because on the login
                // path AuthData has not been assigned yet.
                var sessionTicket = authData?.SessionTicket;
                if (string.IsNullOrWhiteSpace(sessionTicket))
                {
                    Debug.LogError($"[PlayfabService] Update ip country code failed: no session ticket");
                    return;
                }
                var apiRes = await LocationApi.GetContryCode(new ApiAccess(endpoint, titleDataApiInfo.Key, sessionTicket), CancellationToken.None);
                if (apiRes.IsErr(out var apiEx, out var apiContryCode))
                {
                    Debug.LogError($"[{nameof(PlayfabService)}] Update ip country code, api failed: {apiEx}");
                }
                else
                {
                    // Only a successful lookup overwrites the key, so a failed refresh keeps the
                    // previous code.
                    PlayerPrefs.SetString("IP_COUNTRY_CODE", apiContryCode);
                    PlayerPrefs.Save();
                    Debug.Log($"[PlayfabService] Update ip country code, success: {apiContryCode}");
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"[{nameof(PlayfabService)}] Update ip country code, unexpected error: {e}");
            }
        }

        /// <summary>
        /// Requires a signed-in session. It unlinks the device id, deletes the account through the
        /// custom API, then runs Init to start a new anonymous session.
        /// </summary>
        public async UniTask<Result> DeleteAccount()
        {
            try
            {
                if (AuthData == null)
                    return ErrorHandler(new PlayFabError {Error = PlayFabErrorCode.NotAuthenticated});

                // If unlinking fails, the method returns before anything is deleted.
                var unlinkCustomIdRes = await PlayfabAdapter.A<UnlinkCustomIDRequest, UnlinkCustomIDResult>(
                    new UnlinkCustomIDRequest {CustomId = DeviceUid}, PlayFabClientAPI.UnlinkCustomID,
                    _aliveCts.Token);
                if (unlinkCustomIdRes.IsErr(out var unlinkCustomError))
                {
                    return ErrorHandler(unlinkCustomError);
                }

                var deleteAccountRes =
                    await Api.DeleteAccount.AccountDelete.Delete(GetApiAccess(), AuthData.PlayFabId, AuthData.EntityId,
                        _aliveCts.Token);
                // Cleared before the delete result is checked, so even a failed delete makes the
                // next Init log in anew.
                _loginResult = null;
                if (deleteAccountRes.IsErr(out var deleteAccountError))
                {
                    // Delete errors are exceptions, so they go through ExceptionHandler, which
                    // always signals them and reports UnknownError.
                    return ExceptionHandler(deleteAccountError);
                }

                var initRes = await Init();

                return initRes;
            }
            catch (Exception e)
            {
                return ExceptionHandler(e);
            }
        }

        /// <summary>
        /// Credential login. It picks email or username login, then force-links the device id to
        /// the signed-in account so later custom-id logins reach it, then sets AuthData. Title data
        /// and _loginResult are left untouched.
        /// </summary>
        public async UniTask<Result> Login(string login, string password)
        {
            try
            {
                if (PlayfabServiceHelper.CheckCredentials(login, password).IsErr(out var checkError))
                    return ErrorHandler(checkError);
                Res<LoginResult, PlayFabError> res;
                if (login.Contains("@"))
                {
                    res = await PlayfabAdapter.A<LoginWithEmailAddressRequest, LoginResult>(
                        PlayfabServiceHelper.GetLoginLoginWithEmailAddressRequest(login, password), PlayFabClientAPI.LoginWithEmailAddress,
                        _aliveCts.Token);
                }
                else
                {
                    res = await PlayfabAdapter.A<LoginWithPlayFabRequest, LoginResult>(
                        PlayfabServiceHelper.GetLoginLoginWidthPlayFabRequest(login, password), PlayFabClientAPI.LoginWithPlayFab,
                        _aliveCts.Token);
                }

                if (res.IsErr(out var loginError, out var loginResult))
                {
                    return ErrorHandler(loginError);
                }

                // ForceLink moves the device id off whichever account held it.
                var linkCustomIdRes = await PlayfabAdapter.A<LinkCustomIDRequest, LinkCustomIDResult>(
                    new LinkCustomIDRequest {CustomId = DeviceUid, ForceLink = true},
                    PlayFabClientAPI.LinkCustomID, _aliveCts.Token);
                if (linkCustomIdRes.IsErr(out var effLinkError))
                    return ErrorHandler(effLinkError);

                // If InitFrom fails here, the device stays linked to the new account while
                // AuthData keeps its previous value.
                return PlayfabAuthData.InitFrom(loginResult).Match(
                    data =>
                    {
                        AuthData = data;
                        return Result.Ok();
                    },
                    error => ErrorHandler(error));
            }
            catch (Exception e)
            {
                return ExceptionHandler(e);
            }
        }

        /// <summary>
        /// Creates a credentialed account. It validates the input, unlinks the device id, logs in
        /// by custom id with the helper's register request, adds the username, email and password,
        /// then sets AuthData.
        /// </summary>
        public async UniTask<Result> Register(string username, string email, string password, string repeatPassword)
        {
            try
            {
                // These two checks return without ErrorHandler, so nothing is logged or signalled;
                // "abc" against "abd" gives InvalidPassword.
                if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password) ||
                    string.IsNullOrEmpty(repeatPassword))
                    return new PlayFabError {Error = PlayFabErrorCode.InvalidParams};
                if (!password.Equals(repeatPassword))
                    return new PlayFabError {Error = PlayFabErrorCode.InvalidPassword};

                if (PlayfabServiceHelper.CheckCredentials(email, username, password).IsErr(out var checkCredentialsError))
                    return ErrorHandler(checkCredentialsError);

                // Unlinking comes first, so the custom-id login that follows no longer resolves to
                // the account the device was linked to.
                var unlinkCustomIdRes = await PlayfabAdapter.A<UnlinkCustomIDRequest, UnlinkCustomIDResult>(
                    new UnlinkCustomIDRequest {CustomId = DeviceUid}, PlayFabClientAPI.UnlinkCustomID,
                    _aliveCts.Token);
                if (unlinkCustomIdRes.IsErr(out var unlinkCustomError))
                    return ErrorHandler(unlinkCustomError);

                var realRes = await PlayfabAdapter.A<LoginWithCustomIDRequest, LoginResult>(
                    PlayfabServiceHelper.GetRegisterLoginWithCustomIdRequest(), PlayFabClientAPI.LoginWithCustomID,
                    _aliveCts.Token);
                if (realRes.IsErr(out var customIdError, out var loginResult))
                    return ErrorHandler(customIdError);

                var addUserPassRes =
                    await PlayfabAdapter.A<AddUsernamePasswordRequest, AddUsernamePasswordResult>(
                        new AddUsernamePasswordRequest {Username = username, Email = email, Password = password},
                        PlayFabClientAPI.AddUsernamePassword, _aliveCts.Token);
                if (addUserPassRes.IsErr(out var addUserPassError))
                    return ErrorHandler(addUserPassError);

                // The login result predates AddUsernamePassword, so the new username is written in
                // before InitFrom reads it.
                loginResult.InfoResultPayload.AccountInfo.Username = username;
                return PlayfabAuthData.InitFrom(loginResult).Match(
                    data =>
                    {
                        AuthData = data;
                        return Result.Ok();
                    },
                    initError => ErrorHandler(initError));
            }
            catch (Exception e)
            {
                return ExceptionHandler(e);
            }
        }

        /// <summary>
        /// Returns to an anonymous session. With no stored anonymous id, it unlinks the device and
        /// runs Init afresh. With one, it logs in to that account, force-links the device back to
        /// it, and finishes through AfterInitLoginSuccess, which caches the result and sets
        /// AuthData.
        /// </summary>
        public async UniTask<Result> Logout()
        {
            try
            {
                // The empty default means no anonymous account has been recorded on this device.
                var playfabId = PlayerPrefs.GetString("ANON_USER_PLAYFAB_ID", string.Empty);
                if (string.IsNullOrEmpty(playfabId))
                {
                    // Inner await yields the unlink Res and outer await the Result of matching on
                    // it.
                    return await (await PlayfabAdapter.A<UnlinkCustomIDRequest, UnlinkCustomIDResult>(
                            new UnlinkCustomIDRequest {CustomId = SessionData.DeviceUid},
                            PlayFabClientAPI.UnlinkCustomID, _aliveCts.Token))
                        .MatchAsync(async _ =>
                            {
                                _loginResult = null;
                                return await Init();
                            },
                            error => { return ErrorHandler(error); }
                        );
                }
                else
                {
                    return await (await PlayfabAdapter.A<LoginWithPlayFabRequest, LoginResult>(
                            PlayfabServiceHelper.GetLogoutLoginWithPlayFabRequest(playfabId,
                                PlayerPrefs.GetString("ANON_USER_PLAYFAB_PASSWORD", playfabId)),
                            PlayFabClientAPI.LoginWithPlayFab,
                            _aliveCts.Token))
                        .MatchAsync(
                            async loginResult =>
                            {
                                // Cleared before relinking; AfterInitLoginSuccess sets it again if
                                // the rest succeeds.
                                _loginResult = null;
                                return await (await PlayfabAdapter.A<LinkCustomIDRequest, LinkCustomIDResult>(
                                    new LinkCustomIDRequest {CustomId = DeviceUid, ForceLink = true},
                                    PlayFabClientAPI.LinkCustomID, _aliveCts.Token)).MatchAsync(
                                    async e =>
                                    {
                                        // The link response itself is ignored; only its success
                                        // decides whether the anonymous login is completed.
                                        return (await AfterInitLoginSuccess(loginResult)).Match(
                                            _ => { return Result.Ok(); },
                                            error => { return ErrorHandler(error); });
                                    },
                                    error => { return ErrorHandler(error); });
                            },
                            error => { return ErrorHandler(error); });
                }
            }
            catch (Exception e)
            {
                return ExceptionHandler(e);
            }
        }

        /// <summary>
        /// Updates the title display name on the server first, then locally. Reassigning the same
        /// _authData raises AuthDataChanged so listeners see the new name. A signed-in session is
        /// assumed, since _authData is used directly.
        /// </summary>
        public async UniTask<Result> UpdateDisplayName(string currentDisplayName)
        {
            try
            {
                if (string.IsNullOrEmpty(currentDisplayName))
                    return ErrorHandler(new PlayFabError {Error = PlayFabErrorCode.InvalidParams});
                var result = await PlayfabAdapter.A<UpdateUserTitleDisplayNameRequest, UpdateUserTitleDisplayNameResult>(
                    new UpdateUserTitleDisplayNameRequest {DisplayName = currentDisplayName},
                    PlayFabClientAPI.UpdateUserTitleDisplayName,
                    _aliveCts.Token);
                if (result.IsErr(out var updateError))
                {
                    return ErrorHandler(updateError);
                }

                _authData.UpdateDisplayName(currentDisplayName);
                AuthData = _authData;
                return Result.Ok();
            }
            catch (Exception e)
            {
                return ExceptionHandler(e);
            }
        }

        /// <summary>
        /// Lists every file of the player entity and picks the one named filename. A missing file
        /// gives Ok(None), which is distinct from a call error.
        /// </summary>
        public async UniTask<Res<Opt<GetFileMetadata>, PlayFabError>> GetTitlePlayerFileMeta(string filename,
            CancellationToken cancellationToken = default)
        {
            try
            {
                if (AuthData == null)
                {
                    return new PlayFabError {Error = PlayFabErrorCode.NotAuthorized};
                }

                var request = new GetFilesRequest
                {
                    Entity = new EntityKey
                    {
                        Id = AuthData.EntityId,
                        Type = AuthData.EntityType
                    }
                };
                // Linking lets either the caller's token or Dispose cancel the call.
                var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _aliveCts.Token);
                var resResult = await PlayfabAdapter.A<GetFilesRequest, GetFilesResponse>(request,
                    PlayFabDataAPI.GetFiles, cts.Token);
                return resResult.Match<Res<Opt<GetFileMetadata>, PlayFabError>>(result =>
                    {
                        var data = result.Metadata.FirstOrDefault(x => x.Key == filename);
                        // A miss makes FirstOrDefault return the default pair, whose Key is null.
                        // For example, files {"save.json"} queried with "x.dat" give None.
                        return data.Key != null ? data.Value : Opt<GetFileMetadata>.None();
                    },
                    error => { return ErrorHandler(error); });
            }
            catch (Exception e)
            {
                return ExceptionHandler(e);
            }
        }

        /// <summary>
        /// Downloads a file and stores it locally encrypted. The bytes are read as UTF-8 text,
        /// encrypted with Decipher's DES method and written to localFilePath, which mirrors
        /// UploadTitlePlayerFile decrypting the local file before upload.
        /// </summary>
        public async UniTask<Result> DownloadTitlePlayerFile(string downloadUrl, string localFilePath,
            CancellationToken cancellationToken = default)
        {
            try
            {
                Res<byte[], string> simpleGetCallRes = null;

                // SimpleGetCall reports through callbacks. Each callback stores a Res through the
                // implicit conversions of byte[] and string, and the loop below polls every Update
                // until one arrives.
                PlayFabHttp.SimpleGetCall(downloadUrl, simpleGet => { simpleGetCallRes = simpleGet; },
                    error => { simpleGetCallRes = error; });

                var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _aliveCts.Token);
                // Cancellation ends only this wait, not the HTTP call. The resulting
                // OperationCanceledException is rethrown by ExceptionHandler instead of becoming a
                // Result.
                await UniTask.WaitWhile(() => simpleGetCallRes == null, PlayerLoopTiming.Update, cts.Token);

                return await simpleGetCallRes.MatchAsync(
                    async bytes =>
                    {
                        var encryptRes =
                            Decipher.EncryptStringToBytes_Des(System.Text.Encoding.UTF8.GetString(bytes));

                        var writeRes = await MightyFileHandler.WriteBytesFileAsync(localFilePath, encryptRes, cts.Token);
                        // Passes Result.Ok as a method group for the success case; write errors
                        // become UnknownError.
                        return writeRes.Match(Result.Ok, error =>
                            ErrorHandler(new PlayFabError
                                {Error = PlayFabErrorCode.UnknownError, ErrorMessage = error.ToString()}));
                    },
                    error => ErrorHandler(new PlayFabError
                        {Error = PlayFabErrorCode.ConnectionError, ErrorMessage = error.ToString()})
                );
            }
            catch (Exception e)
            {
                return ExceptionHandler(e);
            }
        }


        /// <summary>
        /// Same download as DownloadTitlePlayerFile, but it returns the UTF-8 text instead of
        /// encrypting and saving it.
        /// </summary>
        public async UniTask<Res<string, PlayFabError>> GetTitlePlayerFileContent(string downloadUrl,
            CancellationToken cancellationToken = default)
        {
            try
            {
                Res<byte[], string> simpleGetCallRes = null;

                PlayFabHttp.SimpleGetCall(downloadUrl, simpleGet => { simpleGetCallRes = simpleGet; },
                    error => { simpleGetCallRes = error; });

                var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _aliveCts.Token);
                await UniTask.WaitWhile(() => simpleGetCallRes == null, PlayerLoopTiming.Update, cts.Token);
                return simpleGetCallRes.Match(bytes =>
                        Res<string, PlayFabError>.Ok(System.Text.Encoding.UTF8.GetString(bytes)),
                    error => ErrorHandler(new PlayFabError
                        {Error = PlayFabErrorCode.ConnectionError, ErrorMessage = error.ToString()}));
            }
            catch (Exception e)
            {
                return ExceptionHandler(e);
            }
        }

        /// <summary>
        /// Uploads a local file. It initiates the upload, reads and decrypts the local file, PUTs
        /// the plain UTF-8 bytes to the upload URL, finalizes, and returns the file's LastModified
        /// time. Most errors on this path are returned without ErrorHandler, so they are neither
        /// logged nor signalled.
        /// </summary>
        public async UniTask<Res<DateTime, PlayFabError>> UploadTitlePlayerFile(string filename,
            string localFilePath, CancellationToken cancellationToken = default)
        {
            try
            {
                if (AuthData == null)
                {
                    return new PlayFabError {Error = PlayFabErrorCode.NotAuthorized};
                }

                var initTitlePlayerFileUploadRequest = new InitiateFileUploadsRequest
                {
                    Entity = new EntityKey
                    {
                        Id = AuthData.EntityId,
                        Type = AuthData.EntityType
                    },
                    FileNames = new List<string> {filename}
                };
                var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _aliveCts.Token);
                var initTitlePlayerFileUploadResResult =
                    await PlayfabAdapter.A<InitiateFileUploadsRequest, InitiateFileUploadsResponse>(
                        initTitlePlayerFileUploadRequest,
                        PlayFabDataAPI.InitiateFileUploads,
                        cts.Token);
                // A failed initiate triggers one abort for this filename and one retry. For
                // example, an upload of "save.json" left pending blocks the first initiate, the
                // abort clears it, and the second initiate proceeds.
                if (initTitlePlayerFileUploadResResult.IsErr(out var initError, out var initResult))
                {
                    var abortRequest = new AbortFileUploadsRequest
                    {
                        Entity = new EntityKey
                        {
                            Id = AuthData.EntityId,
                            Type = AuthData.EntityType
                        },
                        FileNames = new List<string> {filename}
                    };
                    var abortResResult =
                        await PlayfabAdapter.A<AbortFileUploadsRequest, AbortFileUploadsResponse>(abortRequest,
                            PlayFabDataAPI.AbortFileUploads);
                    if (abortResResult.IsErr(out var abortError))
                        return abortError;

                    initTitlePlayerFileUploadResResult = await PlayfabAdapter
                        .A<InitiateFileUploadsRequest, InitiateFileUploadsResponse>(initTitlePlayerFileUploadRequest,
                            PlayFabDataAPI.InitiateFileUploads, cts.Token);
                    if (initTitlePlayerFileUploadResResult.IsErr(out initError, out initResult))
                    {
                        return initError;
                    }
                }

                // Any read or decrypt failure is wrapped as UnknownError carrying the error's
                // text.
                var res = await MightyFileHandler.ReadBytesFileAsync(localFilePath, cts.Token);
                if (res.IsErr(out var readError, out var bytes))
                {
                    return new PlayFabError
                        {Error = PlayFabErrorCode.UnknownError, ErrorMessage = readError.ToString()};
                }

                if (Decipher.DecryptStringFromBytes_Des(bytes).IsErr(out var encryptError, out var encryptString))
                {
                    return new PlayFabError
                        {Error = PlayFabErrorCode.UnknownError, ErrorMessage = encryptError.ToString()};
                }

                bytes = System.Text.Encoding.UTF8.GetBytes(encryptString);

                Res<byte[]> simplePutCallRes = null;

                // Only one filename was requested, so UploadDetails[0] is that file's URL.
                PlayFabHttp.SimplePutCall(initResult.UploadDetails[0].UploadUrl, bytes,
                    putBytes =>
                    {
                        simplePutCallRes = putBytes;
                    }, error =>
                    {
                        simplePutCallRes = error;
                    });

                // Same callback polling as the downloads; cancellation ends only the wait.
                await UniTask.WaitWhile(() => simplePutCallRes == null, PlayerLoopTiming.Update, cts.Token);
                if (simplePutCallRes.IsErr(out var uploadError))
                {
                    return new PlayFabError
                        {Error = PlayFabErrorCode.UnknownError, ErrorMessage = uploadError.ToString()};
                }

                var finalizeTitlePlayerFileUploadRequest = new FinalizeFileUploadsRequest
                {
                    Entity = new EntityKey
                    {
                        Id = AuthData.EntityId,
                        Type = AuthData.EntityType
                    },
                    FileNames = new List<string> {filename}
                };
                var finalizeTitlePlayerFileUploadResResult =
                    await PlayfabAdapter.A<FinalizeFileUploadsRequest, FinalizeFileUploadsResponse>(
                        finalizeTitlePlayerFileUploadRequest,
                        PlayFabDataAPI.FinalizeFileUploads,
                        cts.Token);
                if (finalizeTitlePlayerFileUploadResResult.IsErr(out var finalizeError, out var finalizeResult))
                {
                    return finalizeError;
                }

                Debug.Log($"[PlayfabService] File upload success ({filename})");
                // Takes the time from the finalize metadata for this file; if the entry is
                // missing, the result is UnknownError rather than a time.
                var kvp = finalizeResult.Metadata.FirstOrDefault(x => x.Key == filename);
                return kvp.Key == null
                    ? new PlayFabError {Error = PlayFabErrorCode.UnknownError}
                    : kvp.Value.LastModified;
            }
            catch (Exception e)
            {
                return ExceptionHandler(e);
            }
        }

        /// <summary>
        /// Sends a recovery email. An empty address gives EmailAddressNotAvailable and a malformed
        /// one gives the helper's error, both returned without logging.
        /// </summary>
        public async UniTask<Result> ResetPassword(string email)
        {
            try
            {
                if (string.IsNullOrEmpty(email))
                    return new PlayFabError {Error = PlayFabErrorCode.EmailAddressNotAvailable};
                if (PlayfabServiceHelper.CheckEmail(email).IsErr(out var checkError))
                {
                    return checkError;
                }

                var resetRes = await PlayfabAdapter
                    .A<SendAccountRecoveryEmailRequest, SendAccountRecoveryEmailResult>(
                        new SendAccountRecoveryEmailRequest {Email = email, TitleId = "YOUR_TITLE_ID"},
                        PlayFabClientAPI.SendAccountRecoveryEmail,
                        _aliveCts.Token);
                return resetRes.IsErr(out var resetError) ? resetError : Result.Ok();
            }
            catch (Exception e)
            {
                return ExceptionHandler(e);
            }
        }

        /// <summary>
        /// Writes one key into the player's publisher data. It has no AuthData check and relies on
        /// the PlayFab client session, and a failure is reported through ErrorHandler.
        /// </summary>
        public async UniTask<Result> SetUserData(string key, string val)
        {
            try
            {
                var updateReq = new UpdateUserDataRequest();
                updateReq.Data = new Dictionary<string, string> {{key, val}};
                var updateRes = await PlayfabAdapter
                    .A<UpdateUserDataRequest, UpdateUserDataResult>(
                        updateReq,
                        PlayFabClientAPI.UpdateUserPublisherData,
                        _aliveCts.Token);
                if (updateRes.IsErr(out var updateError))
                    return ErrorHandler(updateError);
                return Result.Ok();
            }
            catch (Exception e)
            {
                return ExceptionHandler(e);
            }
        }

        /// <summary>
        /// Reads one key of the signed-in player's publisher data. A missing key gives Ok(None),
        /// otherwise Ok(Some(value)), and no session gives NotAuthorized.
        /// </summary>
        public async UniTask<Res<Opt<string>, PlayFabError>> GetUserData(string key)
        {
            try
            {
                if (AuthData == null)
                {
                    return new PlayFabError {Error = PlayFabErrorCode.NotAuthorized};
                }

                var resReq = new GetUserDataRequest {PlayFabId = AuthData.PlayFabId};
                resReq.Keys = new List<string> {key};
                var res = await
                    PlayfabAdapter.A<GetUserDataRequest, GetUserDataResult>(resReq,
                        PlayFabClientAPI.GetUserPublisherData, _aliveCts.Token);
                var resResult = res.Match<Res<Opt<string>, PlayFabError>>(result =>
                {
                    return (result.Data != null && result.Data.ContainsKey(key))
                        ? Opt<string>.Some(result.Data[key].Value)
                        : Opt<string>.None();
                }, err => ErrorHandler(err));
                return resResult;
            }
            catch (Exception e)
            {
                return ExceptionHandler(e);
            }
        }

        #endregion

        /// <summary>
        /// Cancels pending calls before disposing the source, then detaches the connection listener
        /// added in the constructor.
        /// </summary>
        public void Dispose()
        {
            _aliveCts?.Cancel();
            _aliveCts?.Dispose();
            _connectionSignal.RemoveListener(OnConnection);
        }

        #region IApiAccessProvider implementation

        /// <summary>
        /// Builds access for the custom API from title-data ApiInfo and the session ticket; None
        /// when ApiInfo is absent or the ticket is blank.
        /// </summary>
        public Opt<ApiAccess> GetApiAccess()
        {
            var apiInfo = _titleData.ApiInfo;
            if (apiInfo == null) return Opt<ApiAccess>.None();
            var endpoint = apiInfo.GetEndpoint();
            var ticket = AuthData?.SessionTicket;
            return apiInfo != null && !string.IsNullOrWhiteSpace(ticket)
                ? new ApiAccess(endpoint, apiInfo.Key, ticket)
                : Opt<ApiAccess>.None();
        }

        #endregion

        /// <summary>
        /// Ready needs only some auth data, while LoggedIn also requires a non-blank session
        /// ticket.
        /// </summary>
        public bool Ready => AuthData != null;
        public bool LoggedIn => !string.IsNullOrWhiteSpace(AuthData?.SessionTicket);
    }
}
