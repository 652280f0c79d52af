/*
 * Carries out a named patient command and returns a blackout signal and a success flag to the
 * caller. "sit" awaits the blackout's hide-task signals and then plays the sit animation.
 * "user_introduction" passes a fixed doctor-name markup string to OnDirectTalkDataProcess. Any
 * other command only announces a hint. Only this last, unmatched branch returns success as true,
 * and only "sit" returns non-null signals.
 */
using System;
using Core.Books;
using Core.Blackout;
using Core.Diagnostic.Characters.Patient;
using Core.Diagnostic.Data.AiChat;
using Cysharp.Threading.Tasks;

namespace Core.Communication
{
    public class PatientActionExecutor : IPatientActionExecutor
    {
        private readonly IBlackout _blackout;
        private readonly PatientController _patientController;
        private readonly Announcer _announcer;
        
        public Action<string> OnDirectTalkDataProcess { get; set; }

        public PatientActionExecutor(IBlackout blackout, CommunicationModules modules)
        {
            _blackout = blackout;
            _patientController = modules.PatientController;
            _announcer = modules.Announcer;
        }
        
        public async UniTask<(BlackoutSignals signal, bool success)> ExecuteCommandAsync(string command)
        {
            if (command == "sit")
            {
                var blackoutSignals = await _blackout.ShowAndGetHideTask(0f, 0f);
                await _patientController.ActivateAnimCommand(PatientAnimCommands.Sit, doctorSpeak: false);
                return (blackoutSignals, false);
            }
            else if (command == "user_introduction")
            {
                OnDirectTalkDataProcess.Invoke("<doctorName translate=\"no\">");
                return (null, false);
            }
            else
            {
                await _announcer.AnnounceHint(TextData.Get(664));
                return (null, true);
            }
        }

    }
}
