/*
 * Plays an exam audio clip through the serialized AudioSource as soon as Init hands it over.
 */
using UnityEngine;

namespace Modules.Type3.Statuses
{
    public class ExamCheckUpAudio : MonoBehaviour
    {
        [SerializeField] private AudioSource audioSource;
        
        private bool _playing;

        /// <summary>
        /// Replaces any clip already set and starts playback at once.
        /// </summary>
        public void Init( AudioClip clip )
        {
            audioSource.clip = clip;
            audioSource.Play();
        }

        private void OnDisable()
        {
            if ( _playing )
            {
                audioSource.Stop();
            }
        }
    }
}
