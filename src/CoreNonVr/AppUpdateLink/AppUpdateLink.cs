/*
 * Checks whether a newer app build is published for one platform and, if so, opens its download
 * link. The constructor subscribes to the app-update signal and starts a startup check that waits
 * until title data comes from PF and text data is ready. The startup check asks the user first
 * through a warning prompt, while a signal-triggered check opens the link without asking. Each
 * signal cancels any check still pending on the shared token source, then starts a new one.
 */
using System;
using System.Threading;
using Core.Books;
using Core.Common;
using Core.PF.TitleData;
using Core.Signals;
using Core.Utils;
using Cysharp.Threading.Tasks;
using Supyrb;
using UnityEngine;
using Zenject;

namespace CoreNonVr.AppUpdateLink
{
    /// <summary>
    /// компонент для проверки через сервер обновлений 
    /// проверяет обновления сразу при своей инициализации 
    /// и проверяет при сигнале обновления приложения
    /// </summary>
    public class AppUpdateLink : IDisposable
    {
        private readonly AppUpdateSignal _appUpdateSignal;

        /// <summary>
        /// "Win", "Android"
        /// ключ платформы указывается для одного конкретного экземпляра AppUpdateLink
        /// </summary>
        private readonly string _platformKey;

        private CancellationTokenSource _cts;

        /// <summary>
        /// Filled by Zenject field injection, which runs after the constructor, so it is only read
        /// inside the awaited checks.
        /// </summary>
        [Inject] PlayfabTitleData _titleData;

        public AppUpdateLink(string platformKey)
        {
            _platformKey = platformKey;

            Signals.Get(out _appUpdateSignal);
            _appUpdateSignal.AddListener(OnAppUpdateSignal);

            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            UpdateWhenDependenciesReady(_cts.Token).Forget();
        }

        private async UniTaskVoid UpdateWhenDependenciesReady(CancellationToken cancellationToken)
        {
            await UniTask.WaitUntil(() => _titleData.Source == LoadSource.PF,
                PlayerLoopTiming.Update, cancellationToken);

            await UniTask.WaitUntil(() => TextData.IsReady,
                PlayerLoopTiming.Update, cancellationToken);
            // Passing false makes this check ask the user before opening the link.
            UpdateByLink(false, cancellationToken).Forget();
        }

        private void OnAppUpdateSignal()
        {
            _cts?.Cancel();
            _cts = new CancellationTokenSource();

            UpdateByLink(true, _cts.Token).Forget();
        }

        private async UniTaskVoid UpdateByLink(
            bool userPermission,
            CancellationToken cancellationToken)
        {
            await UniTask.WaitUntil(() => _titleData.Source == LoadSource.PF,
                PlayerLoopTiming.Update, cancellationToken);

            // If no valid version link can be built for this platform key, the error is logged and
            // the check ends.
            if (VersionLink.FromTitleData(_titleData, _platformKey)
                .IsErr(out var error, out var versionLink))
            {
                Debug.LogError(error);
                return;
            }

            // The installed version must be strictly lower than the published one to continue;
            // equal or higher versions end the check.
            if (VersionUtils.ConvertVersion(Application.version) >=
                VersionUtils.ConvertVersion(versionLink.Version))
                return;

            // With userPermission true, short-circuiting means the prompt is never shown.
            var permission = userPermission || await ShowAndWaitWarningPrompt(cancellationToken);

            // The cursor is turned on whether or not the user agreed.
            Signals.Get<ToggleCursorSignal>()
                .Dispatch(true);
            if (!permission)
                return;

            Application.OpenURL(versionLink.Link);
        }

        private static async UniTask<bool> ShowAndWaitWarningPrompt(
            CancellationToken cancellationToken)
        {
            await UniTask.WaitUntil(() => TextData.IsReady, PlayerLoopTiming.Update, cancellationToken);

            // -1 marks the prompt as unanswered; the first callback sets 1 (accept), the second 0,
            // and the wait below polls every Update until it changes.
            var userAnswer = new Box<int>(-1);
            var config = new Warning2Config(
                TextData.Get(7),
                () => userAnswer.value = 1,
                () => userAnswer.value = 0);

            Signals.Get<ShowWarningSignal>().Dispatch(config);

            await UniTask.WaitUntil(() => userAnswer.value != -1,
                PlayerLoopTiming.Update, cancellationToken);
            return userAnswer.value == 1;
        }

        public void Dispose()
        {
            _appUpdateSignal?.RemoveListener(OnAppUpdateSignal);
        }
    }
}
