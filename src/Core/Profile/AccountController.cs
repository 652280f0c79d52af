/*
 * Runs the account part of the profile screen. It wires the view's buttons to PlayFab calls for
 * login, registration, display-name change, password reset, logout and account deletion, and to
 * the license activation service, and reports failures as warning signals. Network calls are
 * wrapped in ToggleSync(true)/ToggleSync(false) on the sibling ProfileController, and opening a
 * form hides the profile's central box. When auth data changes, it refreshes the shown name and
 * switches the local data directory to that user, cancelling any earlier switch still pending.
 * Login, registration and deletion first wait for a blocking card download and stop if it fails;
 * after login or registration, dialogs offer to move or merge anonymous progress into the account.
 */
using Core.Books;
using Core.Common;
using Core.EmailValidator;
using Core.FlashCards.Internal.RepetitionData;
using Core.License;
using Core.PF;
using Core.Prefetch;
using Core.Signals;
using Core.Statistics;
using Cysharp.Threading.Tasks;
using PlayFab;
using Supyrb;
using UnityEngine;
using Zenject;

namespace Core.Profile
{
    public class AccountController : MonoBehaviour
    {
        [Inject]
        readonly PlayfabService _playfab = null;

        [Inject]
        readonly Language _language = null;

        [Inject]
        readonly ActivationService _activationService;
        
        [Inject]
        readonly CasePrefetcher _casePrefetcher = null;

        /// <summary>
        /// Both this view and the ProfileController below are fetched from this same GameObject in
        /// Awake, so the two components must sit beside this one.
        /// </summary>
        AccountView _accountView;

        ProfileController _profileController;
        
        /// <summary>
        /// Holds the source for the most recent directory switch only; it is replaced on every auth
        /// change and cancelled on destroy.
        /// </summary>
        System.Threading.CancellationTokenSource _changeDirectoryTokenSource;

        /// <summary>
        /// Event subscriptions made here are removed in OnDestroy. The button listeners stay on the
        /// view's own controls.
        /// </summary>
        void Awake()
        {
            _profileController = GetComponent<ProfileController>();
            _accountView = GetComponent<AccountView>();

            _playfab.AuthDataChanged += OnAuthDataChanged;

            // Async handlers are started with Forget, so the click callback returns at once while
            // the request keeps running.
            _accountView.dataSubmit.onClick.AddListener(() => { SubmitChangedData().Forget(); });
            _accountView.loginSubmit.onClick.AddListener(() => { Login().Forget(); });
            _accountView.activationSubmit.onClick.AddListener(() => { Activate().Forget(); });
            _accountView.registerSubmit.onClick.AddListener(() => { Register().Forget(); });
            _accountView.resetPwdSubmit.onClick.AddListener(() => { ResetPassword().Forget(); });
            _accountView.closeData.onClick.AddListener(() => { ShowDataForm(false); });
            _accountView.closeActivation.onClick.AddListener(() => { ShowActivationForm(false); });
            _accountView.closeLogin.onClick.AddListener(() => { ShowLoginForm(false); });
            _accountView.closeRegister.onClick.AddListener(() => { ShowRegisterForm(false); });
            _accountView.closeResetPwd.onClick.AddListener(() => { ShowResetPwdForm(false); });
            _accountView.loginResetPwdButton.onClick.AddListener(() => { ShowResetPwdForm(true); });
            _accountView.identificatorInvisibleButton.onClick.AddListener(CopyToClipboard);
            // Every edit of the name field re-decides whether the submit button is shown.
            _accountView.displayNameInput.onValueChanged.AddListener(UpdateDataSubmitButton);
            // Key info from the activation service goes straight to the view, with no handling in
            // this class.
            _activationService.OnKeyInfoChange += _accountView.SetKeyInfo;
        }

        /// <summary>
        /// A missing auth value or an empty display name both show an empty field. The same value
        /// is stored as the previous name, so the submit button stays hidden until the user types
        /// something different.
        /// </summary>
        void OnAuthDataChanged(Opt<PlayfabAuthData> authDataOpt)
        {
            string displayName = authDataOpt.IsSome(out var authData) && !string.IsNullOrEmpty(authData.DisplayName)
                ? authData.DisplayName
                : "";
            _accountView.displayNameInput.text = displayName;
            _accountView.displayNamePreviousValue = displayName;
            
            // Cancelling the older switch stops it from finishing later than this newer one. For
            // example, if auth changes twice before the language has loaded, only the second
            // switch runs.
            _changeDirectoryTokenSource?.Cancel();
            _changeDirectoryTokenSource = new System.Threading.CancellationTokenSource();
            ChangeDirectoryAsync(authDataOpt, _changeDirectoryTokenSource.Token).Forget();
        }

        private async UniTaskVoid ChangeDirectoryAsync(Opt<PlayfabAuthData> authDataOpt,
            System.Threading.CancellationToken cancellationToken)
        {
            // Checks once per Update frame until a language is known, because the directory
            // depends on it. Cancellation ends the wait without switching.
            await UniTask.WaitUntil(() => _language.CurrentLanguage != null, PlayerLoopTiming.Update, cancellationToken);
            if (authDataOpt.IsSome(out var authData))
            {
                // Anonymous accounts pass a null id, the same as the logged-out branch below, so
                // both use the directory for no user.
                DirectoryPath.SwitchToUser(_language.CurrentLanguage, authData.IsAnonymous ? null : authData.PlayFabId);
            } else
            {
                DirectoryPath.SwitchToUser(_language.CurrentLanguage, null);
            }
        }

        async UniTaskVoid Activate()
        {
            _profileController.ToggleSync(true);
            // The key is uppercased before it is sent, so the letter case the user types does not
            // matter. On success the field is cleared, and on error it keeps its text next to the
            // warning.
            Res res = await _activationService.Activate(_accountView.activationInput.text.ToUpper());
            if (res.IsErr(out System.Exception err1))
                Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(err1.Message));
            else
                _accountView.activationInput.text = "";

            _profileController.ToggleSync(false);
        }

        void UpdateDataSubmitButton(string nameInput)
        {
            // For example, if the stored name is "Ann", typing "Anna" shows the button and
            // deleting back to "Ann" hides it again.
            _accountView.dataSubmit.gameObject.SetActive(nameInput != _accountView.displayNamePreviousValue);
        }

        /// <summary>
        /// The four form methods below keep each form and the central box in opposite states:
        /// opening a form hides the box, and closing it shows the box again.
        /// </summary>
        public void ShowDataForm(bool val)
        {
            _profileController.ShowCentralBox(!val);
            _accountView.ShowDataForm(val);
        }

        public void ShowActivationForm(bool val)
        {
            _profileController.ShowCentralBox(!val);
            _accountView.ShowActivationForm(val);
        }

        public void ShowLoginForm(bool val)
        {
            _profileController.ShowCentralBox(!val);
            _accountView.ShowLoginForm(val);
        }

        public void ShowRegisterForm(bool val)
        {
            _profileController.ShowCentralBox(!val);
            _accountView.ShowRegisterForm(val);
        }

        public void ShowLogoutPrompt()
        {
            // The single button only confirms. Logout starts only when that button is pressed.
            Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning2Config
            (
                new WarningTextConfig(TextData.Get(330)),
                new WarningButtonConfig(() => { Logout().Forget(); })
            ));
        }

        async UniTaskVoid Logout()
        {
            _profileController.ToggleSync(true);
            var res = await _playfab.Logout();
            if (res.IsErr(out var logoutError))
            {
                OnError(logoutError);
            }

            _profileController.ToggleSync(false);
            // The central box is shown again even when logout failed.
            _profileController.ShowCentralBox(true);
        }

        public void ShowDeleteAccountPrompt()
        {
            Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning2Config
            (
                new WarningTextConfig(TextData.Get(417)),
                new WarningButtonConfig(() =>
                {
                    // The box is hidden while deletion runs and shown again once DeleteAccount
                    // completes, whether or not the account was deleted.
                    _profileController.ShowCentralBox(false);
                    DeleteAccount().ContinueWith(() => _profileController.ShowCentralBox(true)).Forget();
                })
            ));
        }

        async UniTask DeleteAccount()
        {
            //Download all cards before the account is deleted and data is lost
            bool downloadFailed = await _casePrefetcher.DownloadBlocking();
            
            // DownloadBlocking returns true on failure. In that case nothing is deleted, and this
            // method itself shows no warning.
            if (!downloadFailed)
            {
                _profileController.ToggleSync(true);
                var res = await _playfab.DeleteAccount();
                if (res.IsErr(out var deleteError)) OnError(deleteError);
                _profileController.ToggleSync(false);
            }
        }

        /// <summary>
        /// Swaps the reset and login forms, so closing the reset form brings the login form back.
        /// The canvas is activated so that the form shows even when it opens from the login button.
        /// </summary>
        void ShowResetPwdForm(bool val)
        {
            _profileController.ShowCentralBox(false);
            _accountView.ShowResetPwdForm(val);
            _accountView.ShowLoginForm(!val);
            _accountView.canvas.SetActive(true);
        }

        /// <summary>
        /// Maps known PlayFab error codes to localized text. Any other code is shown by its enum
        /// name, so every error produces some warning.
        /// </summary>
        static void OnError(PlayFabError error)
        {
            Debug.Log("Here's some debug information:");
            Debug.Log(error.Error);
            string msg;
            switch (error.Error)
            {
                case PlayFabErrorCode.UsernameNotAvailable:
                    msg = TextData.Get(34);
                    break;
                case PlayFabErrorCode.EmailAddressNotAvailable:
                    msg = TextData.Get(35);
                    break;
                case PlayFabErrorCode.ConnectionError:
                    msg = TextData.Get(30);
                    break;
                case PlayFabErrorCode.InvalidUsername:
                    msg = TextData.Get(36);
                    break;
                case PlayFabErrorCode.InvalidEmailAddress:
                    msg = TextData.Get(37);
                    break;
                case PlayFabErrorCode.InvalidPassword:
                    msg = TextData.Get(38);
                    break;
                case PlayFabErrorCode.InvalidEmailOrPassword:
                    msg = TextData.Get(39);
                    break;
                case PlayFabErrorCode.InvalidUsernameOrPassword:
                    msg = TextData.Get(43);
                    break;
                case PlayFabErrorCode.AccountNotFound:
                    msg = TextData.Get(40);
                    break;
                case PlayFabErrorCode.NameNotAvailable:
                    msg = TextData.Get(252);
                    break;
                default:
                    msg = error.Error.ToString();
                    break;
            }

            Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(msg));
        }

        async UniTaskVoid SubmitChangedData()
        {
            _profileController.ToggleSync(true);
            var res = await _playfab.UpdateDisplayName(_accountView.displayNameInput.text);
            if (res.IsErr(out PlayFabError err))
                OnError(err);
            _profileController.ToggleSync(false);
            // The form closes only when the update succeeded. On error it stays open with the
            // user's text.
            if (res.IsOk()) ShowDataForm(false);
        }

        /// <summary>
        /// On invalid input it logs the address and shows warning text 607, with an empty string if
        /// that text is missing.
        /// </summary>
        static bool ValidateEmail(string email)
        {
            if (EmailValidator.EmailValidator.EmailIsValid(email))
                return true;

            Debug.LogError("[AccountController] Error validating email, email: " + email);
            Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(TextData.Get(607) ?? ""));
            return false;
        }

        /// <summary>
        /// Steps run in this order: card download, local email check, the PlayFab call, clearing
        /// the form, then the migration prompts.
        /// </summary>
        async UniTaskVoid Register()
        {
            //Download all cards to be able to move progress
            bool downloadFailed = await _casePrefetcher.DownloadBlocking();
            
            if (!downloadFailed)
            {
                _profileController.ToggleSync(true);
                string username = _accountView.usernameRegisterInput.text;
                string email = _accountView.emailRegisterInput.text;
                string password = _accountView.passwordRegisterInput.text;
                string repeatedPassword = _accountView.repeatPasswordRegisterInput.text;

                // The email is checked before any network call. Because sync is already on, this
                // early exit must turn it off again.
                if (!ValidateEmail(email))
                {
                    _profileController.ToggleSync(false);
                    return;
                }

                var res = await _playfab.Register(username, email, password, repeatedPassword);
                // Here data is true when registration failed. Sync is turned off before the
                // failure is handled, so the spinner clears either way.
                var data = res.IsErr(out PlayFabError err);
                _profileController.ToggleSync(false);
                if (data)
                {
                    OnError(err);
                    return;
                }

                ShowRegisterForm(false);

                _accountView.usernameRegisterInput.text = "";
                _accountView.emailRegisterInput.text = "";
                _accountView.passwordRegisterInput.text = "";
                _accountView.repeatPasswordRegisterInput.text = "";
            
                // Migration is offered only when the new auth data has both a PlayFabId and a
                // UserName. Otherwise the method ends after closing the form.
                if (_playfab.AuthData is {PlayFabId: { }} && _playfab.AuthData is {UserName: { }} authData)
                {
                    string playfabId = authData.PlayFabId;
                    string playfabUsername = authData.UserName;
                    
                    // The statistics prompt comes first. The flash-card prompt is shown only after
                    // the statistics prompt has an answer.
                    if (StatisticsResolver.DoesAnonDataExist(_language))
                    {
                        // Stays None until one of the two dialog buttons sets true (move) or false
                        // (keep separate).
                        var moveConfirmation = Opt<bool>.None();
                
                        Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning2Config
                        (
                            new WarningTextConfig(TextData.Get(332).Replace("#", playfabUsername)),
                            new WarningButtonConfig(() => { moveConfirmation = Opt<bool>.Some(true); }),
                            new WarningButtonConfig(() => { moveConfirmation = Opt<bool>.Some(false); })
                        ));
                        
                        // Polls every frame until a button is pressed.
                        await UniTask.WaitWhile(() => moveConfirmation.IsNone());
                        
                        if (moveConfirmation.IsSome(out var moveAnswer) && moveAnswer)
                        {
                            // The move is fire-and-forget, so the next prompt can appear before it
                            // finishes.
                            StatisticsResolver.MoveAfterRegistration(_playfab, _language, playfabId).Forget();
                        }
                    }

                    if (FlashCardsResolver.DoesAnonDataExist(_language.CurrentLanguage))
                    {
                        var moveConfirmation = Opt<bool>.None();
                
                        Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning2Config
                        (
                            new WarningTextConfig(TextData.Get(560).Replace("#", playfabUsername)),
                            new WarningButtonConfig(() => { moveConfirmation = Opt<bool>.Some(true); }),
                            new WarningButtonConfig(() => { moveConfirmation = Opt<bool>.Some(false); })
                        ));
                        
                        await UniTask.WaitWhile(() => moveConfirmation.IsNone());
                        
                        if (moveConfirmation.IsSome(out var moveAnswer) && moveAnswer)
                        {
                            // The argument order here is id, then language. The login path's
                            // MergeAfterLogin takes language, then id.
                            FlashCardsResolver.MoveAfterRegistration(_playfab, playfabId, _language.CurrentLanguage).Forget();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as Register, but it has no local email check and it merges anonymous data into
        /// the existing account instead of moving it.
        /// </summary>
        async UniTaskVoid Login()
        {
            //Download all cards to be able to move progress
            bool downloadFailed = await _casePrefetcher.DownloadBlocking();
            
            if (!downloadFailed)
            {
                _profileController.ToggleSync(true);
                string email = _accountView.emailLoginInput.text;
                string password = _accountView.passwordLoginInput.text;

                var data = await _playfab.Login(email, password);
                _profileController.ToggleSync(false);
                if (data.IsErr(out PlayFabError err))
                {
                    OnError(err);
                    return;
                }

                ShowLoginForm(false);
                _accountView.emailLoginInput.text = "";
                _accountView.passwordLoginInput.text = "";
                
                // As in Register, both PlayFabId and UserName must be present before any merge
                // prompt appears.
                if (_playfab.AuthData is {PlayFabId: { }} && _playfab.AuthData is {UserName: { }} authData)
                {
                    string playfabId = authData.PlayFabId;
                    string playfabUsername = authData.UserName;
                    
                    if (StatisticsResolver.DoesAnonDataExist(_language))
                    {
                        var moveConfirmation = Opt<bool>.None();
                
                        Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning2Config
                        (
                            new WarningTextConfig(TextData.Get(332).Replace("#", playfabUsername)),
                            new WarningButtonConfig(() => { moveConfirmation = Opt<bool>.Some(true); }),
                            new WarningButtonConfig(() => { moveConfirmation = Opt<bool>.Some(false); })
                        ));
                        
                        await UniTask.WaitWhile(() => moveConfirmation.IsNone());
                        
                        if (moveConfirmation.IsSome(out var moveAnswer) && moveAnswer)
                        {
                            // Merging is used here rather than the registration move, because the
                            // account may already hold its own data.
                            StatisticsResolver.MergeAfterLogin(_playfab, _language, playfabId).Forget();
                        }
                    }

                    if (FlashCardsResolver.DoesAnonDataExist(_language.CurrentLanguage))
                    {
                        var moveConfirmation = Opt<bool>.None();
                
                        Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning2Config
                        (
                            new WarningTextConfig(TextData.Get(560).Replace("#", playfabUsername)),
                            new WarningButtonConfig(() => { moveConfirmation = Opt<bool>.Some(true); }),
                            new WarningButtonConfig(() => { moveConfirmation = Opt<bool>.Some(false); })
                        ));
                        
                        await UniTask.WaitWhile(() => moveConfirmation.IsNone());
                        
                        if (moveConfirmation.IsSome(out var moveAnswer) && moveAnswer)
                        {
                            FlashCardsResolver.MergeAfterLogin(_playfab, _language.CurrentLanguage, playfabId).Forget();
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// The email is sent without the local validation that Register uses, and PlayFab's error
        /// codes cover bad input.
        /// </summary>
        async UniTaskVoid ResetPassword()
        {
            _profileController.ToggleSync(true);
            string email = _accountView.resetPwdInput.text;
            var res = await _playfab.ResetPassword(email);
            _profileController.ToggleSync(false);
            if (res.IsErr(out PlayFabError err))
            {
                OnError(err);
                return;
            }

            // Closing the reset form also reopens the login form, through ShowResetPwdForm.
            ShowResetPwdForm(false);
        }

        static void CopyToClipboard()
        {
            // Copies only the last 12 characters of the device id. For a 20-character id, charGap
            // is 8, and Substring(8, 12) takes characters 8 to 19.
            string s = SessionData.DeviceUid;
            int len = s.Length;
            int charGap = len - 12;
            GUIUtility.systemCopyBuffer = s.Substring(charGap, len - charGap);
            // The warning confirms the copy, since the button that triggers it is invisible.
            Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(TextData.Get(292)));
        }

        /// <summary>
        /// Unsubscribing and cancelling here keep a pending directory switch or a later auth event
        /// from reaching this destroyed component.
        /// </summary>
        void OnDestroy()
        {
            _activationService.OnKeyInfoChange -= _accountView.SetKeyInfo;
            _playfab.AuthDataChanged -= OnAuthDataChanged;
            _changeDirectoryTokenSource?.Cancel();
        }
    }
}
