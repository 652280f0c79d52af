/*
 * Contract for running a patient command asynchronously, which yields a signal and a success flag,
 * plus a settable direct-talk callback.
 */
using System;
using Core.Blackout;
using Core.Diagnostic.Data.Report;
using Core.Utils;
using Cysharp.Threading.Tasks;

namespace Core.Diagnostic.Data.AiChat
{
    public interface IPatientActionExecutor
    {
        Action<string> OnDirectTalkDataProcess { get; set; }
        UniTask<(BlackoutSignals signal, bool success)> ExecuteCommandAsync(string command);
    }
}
