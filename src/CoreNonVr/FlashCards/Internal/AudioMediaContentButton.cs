/*
 * Drives an audio player for one flash-card media file. The start button loads the clip from the
 * path given to Init, and then the play, pause and ten-second rewind buttons control it while a
 * progress bar shows its position. Init must run before the start button is pressed, because
 * loading reads _mediaPath and Play calls the stored callback. Loading turns the start button off,
 * and Pause treats an interactable start button as a sign that no clip is loaded. HideMedia undoes
 * a load by stopping playback, dropping the clip and hiding the player controls.
 */
using System;
using Core.Books;
using Core.Common;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CoreNonVr.FlashCards.Internal
{
    public class AudioMediaContentButton : MonoBehaviour
    {
        [Header("Start")]
        [SerializeField] private Button startButton;
        [SerializeField] private TextMeshProUGUI startText;
        
        [Header("Player")]
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private Button playButton;
        [SerializeField] private Button pauseButton;
        [SerializeField] private Button rewindBackButton;
        [SerializeField] private Button rewindForwardButton;
        [SerializeField] private GameObject timeline;
        [SerializeField] private RectTransform playedTimeRect;

        private string _mediaPath;
        /// <summary>
        /// Set by Init and invoked at the start of every Play, before this source starts. It is
        /// null until Init runs, so pressing play or loading before Init throws.
        /// </summary>
        private Action _pauseAllAudio;

        private void Awake()
        {
            startButton.onClick.AddListener(() => ShowMedia().Forget());
            rewindBackButton.onClick.AddListener(RewindBack);
            rewindForwardButton.onClick.AddListener(RewindForward);
            playButton.onClick.AddListener(Play);
            pauseButton.onClick.AddListener(Pause);
        }

        private void Play()
        {
            _pauseAllAudio();
            
            audioSource.Play();
            
            playButton.gameObject.SetActive(false);
            pauseButton.gameObject.SetActive(true);
        }

        public void Pause()
        {
            // The start button is interactable before a load, after a failed load and after
            // HideMedia. In each case there is nothing to pause, so the button states are left as
            // they are.
            if (startButton.interactable)
            {
                return;
            }
            
            audioSource.Pause();

            playButton.gameObject.SetActive(true);
            pauseButton.gameObject.SetActive(false);
        }

        private void RewindBack()
        {
            Rewind(-10);
            
            // Update redraws the bar only while audio plays, so a rewind while paused would leave
            // the bar stale without this call.
            SetTimeline();
        }

        private void RewindForward()
        {
            Rewind(10);
            
            SetTimeline();
        }

        private void Rewind(float delta)
        {
            var newTime = audioSource.time + delta;

            // The new time is kept only if it lies inside the clip. For example, 30 s on a 100 s
            // clip minus 10 gives 20, which is kept.
            if (newTime >= 0 && newTime <= audioSource.clip.length)
            {
                audioSource.time = newTime;
            }
            else if(newTime > 0)
            {
                // A jump past the end lands half a second before the end rather than exactly on
                // it. For example, 95 s on a 100 s clip plus 10 gives 105, so the time becomes
                // 99.5.
                audioSource.time = audioSource.clip.length - 0.5f;
            }
            else
            {
                // Only a negative result reaches this branch. For example, 4 − 10 = −6, which is
                // clamped to the start.
                audioSource.time = 0;
            }
        }

        private async UniTaskVoid ShowMedia()
        {
            // Kept off for the whole load, so repeated presses cannot start a second load. It is
            // turned back on only on failure, so a loaded player keeps it off.
            startButton.interactable = false;

            var clipOrError = await new DefaultMediaLoader().LoadAudioClip(_mediaPath);
            // On failure the error is logged and the start button re-enabled so the user can
            // retry. The player controls stay as they were.
            if (clipOrError.IsErr(out var error, out var clip))
            {
                Debug.LogError(error); 
                startButton.interactable = true;
                return;
            }

            audioSource.clip = clip;
            startText.gameObject.SetActive(false);
            rewindBackButton.gameObject.SetActive(true);
            rewindForwardButton.gameObject.SetActive(true);
            timeline.SetActive(true);
            // Playback starts at once through Play, so the callback runs and the pause button
            // replaces the play button.
            Play();
        }

        private void HideMedia()
        {
            if (audioSource.isPlaying)
            {
                audioSource.Stop();
            }

            audioSource.clip = null;
            
            startButton.interactable = true;
            startText.gameObject.SetActive(true);

            rewindBackButton.gameObject.SetActive(false);
            rewindForwardButton.gameObject.SetActive(false);
            timeline.SetActive(false);

            playButton.gameObject.SetActive(false);
            pauseButton.gameObject.SetActive(false);
        }

        public void Init(string mediaPath, Action pauseAllAudio)
        {
            _mediaPath = mediaPath;
            _pauseAllAudio = pauseAllAudio;
        }

        private void Update()
        {
            // The bar moves every frame only while audio plays. When paused it keeps its last
            // position.
            if (!audioSource.isPlaying)
            {
                return;
            }
            
            SetTimeline();
        }

        private void SetTimeline()
        {
            // Progress is the played fraction of the clip, from 0 to 1. It is used as the right
            // anchor of the played-time rect, so the rect fills that share of its parent's width.
            // For example, 30 s into a 120 s clip gives 0.25.
            var progress = audioSource.time / audioSource.clip.length;
            playedTimeRect.anchorMax = new Vector2(progress, 1);
        }
    }
}
