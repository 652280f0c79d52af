/*
 * Runs the web build's startup once, when the component starts. If no language is current yet, it
 * reads the language data from the build's own file. It then waits in turn for a current language,
 * a ready database reference and the addressables, and dispatches ApplicationInitializedSignal.
 * Next it loads the start scene and swaps the loading screen for the main menu under a blackout. A
 * failed language read or scene load logs an error, dispatches NotAutonomousSignal and stops the
 * sequence. One CancellationTokenSource, made in Start and cancelled in OnDestroy, ends every
 * pending wait if the object is destroyed partway through.
 */
using System;
using System.IO;
using System.Threading;
using Core.Blackout;
using Core.Books.V2;
using Core.Common;
using Core.Loading;
using Core.S3;
using Core.SceneLoader;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Supyrb;
using UnityEngine;
using UnityEngine.Networking;
using Zenject;

namespace Platform.Web
{
    /// <summary>
    /// The web build's start: its languages come with the build ("Languages.json" in
    /// StreamingAssets); it waits for the database and the addressables, loads the start scene and
    /// shows the main menu.
    /// </summary>
    public class WebBootstrap : MonoBehaviour
    {
        private const string LanguagesFile = "Languages.json";

        [Inject] private IAddressablesInitializer _addressables;
        [Inject] private Language _language;
        [Inject] private ILoading _loading;
        [Inject] private IBlackout _blackout;
        [Inject] private ISceneLoader _sceneLoader;
        [Inject] private DbRef _dbRef;

        /// <summary>
        /// Its token is passed to each wait in Start and to LoadLanguages, so that cancelling it
        /// stops the startup at whichever await is pending.
        /// </summary>
        private CancellationTokenSource _initCts;

        /// <summary>
        /// Because this is async void, no caller can observe its exceptions; the two catch blocks
        /// at the end are where failures surface.
        /// </summary>
        private async void Start()
        {
            _initCts = new CancellationTokenSource();
            try
            {
                Signals.Get<ToggleCursorSignal>().Dispatch(true);
                Signals.Get<InitializePlayerManagerSignal>().Dispatch();
                _loading.Show(string.Empty);

                // The file is read only when no language is current; an existing current language
                // is kept as it is.
                if (_language.CurrentLanguage == null)
                {
                    ShowLoadingLogSignal.Send("Loading languages");
                    var languages = await LoadLanguages(_initCts.Token);
                    if (languages.IsErr(out var languagesError, out var json))
                    {
                        Debug.LogError($"[{nameof(WebBootstrap)}] {languagesError.Message}");
                        Signals.Get<NotAutonomousSignal>().Dispatch();
                        return;
                    }

                    _language.SetLanguagesData(json);
                }

                // This wait runs whether or not the file was read above, and the next line reads
                // CurrentLanguage, so it must be non-null past this point.
                await UniTask.WaitUntil(() => _language.CurrentLanguage != null, cancellationToken: _initCts.Token);
                _loading.Show(_language.CurrentLanguage.InitializationMessageText);

                ShowLoadingLogSignal.Send("Fetching db data");
                await UniTask.WaitUntil(() => _dbRef.Ready, cancellationToken: _initCts.Token);

                ShowLoadingLogSignal.Send("Loading app resources");
                // The wait ends as soon as Source holds any value other than Waiting.
                await UniTask.WaitWhile(() => _addressables.Source == LoadSource.Waiting, cancellationToken: _initCts.Token);

                Signals.Get<ApplicationInitializedSignal>().Dispatch();

                // The token is not passed here, so destroying the object during the scene load
                // does not cancel it.
                var status = await _sceneLoader.InitStartScene();
                if (status is FailedLoadStatus failed)
                {
                    Debug.LogError(failed.debugMessage);
                    Signals.Get<NotAutonomousSignal>().Dispatch();
                    return;
                }

                // The hide operation is fired only after the loading screen is hidden and the menu
                // is shown, so those changes happen while the blackout is up.
                var hideOperation = await _blackout.ShowAndGetHideTask();
                _loading.Hide();
                Signals.Get<MainMenuToggleVisibilitySignal>().Dispatch(true);
                hideOperation.FireOperation();

                Signals.Get<ApplicationLoadedSignal>().Dispatch();
            }
            catch (OperationCanceledException)
            {
                // This catch is reached when OnDestroy cancels a pending wait, so it is logged as
                // information rather than as an error.
                Debug.Log($"[{nameof(WebBootstrap)}] Start was cancelled");
            }
            catch (Exception e)
            {
                Debug.LogError($"[{nameof(WebBootstrap)}] Failed to start: {e}");
            }
        }

        private static async UniTask<Res<string>> LoadLanguages(CancellationToken token)
        {
            // UnityWebRequest needs a URI, so the combined StreamingAssets path is made absolute
            // and then converted to its URI form.
            var uri = new Uri(Path.GetFullPath(Path.Combine(Application.streamingAssetsPath, LanguagesFile))).AbsoluteUri;
            using var request = UnityWebRequest.Get(uri);
            try
            {
                // The exception filter below lets an OperationCanceledException pass through to
                // Start's own handler instead of being turned into an Err.
                await request.SendWebRequest().WithCancellation(token);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                // Any other exception becomes an Err, using the request's own error text when it
                // has one.
                return Res<string>.Err($"No languages ({LanguagesFile}): {request.error ?? e.Message}");
            }

            // A send can complete without throwing and still fail, so the result is checked before
            // the downloaded text is read.
            return request.result == UnityWebRequest.Result.Success
                ? Res<string>.Ok(request.downloadHandler.text)
                : Res<string>.Err($"No languages ({LanguagesFile}): {request.error}");
        }

        private void OnDestroy()
        {
            // The field is null if the object is destroyed before Start runs; the null-conditional
            // operators make cancel and dispose skip that case.
            _initCts?.Cancel();
            _initCts?.Dispose();
        }
    }
}
