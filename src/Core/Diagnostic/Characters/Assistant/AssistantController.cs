using Core.PlayerManager;
using Core.SpeechKit;
using CrazyMinnow.SALSA;
using UnityEngine;

namespace Core.Diagnostic.Characters.Assistant
{
    /// <summary>
    /// The assistant of the diagnostic room: the audio source its lines are spoken through, its
    /// gaze, and whether its model is shown at all.
    /// </summary>
    public class AssistantController : MonoBehaviour
    {
        private Speaker _speaker;
        private IPlayerManager _playerManager;
        private Eyes _eyes;
        private AudioSource _audioSource;

        public void Init(Speaker speaker, IPlayerManager playerManager)
        {
            _speaker = speaker;
            _playerManager = playerManager;
            _eyes = GetComponentInChildren<Eyes>(true);

            // The lip-synced source is preferred, so the assistant's mouth moves with its speech.
            var salsa = GetComponentInChildren<Salsa>(true);
            _audioSource = salsa != null && salsa.audioSrc != null
                ? salsa.audioSrc
                : GetComponentInChildren<AudioSource>(true) ?? gameObject.AddComponent<AudioSource>();
            _audioSource.playOnAwake = false;
            _audioSource.loop = false;
        }

        public AudioSource GetAudioSource() => _audioSource;

        /// <summary>
        /// Shows or hides the assistant's model (its children); a hidden assistant stops speaking.
        /// </summary>
        public void SetAssistantModelStatus(bool status)
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(status);
            }

            if (!status && _speaker != null && _speaker.IsSpeaking && _audioSource != null && _audioSource.isPlaying)
            {
                _speaker.StopSpeaking();
            }
        }

        /// <summary>
        /// With val true the assistant looks at the player; otherwise at newTarget (or nowhere).
        /// A straight look turns off the gaze's wandering.
        /// </summary>
        public void FollowPlayer(bool val, bool isStraightLook, Transform newTarget = null, bool isHeadRandom = true)
        {
            if (_eyes == null)
            {
                return;
            }

            _eyes.lookTarget = val && _playerManager != null ? _playerManager.GetLookTarget() : newTarget;
            _eyes.useAffinity = !isStraightLook;
            _eyes.headRandom = isHeadRandom;
        }
    }
}
