/*
 * Applies classified chat results to the dialog sections once the speaker stops talking. Each
 * result arrives as a category number plus an id string. OnReportCheckTableProcessorSuccess
 * cancels any result still waiting; the async part then awaits the speaker and routes the id by
 * category. Category 1 registers a trigger and syncs both dialog sides. Categories 2 to 5 resolve
 * the id to a checkup and register it as an external answer with one matching section, and
 * category 0 does nothing. Finish cancels whatever result is still pending.
 */
using System;
using System.Threading;
using Core.Communication.UI;
using Core.Diagnostic.Data.AiChat;
using Core.SpeechKit;

using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.Communication
{
    public class ReportCheckTableExecutor : IReportCheckTableExecutor
    {
        private readonly Speaker _speaker;
        private readonly TriggerProcessor _triggerProcessor;
        private readonly System.Collections.Generic.Dictionary<string, Books.V2.CheckUpRef> _runtimeCheckUpsById;
        private readonly DialogSide _beginning;
        private readonly DialogSide _ending;
        private readonly DialogComplaints _complaints;
        private readonly DialogAnamnesis _life;
        private readonly DialogAnamnesis _disease;
        private readonly DialogConversation _conversation;

        /// <summary>
        /// Token source of the latest result only; it is replaced on every new result and stays
        /// null until the first one arrives, hence the null checks.
        /// </summary>
        private CancellationTokenSource _checkTableCts;

        public ReportCheckTableExecutor(CommunicationModules modules)
        {
            _speaker = modules.Speaker;
            _triggerProcessor = modules.ProgressTracker.TriggerProcessor;
            _runtimeCheckUpsById = modules.Data.ScenarioRuntimeData.CheckUpsById;
            _beginning = modules.DialogBeginning;
            _ending = modules.DialogEnding;
            _complaints = modules.DialogComplaints;
            _life = modules.DialogLifeAnamnesis;
            _disease = modules.DialogDiseaseAnamnesis;
            _conversation = modules.DialogConversation;
        }
        
        public void OnReportCheckTableProcessorSuccess(int category, string data)
        {
            // The earlier result's wait receives a cancelled token before the new result starts
            // waiting.
            _checkTableCts?.Cancel();
            _checkTableCts = new CancellationTokenSource();

            OnReportCheckTableProcessorSuccessAsync(category, data, _checkTableCts.Token).Forget();
        }

        private async UniTask OnReportCheckTableProcessorSuccessAsync(int category, string data, CancellationToken cancellationToken)
        {
            // The wait comes before the category check, so even category 0 and unknown categories
            // resolve only after the speaker finishes.
            await _speaker.WaitSpeaking(cancellationToken);
            
            switch (category)
            {
                case 0: // неопознанное
                    return;
                
                case 1: // приветствие или прощание
                    // The trigger name is the id with a dialog_ prefix, so data greet gives
                    // dialog_greet. Both sides get the id because each one ignores ids that are
                    // not among its own actions.
                    _triggerProcessor.RegisterTriggerInvoke("dialog_" + data, true, true, true);
                    _beginning.TrySyncUiWithRegisteredAnswer(data);
                    _ending.TrySyncUiWithRegisteredAnswer(data);
                    break;
                
                case 2: // жалоба
                    // An id missing from the runtime checkups is logged and dropped, leaving the
                    // section unchanged; categories 3 to 5 follow the same rule.
                    if (!_runtimeCheckUpsById.TryGetValue(data, out var complaintCheckup))
                    {
                        Debug.LogError("[AiChatPanel] OnReportCheckTableProcessorSuccess: Complaint category: checkUp not found by ID: " + data);
                        return;
                    }
                    _complaints.RegisterExternalAnswer(complaintCheckup);
                    break;
                
                case 3: // анамнез болезни
                    if (!_runtimeCheckUpsById.TryGetValue(data, out var diseaseAnamnesisCheckup))
                    {
                        Debug.LogError("[AiChatPanel] OnReportCheckTableProcessorSuccess: Disease anamnesis category: checkUp not found by ID: " + data);
                        return;
                    }
                    _disease.RegisterExternalAnswer(diseaseAnamnesisCheckup);
                    break;
                
                case 4: // жизненный анамнез
                    if (!_runtimeCheckUpsById.TryGetValue(data, out var lifeAnamnesisCheckup))
                    {
                        Debug.LogError("[AiChatPanel] OnReportCheckTableProcessorSuccess: Life anamnesis category: checkUp not found by ID: " + data);
                        return;
                    }
                    _life.RegisterExternalAnswer(lifeAnamnesisCheckup);
                    break;
                
                case 5: // разговор
                    if (!_runtimeCheckUpsById.TryGetValue(data, out var conversationCheckup))
                    {
                        Debug.LogError("[AiChatPanel] OnReportCheckTableProcessorSuccess: Conversation category: checkUp not found by ID: " + data);
                        return;
                    }
                    _conversation.RegisterExternalAnswer(conversationCheckup);
                    break;
                
                default:
                    // Any category outside 0 to 5 throws here, after the speaker wait, inside the
                    // forgotten task and not in the caller of OnReportCheckTableProcessorSuccess.
                    throw new ArgumentOutOfRangeException(nameof(category), category, null);
            }
        }
        
        public void Finish()
        {
            // The source is not replaced here; the next result creates a new one.
            _checkTableCts?.Cancel();
        }
    }
}
