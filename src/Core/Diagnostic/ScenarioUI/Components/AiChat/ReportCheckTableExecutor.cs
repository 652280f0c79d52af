/*
 * Applies a categorized report to the diagnostic check table once the speaker has finished
 * talking. Each new report cancels the token of the one before it, so a report still waiting on
 * the speaker is superseded, and Finish cancels the latest one. The category number picks where
 * the data goes: a dialog trigger plus two UI steps, or one of three selector controllers after
 * the data is looked up as a check-up ID.
 */
using System.Threading;
using Core.Books;
using Core.Diagnostic.Data.AiChat;
using Core.SpeechKit;
using Cysharp.Threading.Tasks;
using System;
using UnityEngine;

namespace Core.Diagnostic.ScenarioUI.Components.AiChat
{
    public class ReportCheckTableExecutor : IReportCheckTableExecutor
    {
        /// <summary>
        /// Category codes received by OnReportCheckTableProcessorSuccess; any value outside 0 to 4
        /// throws in the async step.
        /// </summary>
        private const int NoneCategory = 0;
        private const int LetsTalkCategory = 1;
        private const int ComplaintCategory = 2;
        private const int DiseaseAnamnesisCategory = 3;
        private const int LifeAnamnesisCategory = 4;

        private readonly Speaker _speaker;
        private readonly DiagnosticController _diagnosticController;
        
        /// <summary>
        /// Token source of the report currently waiting. It is replaced on every report, and Finish
        /// only cancels it without clearing it.
        /// </summary>
        private CancellationTokenSource _checkTableCts = null;

        public ReportCheckTableExecutor(Speaker speaker, DiagnosticController diagnosticController)
        {
            _speaker = speaker;
            _diagnosticController = diagnosticController;
        }

        public void OnReportCheckTableProcessorSuccess(int category, string data)
        {
            // Cancelling before replacing means a report that arrives while an earlier one is
            // still waiting for speech supersedes it.
            _checkTableCts?.Cancel();
            _checkTableCts = new CancellationTokenSource();
            // Started with Forget, so the caller does not wait, and exceptions from the async
            // part, including the one for an unknown category, do not reach it.
            OnReportCheckTableProcessorSuccessAsync(category, data, _checkTableCts.Token).Forget();
        }

        private async UniTask OnReportCheckTableProcessorSuccessAsync(int category, string data, CancellationToken cancellationToken)
        {
            await _speaker.WaitSpeaking(cancellationToken);

            // Category 0 still waits for speech to end, then does nothing.
            if (category == NoneCategory)
            {
                return;
            }

            switch (category)
            {
                case LetsTalkCategory:
                    // The data becomes a trigger name, so data "greeting" registers
                    // "dialog_greeting", while the raw data is offered to both UI steps to sync.
                    _diagnosticController.checkTableController.RegisterTriggerInvoke("dialog_" + data);
                    _diagnosticController.View.Stage1Begin.TrySyncUiWithRegisteredAnswer(data);
                    _diagnosticController.View.Step10Ending.TrySyncUiWithRegisteredAnswer(data);
                    break;
                case ComplaintCategory:
                    // The three check-up categories share this pattern: an unknown ID logs an
                    // error and skips registration instead of throwing.
                    if (_diagnosticController.RuntimeData.CheckUpsById.TryGetValue(data, out var complaintCheckUp) == false)
                    {
                        Debug.LogError($"[AiChatPanel] OnReportCheckTableProcessorSuccess: Complaint category: checkUp not found by ID: {data}");
                        break;
                    }
                    _diagnosticController.complaintSelectorController.RegisterExternalAnswer(complaintCheckUp).Forget();
                    break;
                case DiseaseAnamnesisCategory:
                    if (_diagnosticController.RuntimeData.CheckUpsById.TryGetValue(data, out var anamnesisDiseaseCheckUp) == false)
                    {
                        Debug.LogError($"[AiChatPanel] OnReportCheckTableProcessorSuccess: Disease anamnesis category: checkUp not found by ID: {data}");
                        break;
                    }
                    _diagnosticController.anamnesisDiseaseSelectorController.RegisterExternalAnswer(anamnesisDiseaseCheckUp).Forget();
                    break;
                case LifeAnamnesisCategory:
                    if (_diagnosticController.RuntimeData.CheckUpsById.TryGetValue(data, out var anamnesisLifeCheckUp) == false)
                    {
                        Debug.LogError($"[AiChatPanel] OnReportCheckTableProcessorSuccess: Life anamnesis category: checkUp not found by ID: {data}");
                        break;
                    }
                    _diagnosticController.anamnesisLifeSelectorController.RegisterExternalAnswer(anamnesisLifeCheckUp).Forget();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(category), category, null);
            }
        }

        public void Finish()
        {
            _checkTableCts?.Cancel();
        }
    }
}
