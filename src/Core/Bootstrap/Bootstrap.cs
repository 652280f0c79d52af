/*
 * Drives app startup from a scene object. Awake sets the frame rate and subscribes to the failure
 * signal. Start fires the PlayFab bootstrap without awaiting it, then polls injected services in a
 * fixed order (title data, language, book database, db reference, addressables) before it loads
 * the start scene, lifts the blackout and announces readiness through Supyrb signals. Each polling
 * wait uses the one cancellation source that OnDestroy cancels, so leaving the scene ends a
 * pending Start through the cancellation branch. If the start scene fails to load, the
 * not-autonomous signal is dispatched, and its handler offers Restart or Exit.
 */
using System;
using System.Linq;
using System.Threading;
using Core.AppConfig;
using Core.Blackout;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.Loading;
using Core.PF;
using Core.PF.TitleData;
using Core.S3;
using Core.SceneLoader;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Supyrb;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using Zenject;
using Application = UnityEngine.Application;
using Debug = UnityEngine.Debug;

namespace Core.Bootstrap
{
    using Signals = Supyrb.Signals;

    public class Bootstrap : MonoBehaviour
    {
        [Inject] private IAddressablesInitializer _addressables;
        [Inject] private Language _language;
        [Inject] private BookDatabase _bookDatabase;
        [Inject] private ILoading _loading;
        [Inject] private IBlackout _blackout;
        [Inject] private PlayfabService _playfab;
        [Inject] private PlayfabTitleData _titleData;
        [Inject] private AppConfig.AppConfig _appConfig;
        [Inject] private ISceneLoader _sceneLoader;
        [Inject] private DbRef _dbRef;

        private CancellationTokenSource _initCts;
        private NotAutonomousSignal _notAutonomousSignal;


        private void Awake()
        {
            // The mobile config flag selects 30 fps; otherwise the rate is 60.
            Application.targetFrameRate = _appConfig.Get(AppConfig.AppConfig.Type.Mobile) ? 30 : 60;

            // The instance is kept in a field so OnDestroy removes the same listener that is added
            // here.
            Signals.Get(out _notAutonomousSignal);
            _notAutonomousSignal.AddListener(OnNotAutonomous);

            // The early return means the debug manager's runtime UI is switched off only in the
            // editor.
            if (!Application.isEditor)
            {
                return;
            }

            DebugManager.instance.enableRuntimeUI = false;
        }

        /// <summary>
        /// Nothing awaits an async void method, so every failure must be caught here; cancellation
        /// is logged apart from other errors.
        /// </summary>
        private async void Start()
        {
            try
            {
                _initCts = new CancellationTokenSource();

                // Start continues at once, and any exception from this call is not caught by the
                // surrounding try block.
                _playfab.BootstrapAsync().Forget(); // no await

                Application.runInBackground = true;

                // The cursor stays shown and blocked through loading; both are reversed once
                // ApplicationInitializedSignal has been dispatched.
                Signals.Get<ToggleCursorSignal>().Dispatch(true);
                Signals.Get<ToggleCursorBlockSignal>().Dispatch(true);

                Signals.Get<InitializePlayerManagerSignal>().Dispatch();

                _loading.Show(string.Empty);
                ShowLoadingLogSignal.Send("Updating server data");

                // Each wait polls until its service leaves Waiting or the token is cancelled. The
                // language wait must come before the next line, which dereferences
                // CurrentLanguage.
                await UniTask.WaitWhile(() => _titleData.Source == LoadSource.Waiting, cancellationToken: _initCts.Token);
                await UniTask.WaitUntil(() => _language.CurrentLanguage != null, cancellationToken: _initCts.Token);

                _loading.Show(_language.CurrentLanguage.InitializationMessageText);

                ShowLoadingLogSignal.Send("Fetching server data");
                await UniTask.WaitWhile(() => _bookDatabase.Source == LoadSource.Waiting, cancellationToken: _initCts.Token);

                ShowLoadingLogSignal.Send("Fetching db data");
                await UniTask.WaitUntil(() => _dbRef.Ready, cancellationToken: _initCts.Token);

                ShowLoadingLogSignal.Send("Loading app resources");
                await UniTask.WaitWhile(() => _addressables.Source == LoadSource.Waiting, cancellationToken: _initCts.Token);

                ShowLoadingLogSignal.Send("Preparing app modules");
                Signals.Get<ApplicationInitializedSignal>().Dispatch();

                Signals.Get<ToggleCursorBlockSignal>().Dispatch(false);
                Signals.Get<ToggleCursorSignal>().Dispatch(false);

                // On failure Start returns with the loading screen still shown, and the
                // not-autonomous handler takes over.
                var levelLoadStatus = await _sceneLoader.InitStartScene();
                if (levelLoadStatus is FailedLoadStatus failedStatus)
                {
                    Debug.LogError(failedStatus.debugMessage);
                    Signals.Get<NotAutonomousSignal>().Dispatch();
                    return;
                }

                ShowLoadingLogSignal.Send("Application loaded");

                // The awaited value is the operation that later hides the blackout, so hiding the
                // loading screen and showing the menu happen while the blackout is up.
                var hideOperation = await _blackout.ShowAndGetHideTask();

                _loading.Hide();

                Signals.Get<MainMenuToggleVisibilitySignal>().Dispatch(true);

                // Expo mode turns on only when title data holds expo settings and this device's id
                // is in the listed devices.
                if (_titleData.ExpoSettings.IsSome(out var expoSettings))
                {
                    if (expoSettings.Devices.Any(d => d.Id == SessionData.DeviceUid))
                    {
                        Signals.Get<ToggleExpoModeSignal>().Dispatch(true);
                    }
                }

                // The blackout is hidden only after the menu and expo mode are set.
                hideOperation.FireOperation();


                Signals.Get<ApplicationLoadedSignal>().Dispatch();
            }
            catch (OperationCanceledException)
            {
                Debug.Log($"[{nameof(Bootstrap)}] Start was cancelled");
            }
            catch (Exception e)
            {
                Debug.LogError($"[{nameof(Bootstrap)}] Failed to start: {e}");
            }
        }

        /// <summary>
        /// Static selector, session and text state is cleared so a reloaded scene starts fresh.
        /// </summary>
        private void OnDestroy()
        {
            ISelectorController.LastActiveController = null;
            SessionData.Reset();
            TextData.Reset();

            // Cancel comes before Dispose so a pending wait in Start wakes with cancellation; the
            // null checks cover destruction before Start ran.
            _initCts?.Cancel();
            _initCts?.Dispose();

            _notAutonomousSignal?.RemoveListener(OnNotAutonomous);
        }

        private void OnNotAutonomous()
        {
            const string exitText = "Exit";
            const string restartText = "Restart";

            var warningConfig = Signals.Get<ShowWarningSignal>();
            // The dialog offers two choices: Restart reloads the first scene and Exit quits the
            // application.
            warningConfig.Dispatch(new Warning2Config(
                new WarningTextConfig("Application failed to start.\nInternet connection is required."),
                new WarningButtonConfig(restartText, () =>
                {
                    // Restart moves the matching root object into the active scene, so the
                    // single-mode load of build index 0 unloads it along with that scene.
                    var nameOfObjectsToReset = new[] { nameof(ProjectContext) };
                    var allGameObject = gameObject.scene.GetRootGameObjects();
                    foreach (var nameOfObjectToReset in nameOfObjectsToReset)
                    {
                        var objectToReset =
                            Array.Find(allGameObject, x => x.name.Contains(nameOfObjectToReset));
                        if (objectToReset != null)
                        {
                            SceneManager.MoveGameObjectToScene(objectToReset, SceneManager.GetActiveScene());
                        }
                        else
                        {
                            Debug.LogError($"Unable to reset {nameOfObjectToReset}");
                        }
                    }

                    SceneManager.LoadScene(0);
                    Signals.Get<MainMenuToggleVisibilitySignal>().Dispatch(true);
                }),
                new WarningButtonConfig(exitText, () => Application.Quit())));
        }
    }
}
