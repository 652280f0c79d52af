/*
 * Turns a patient command string into a patient animation or a fallback hint. Posture and clothing
 * commands first raise a blackout and keep its signals, then the patient controller's animation
 * for the command is awaited. Hand and head gestures are started without waiting. Most commands
 * are refused while the selector is in table mode, and refused commands take the default path,
 * which announces a hint and presses the commands button. The caller gets the blackout signals, or
 * null when none was shown, and a flag that is true only on that default path.
 */
using Core.Blackout;
using Core.Diagnostic.Characters.Patient;
using Core.Diagnostic.Data.AiChat;
using Core.SpeechKit;
using System;
using Core.Books;
using Cysharp.Threading.Tasks;

namespace Core.Diagnostic.ScenarioUI.Components.AiChat
{
    public class PatientActionExecutor : IPatientActionExecutor
    {
        private readonly DiagnosticController _diagnosticController;
        private readonly IBlackout _blackout;

        /// <summary>
        /// Receives tag text handled as direct talk; the user_introduction command invokes it with
        /// no null check, so it must be assigned before that command can arrive.
        /// </summary>
        public Action<string> OnDirectTalkDataProcess { get; set; }

        public PatientActionExecutor(IBlackout blackout,
            DiagnosticController diagnosticController)
        {
            _blackout = blackout;
            _diagnosticController = diagnosticController;
        }

        public async Cysharp.Threading.Tasks.UniTask<(BlackoutSignals, bool)> ExecuteCommandAsync(string command)
        {
            BlackoutSignals blackoutSignals = null;

            // Only these eight posture and clothing commands raise the blackout, and they raise it
            // before the table-mode check. So in table mode stand, sit, sit_forward, dress and
            // undress still return blackout signals even though they then fall through to the
            // default case.
            if (command == "stand" || command == "lay_down" || command == "sit" ||
                command == "lay_down_left" || command == "sit_forward" || command == "lay_down_right" ||
                command == "dress" || command == "undress")
            {
                blackoutSignals = await _blackout.ShowAndGetHideTask();
            }

            var isTableMode = _diagnosticController.SelectorData.IsTableMode();
            bool windowChanged = false;

            // Cases guarded by isTableMode == false drop to default in table mode. For example,
            // "stand" with table mode on announces the hint, presses the commands button and
            // returns windowChanged true. The three lay_down commands have no guard and run in
            // either mode.
            switch (command)
            {
                case "stand" when isTableMode == false:
                    // Posture and clothing animations are awaited, so the method returns only
                    // after the animation task completes.
                    await _diagnosticController.assets.patientController.ActivateAnimCommand(PatientAnimCommands.STAND_UAA);
                    break;
                case "lay_down":
                    await _diagnosticController.assets.patientController.ActivateAnimCommand(PatientAnimCommands.LIE_SAA);
                    break;
                case "sit" when isTableMode == false:
                    await _diagnosticController.assets.patientController.ActivateAnimCommand(PatientAnimCommands.SIT_SAA);
                    break;
                case "lay_down_left":
                    await _diagnosticController.assets.patientController.ActivateAnimCommand(PatientAnimCommands.LIE_LA);
                    break;
                case "sit_forward" when isTableMode == false:
                    await _diagnosticController.assets.patientController.ActivateAnimCommand(PatientAnimCommands.SIT_AAA);
                    break;
                case "lay_down_right":
                    await _diagnosticController.assets.patientController.ActivateAnimCommand(PatientAnimCommands.LIE_RAA);
                    break;
                case "dress" when isTableMode == false:
                    await _diagnosticController.assets.patientController.ActivateAnimCommand(PatientAnimCommands.M_DRESS);
                    break;
                case "undress" when isTableMode == false:
                    await _diagnosticController.assets.patientController.ActivateAnimCommand(PatientAnimCommands.M_UNDRESS);
                    break;
                case "hands_down" when isTableMode == false:
                    // Gestures are fire-and-forget: Forget starts the animation and the method
                    // returns at once, and their returned blackout signals stay null because they
                    // never raise the blackout.
                    _diagnosticController.assets.patientController.ActivateAnimCommand(PatientAnimCommands.HANDS_DOWN).Forget();
                    break;
                case "hands_behind_head" when isTableMode == false:
                    _diagnosticController.assets.patientController.ActivateAnimCommand(PatientAnimCommands.HANDS_BEHIND_HEAD).Forget();
                    break;
                case "hands_forward_palm_up" when isTableMode == false:
                    _diagnosticController.assets.patientController.ActivateAnimCommand(PatientAnimCommands.HANDS_ON_CHEST_PALM_UP).Forget();
                    break;
                case "hands_forward_palm_down" when isTableMode == false:
                    _diagnosticController.assets.patientController.ActivateAnimCommand(PatientAnimCommands.HANDS_ON_CHEST_PALM_DOWN).Forget();
                    break;
                case "hands_on_chest" when isTableMode == false:
                    _diagnosticController.assets.patientController.ActivateAnimCommand(PatientAnimCommands.HANDS_ON_CHEST_FINGERS).Forget();
                    break;
                case "head_straight" when isTableMode == false:
                    _diagnosticController.assets.patientController.ActivateAnimCommand(PatientAnimCommands.HEAD_STRAIGHT).Forget();
                    break;
                case "head_right" when isTableMode == false:
                    _diagnosticController.assets.patientController.ActivateAnimCommand(PatientAnimCommands.HEAD_RIGHT).Forget();
                    break;
                case "head_left" when isTableMode == false:
                    _diagnosticController.assets.patientController.ActivateAnimCommand(PatientAnimCommands.HEAD_LEFT).Forget();
                    break;
                case "user_introduction":
                    // Passes a fixed tag string rather than spoken text; no animation or blackout
                    // is involved.
                    OnDirectTalkDataProcess("<doctorName translate=\"no\">");
                    break;

                // Any unknown command, and any guarded command in table mode, ends here. The hint
                // from TextData entry 664 is awaited before the commands button is pressed, and
                // windowChanged is set so the caller learns that button was pressed.
                default:
                    await _diagnosticController.AnnounceHint(TextData.Get(664));
                    _diagnosticController.View.PressCommandsButtonExternal();
                    windowChanged = true;
                    break;
            }

            return (blackoutSignals, windowChanged);
        }
    }
}
