/*
 * Shows and hides a trainer-style text panel for subtitles. Show places the panel in front of the
 * camera through a move signal, turns it on and sets the text; Hide clears the text and turns the
 * panel off. Both first rebind the skip button.
 */
using Core.Signals;
using Core.SpeechKit;
using Core.UI.MessageHint;
using Supyrb;
using UnityEngine;

namespace Modules.Type3
{
    public class Subtitles : MonoBehaviour
    {
        #pragma warning disable 0649
        
        [SerializeField] private MessageHintController messageHintController;
        #pragma warning restore 0649
        
        [Zenject.Inject] private Speaker _speaker;
        
        private void Start()
        {
            // Starts hidden, which also binds the skip button before any Show.
            Hide();
        }

        public void Show(string text)
        {
            UpdateMessageHintPanel();
            
            //move to the center of screen
            Signals.Get<MoveObjectRelativeToCameraLockXAxisSignal>().Dispatch(new MoveObjectRelativeToCameraLockXAxisSignal.Config
            {
                objectTransform = messageHintController.GetRoot(),
                forward = 0.6f,
                up = 0.1f
            });

            //show panel 
            messageHintController.SetActivePanel(true);
            
            //set text
            messageHintController.SetText(text, CharacterType.Trainer);
        }

        public void Hide()
        {
            UpdateMessageHintPanel();
            
            messageHintController.SetText(string.Empty, CharacterType.Trainer);
            messageHintController.SetActivePanel(false);
        }
        
        //private methods
        
        void UpdateMessageHintPanel()
        {
            //update skip button action
            messageHintController.SetSkipButtonAction(() =>
            {
                // Skipping stops the speech first, then hides and clears the panel.
                _speaker.StopSpeaking();
                Hide();
            });
        }
    }
}
