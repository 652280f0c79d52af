/*
 * Registers the Account panel in the main menu and keeps the profile header text in step with
 * PlayFab login data. Awake takes the ProfileView on the same GameObject and subscribes to auth
 * changes. It then waits for ApplicationInitializedSignal before registering the module and
 * setting the logo text. Each auth change cancels any pending header update and starts a new one,
 * which waits until the database reference is ready before writing the localized name lines.
 */
using System.Threading;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.PF;
using Core.Signals;
using Core.UI;
using Cysharp.Threading.Tasks;
using EmailValidation;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Zenject;

namespace Core.Profile
{
    public class ProfileController: MonoBehaviour
    {

        [SerializeField]
        private Sprite mainMenuIcon;

        [Inject]
        private DbRef _dbRef;

        [Inject]
        private PlayfabService _playfab;

        private ProfileView _currentView;
        private CancellationTokenSource _cts;

        private ApplicationInitializedSignal _applicationInitializedSignal;
        void Awake()
        {
            _currentView = GetComponent<ProfileView>();
            // Subscribed in Awake, so auth changes that arrive before initialization still update
            // the header once the database is ready.
            _playfab.AuthDataChanged += UpdateDisplayName;
            Supyrb.Signals.Get<ApplicationInitializedSignal>(out _applicationInitializedSignal);
            // Module registration and the TextData lookup are deferred until the application
            // reports it is initialized.
            _applicationInitializedSignal.AddListener(Init);
        }

        void Init(){
            // SetActivePanel is passed as the show/hide callback, so the main menu toggles this
            // view's root directly.
            Supyrb.Signals.Get<MainMenuAddModuleSignal>().Dispatch(new MainMenuAddModuleSignal.Config(MainMenuModuleId.Account, mainMenuIcon, SetActivePanel, _currentView.root.transform, -2));
            _currentView.logoPostscript.text = TextData.Get(689);
        }

        void SetActivePanel(bool val){
            _currentView.root.SetActive(val);
        }

        public void ShowCentralBox(bool val){
            _currentView.centralBox.SetActive(val);
        }

        void UpdateDisplayName(Core.Common.Opt<PlayfabAuthData> opt){

            // Cancels the previous update before checking the data, so a logout also stops a
            // pending update that has not run yet.
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            if(!opt.IsSome(out var data))return;

            UpdateDisplayNameRoutine(data.DisplayName, data.UserName, _cts.Token).Forget();
        }

        async UniTaskVoid UpdateDisplayNameRoutine(string newName, string userName, CancellationToken token = default)
        {

            // Waits until _dbRef is ready, which TextData presumably needs; cancelling the token
            // ends the wait before any label is written.
            await UniTask.WaitUntil(() => _dbRef.Ready, PlayerLoopTiming.Update, token);

            try {

                // An empty or null name selects the greeting text plus "!"; otherwise the labelled
                // form "<label>: <name>" is used.
                _currentView.displayName.text = string.IsNullOrEmpty(newName) ? TextData.Get(15) + "!" : TextData.Get(334) + ": " + newName;
                // The user-name line is hidden only when the name is null; an empty string still
                // shows the label.
                _currentView.userName.gameObject.SetActive(userName != null);
                _currentView.userName.text = TextData.Get(333) + ": " + userName;

            } catch (System.Exception e) {
                Debug.LogError($"[{nameof(ProfileController)}] Error in {nameof(UpdateDisplayNameRoutine)}: {e}");
            }
        }

        public void ToggleSync(bool active)
        {

            _currentView.syncRoot.SetActive(active);
        }

        void OnDestroy()
        {
            // Guarded with ?. because Awake may not have obtained the signal before this object is
            // destroyed.
            _applicationInitializedSignal?.RemoveListener(Init);
        }
    }
}
