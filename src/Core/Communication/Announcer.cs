/*
 * Speaks and displays assistant hints and dialog for the current check-table action. Hints go to
 * the scroll panel and, if the scene has the wall object, to a wall display. AnnounceBriefing
 * speaks the briefing and, in SimpleScenario, goes on to PlayHint. PlayHint announces the current
 * action's name and may start a "continue" dialog. AnnounceAction plays the doctor and patient
 * lines behind the UI lock.
 */
using System;
using System.Linq;
using Core.Books.V2.Source;
using Core.Common;
using Core.UI;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.Communication
{
    public class Announcer
    {
        private readonly CommunicationModules _modules;
        private readonly WallHint _wallHint;
        /// <summary>
        /// Name of the action last announced by PlayHint, so the same hint is not spoken twice in a
        /// row.
        /// </summary>
        private string _lastHint;

        public Announcer(CommunicationModules modules)
        {
            _modules = modules;
            
            // If no object with this name exists, _wallHint stays null and ShowHint updates only
            // the scroll panel.
            GameObject wallHint = GameObject.Find("VA456");
            if (wallHint != null)
            {
                _wallHint = wallHint.AddComponent<WallHint>();
            }
        }

        public async UniTaskVoid AnnounceBriefing(Opt<string> textOpt)
        {
            // Without briefing text, SimpleScenario goes straight to the current action's hint,
            // and other modes do nothing.
            if (!textOpt.IsSome(out var text))
            {
                if(_modules.Data.CaseMode == CaseMode.SimpleScenario)
                    await PlayHint();
                return;
            }
            ShowHint(text);

            AssistantFollowPlayer(true, true);
            await _modules.Speaker.SpeakPreloaded(text, SpeechKit.CharacterType.Assistant, 
                _modules.AssistantController?.GetAudioSource());
            AssistantFollowPlayer(false, false);
            
            if (_modules.Data.CaseMode == CaseMode.SimpleScenario)
            {
                await PlayHint();
            }
            else
            {
                // Outside SimpleScenario no hint follows the briefing, so the panel is hidden and
                // the wall text is cleared.
                _modules.ScrollHintController.SetActivePanel(false);
                ShowHint(string.Empty);
            }
        }

        public async UniTask PlayHint()
        {
            // Waits while the communication view is blocked, so a hint does not start during a
            // running dialog.
            await UniTask.WaitUntil(() => !_modules.CommunicationView.IsBlocked);
            
            // An alternative action, when present, takes priority over the tracker's current
            // action.
            CheckTableAction currentAction = _modules.Data.CheckTableTracker.AlternativeAction.IsSome(out var action) 
                ? action : _modules.Data.CheckTableTracker.GetCurrentAction();
            await UniTask.Delay(TimeSpan.FromSeconds(0.1f));

            if (_lastHint != currentAction.Name)
            {
                _lastHint = currentAction.Name;
                await AnnounceHint(_lastHint);
            }
            else
            {
                // In ChiefScenario a repeated name is spoken again if the scroll panel's last hint
                // now differs from it.
                if (_modules.Data.CaseMode == CaseMode.ChiefScenario)
                {
                    if (_modules.ScrollHintController.LastHint != currentAction.Name)
                    {
                        _lastHint = currentAction.Name;
                        await AnnounceHint(_lastHint);
                    }
                }
            }
            
            // An action with no button and no triggers cannot be completed by the player, so a
            // "continue" dialog plays its speech and answer, with null for whichever is absent.
            if (currentAction.ButtonName.IsNone() && !currentAction.HasAnyTriggers)
            {
                string simpleSpeech = currentAction.Speech.OrElse(null);
                string simpleAnswer = currentAction.Answer.OrElse(null);

                if(_modules.PatientController != null)
                    await _modules.PatientController.StartDialogAsync("continue", simpleSpeech, simpleAnswer);
            }
        }

        public void ShowHint(string hintText)
        {
            // Removes every "+" before display; a null hint stays null.
            hintText = hintText?.Replace("+", "");
            
            if (_wallHint != null)
            {
                _wallHint.ShowHint(hintText);
                _wallHint.gameObject.SetActive(true);
            }

            // The panel is opened only for text passing IsCorrect, but the text is always set, so
            // an empty string clears it.
            if (!_modules.ScrollHintController.IsActivePanel && hintText.IsCorrect())
            {
                _modules.ScrollHintController.SetActivePanel(true);
            }
            _modules.ScrollHintController.SetText(hintText);
        }

        public void AssistantFollowPlayer(bool val, bool isStraightLook)
        {
            _modules.AssistantController?.FollowPlayer(val, isStraightLook);
        }

        public async UniTask AnnounceHint(string outPhrase)
        {
            ShowHint(outPhrase);
            // Speech waits until the message hint closes, so the two do not overlap.
            await UniTask.WaitUntil(() => !_modules.MessageHintController.IsActive);
            AssistantFollowPlayer(true, true);
            await _modules.Speaker.SpeakPreloaded(outPhrase, SpeechKit.CharacterType.Assistant, 
                _modules.AssistantController?.GetAudioSource());
            AssistantFollowPlayer(false, false);
        }

        public async UniTask AnnounceAction(bool doctorSpeak)
        {
            CheckTableAction action = _modules.Data.CheckTableTracker.GetCurrentAction();
            if (!action.HasAnyTriggers)
            {
                return;
            }
            
            // Skip-dialog mode is turned off when the action has checkup triggers or when every
            // action trigger is a non-service trigger.
            if(action.CheckupIdTriggers.IsSome() || (action.ActionTriggers.IsSome(out string[] triggers) &&
                triggers.All(t => !CheckTableAction.IsServiceTrigger(t))))       
                _modules.PatientController.SetSkipDialogModeEnabled(false);

            // Records whether the UI was already locked, so the unlock below leaves a caller's
            // lock in place.
            bool isUiBlocked = _modules.CommunicationView.IsBlocked;
            if (!isUiBlocked)
            {
                _modules.CommunicationView.LockUI();
            }

            // If doctorSpeak is false, only the patient's answer is played.
            string doctorPhrase = doctorSpeak ? action.Speech.OrElse(null) : null;
            
            string patientAnswer = action.Answer.OrElse(null);

            if (!string.IsNullOrEmpty(doctorPhrase) || !string.IsNullOrEmpty(patientAnswer))
            {
                _modules.CommunicationView.LockUI();
                await _modules.PatientController.StartDialogAsync(null, doctorPhrase, patientAnswer, false);
            }

            if (!isUiBlocked)
            {
                _modules.CommunicationView.UnlockUI();
            }
        }
    }
}
