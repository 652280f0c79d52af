using CrazyMinnow.SALSA;
using UnityEngine;

namespace Core.Communication
{
    /// <summary>
    /// Drives the assistant of the scene: the audio source its lines are spoken through and its gaze,
    /// which turns to the player while it speaks.
    /// </summary>
    public class AssistantController
    {
        private readonly Transform _transform;
        private readonly CommunicationModules _modules;
        private readonly Eyes _eyes;
        private readonly AudioSource _audioSource;

        public AssistantController(Transform transform, CommunicationModules modules)
        {
            _transform = transform;
            _modules = modules;
            _eyes = transform.GetComponentInChildren<Eyes>();

            // The lip-synced source is preferred, so the assistant's mouth moves with its speech.
            var salsa = transform.GetComponentInChildren<Salsa>();
            _audioSource = salsa != null && salsa.audioSrc != null
                ? salsa.audioSrc
                : transform.GetComponentInChildren<AudioSource>() ?? transform.gameObject.AddComponent<AudioSource>();
            _audioSource.playOnAwake = false;
            _audioSource.loop = false;
        }

        public AudioSource GetAudioSource() => _audioSource;

        /// <summary>
        /// With val true the assistant looks at the player; with val false its gaze is released.
        /// A straight look turns off the gaze's wandering.
        /// </summary>
        public void FollowPlayer(bool val, bool isStraightLook)
        {
            if (_eyes == null)
            {
                return;
            }

            _eyes.lookTarget = val ? _modules.PlayerManager.GetLookTarget() : null;
            _eyes.useAffinity = !isStraightLook;
        }
    }
}
