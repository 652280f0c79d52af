using Core.Common;
using Core.Books.V2;
using Core.Books.V2.Source;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using System.Threading;

namespace Core.Diagnostic
{
    /// <summary>
    /// Пропускает все этапы загрузки медиафайлов и сразу возвращает успешный статус.
    /// </summary>
    [UsedImplicitly]
    public class SkipDiagnosticMediaPreloader : IDiagnosticMediaPreloader
    {
        /// <summary>
        /// Пропускает предварительную загрузку аудио-ресурсов.
        /// </summary>
        /// <param name="selectorData">Данные выбора сценария с информацией о ресурсах</param>
        /// <param name="checkTable">Таблица проверки для определения необходимых ресурсов</param>
        /// <param name="runtimeData">Данные рантайма сценария</param>
        /// <param name="patientWithParent">True если сценарий с пациентом и его родителем</param>
        /// <param name="background">True если загрузка в фоновом режиме</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Статус загрузки медиафайлов</returns>
        public UniTask<IMediaLoadStatus> PreDownloadSpeech(
            ScenarioSelectorData selectorData,
            CheckTable checkTable,
            ScenarioRuntimeData runtimeData,
            bool patientWithParent,
            bool background,
            CancellationToken token)
        {
            // All arguments are ignored and nothing is downloaded. The returned task is already
            // complete, so awaiting it never waits and the token is never checked.
            return UniTask.FromResult<IMediaLoadStatus>(new SuccessMediaLoadStatus());
        }

        /// <summary>
        /// Пропускает предварительную загрузку медиафайлов.
        /// </summary>
        /// <param name="runtimeData">Данные рантайма сценария</param>
        /// <param name="mediaWarmupServiceOpt">Опциональный сервис разогрева медиафайлов</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Статус загрузки медиафайлов</returns>
        public UniTask<IMediaLoadStatus> PreDownloadMediaFiles(
            ScenarioRuntimeData runtimeData,
            Opt<IMediaWarmupService> mediaWarmupServiceOpt,
            CancellationToken token)
        {
            // The warm-up service is never used, even when one is given, and success is always
            // reported.
            return UniTask.FromResult<IMediaLoadStatus>(new SuccessMediaLoadStatus());
        }
    }
}
