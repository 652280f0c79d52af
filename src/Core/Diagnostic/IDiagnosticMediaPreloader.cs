/*
 * Contract for loading a scenario's media ahead of use. One call fetches speech for the scenario's
 * patient, optionally with a parent, and the other fetches its media files; each returns an
 * IMediaLoadStatus and takes a cancellation token.
 */
using System.Threading;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Cysharp.Threading.Tasks;

namespace Core.Diagnostic
{
    public interface IDiagnosticMediaPreloader
    {
        UniTask<IMediaLoadStatus> PreDownloadSpeech(
            ScenarioSelectorData selectorData,
            CheckTable checkTable,
            ScenarioRuntimeData runtimeData,
            bool patientWithParent,
            bool background,
            CancellationToken token);

        UniTask<IMediaLoadStatus> PreDownloadMediaFiles(
            ScenarioRuntimeData runtimeData,
            Opt<IMediaWarmupService> mediaWarmupServiceOpt,
            CancellationToken token);
    }
}
