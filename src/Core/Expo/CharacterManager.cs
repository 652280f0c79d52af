using System;
using Core.Common;
using UnityEngine;

namespace Core.Expo
{
    /// <summary>
    /// Prepares the expo character found in the scene: builds its lip sync and gaze and hands back the
    /// audio source its speech plays through.
    /// </summary>
    public class CharacterManager : MonoBehaviour
    {
        private ExpoCharacter _character;

        /// <summary>
        /// None when no character was found or its lip sync could not be built.
        /// </summary>
        public Opt<AudioSource> Init(Transform lipSyncSource)
        {
            if (lipSyncSource == null)
            {
                Debug.LogError($"[{nameof(CharacterManager)}] No character to drive");
                return Opt<AudioSource>.None();
            }

            _character = lipSyncSource.GetComponent<ExpoCharacter>() ?? lipSyncSource.gameObject.AddComponent<ExpoCharacter>();
            try
            {
                _character.Init();
                var camera = Camera.main;
                if (camera != null)
                {
                    _character.SetLookTarget(camera.transform);
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"[{nameof(CharacterManager)}] Failed to init character: {e}");
                return Opt<AudioSource>.None();
            }

            var audioSource = _character.GetAudioSource();
            return audioSource != null ? audioSource : Opt<AudioSource>.None();
        }

        public void Finish()
        {
            if (_character == null)
            {
                return;
            }
            try
            {
                _character.Finish();
            }
            catch (Exception e)
            {
                Debug.LogError($"[{nameof(CharacterManager)}] Failed to finish character: {e}");
            }
        }
    }
}
