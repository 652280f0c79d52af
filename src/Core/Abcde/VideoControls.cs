/*
 * Drives a video player from play, pause, frame-step, sound and timeline controls. Once the video
 * starts, the timeline follows each ready frame until the user presses on it; pressing pauses
 * playback, and dragging seeks to the slider value. Every seek, by timeline or by a one-frame
 * step, clears _readyToSeek. The next seek waits until the player reports the previous one
 * completed.
 */
using System;
using Core.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Core.Abcde
{
    public class VideoControls : MonoBehaviour
    {
        [SerializeField] private TimelineSlider timelineSlider;
        [SerializeField] private LongPressSpamButton backwardSpamButton;
        [SerializeField] 
        private Button playButton;
        [SerializeField]
        public Button pauseButton;
        [SerializeField] private LongPressSpamButton forwardSpamButton;
        [SerializeField] private VideoPlayer videoPlayer;
        [SerializeField] private Button soundOnButton;
        [SerializeField] private Button soundOffButton;

        private bool _timeLineFollowsVideo;
        /// <summary>
        /// False until the video starts, so no step or drag seek can happen before then.
        /// </summary>
        private bool _readyToSeek;
        
        private void Awake()
        {
            timelineSlider.onPointerDown.AddListener(OnTimelineSliderPointerDown);
            timelineSlider.onValueChanged.AddListener(OnTimelineSliderValueChanged);
            timelineSlider.onPointerUp.AddListener(OnTimelineSliderPointerUp);
            backwardSpamButton.onClick.AddListener(OnBackwardButtonClicked);
            playButton.onClick.AddListener(OnPlayButtonClicked);
            pauseButton.onClick.AddListener(OnPauseButtonClicked);
            forwardSpamButton.onClick.AddListener(OnForwardButtonClicked);
            soundOnButton.onClick.AddListener(SoundOn);
            soundOffButton.onClick.AddListener(SoundOff);

            // Frame-ready events are what keep the slider in step with playback.
            videoPlayer.sendFrameReadyEvents = true;
            videoPlayer.isLooping = true;
            videoPlayer.started += OnVideoStarted;
            videoPlayer.frameReady += OnFrameReady;
            videoPlayer.seekCompleted += OnSeekCompleted;
        }

        private void SoundOff()
        {
            // Mutes or unmutes direct audio track 0 only; the two buttons swap visibility so the
            // one shown offers the opposite state.
            soundOnButton.gameObject.SetActive(true);
            soundOffButton.gameObject.SetActive(false);
            videoPlayer.SetDirectAudioMute(0, true);
        }

        private void SoundOn()
        {
            soundOnButton.gameObject.SetActive(false);
            soundOffButton.gameObject.SetActive(true);
            videoPlayer.SetDirectAudioMute(0, false);
        }

        private void OnSeekCompleted(VideoPlayer source)
        {
            _readyToSeek = true;
        }

        private void SetUIPlayPaused(bool isPlaying)
        {
            playButton.gameObject.SetActive(!isPlaying);
            pauseButton.gameObject.SetActive(isPlaying);
            // Frame stepping is only allowed while paused, matching the isPlaying checks in the
            // step handlers.
            forwardSpamButton.interactable = !isPlaying;
            backwardSpamButton.interactable = !isPlaying;
        }

        private void OnVideoStarted(VideoPlayer source)
        {
            // The slider range is the video length in seconds, so slider values map directly onto
            // videoPlayer.time.
            timelineSlider.maxValue = (float)videoPlayer.length;
            SetUIPlayPaused(true);
            _timeLineFollowsVideo = true;
            _readyToSeek = true;
            SoundOn();
        }

        private void OnFrameReady(VideoPlayer source, long a)
        {
            if (!_timeLineFollowsVideo) return;
            // SetValueWithoutNotify keeps this update from reaching OnTimelineSliderValueChanged,
            // which would otherwise seek.
            timelineSlider.SetValueWithoutNotify((float)videoPlayer.time);
        }

        private void OnPauseButtonClicked()
        {
            SetUIPlayPaused(false);
            videoPlayer.Pause();
        }

        private void OnPlayButtonClicked()
        {
            SetUIPlayPaused(true);
            videoPlayer.Play();
        }

        private void OnBackwardButtonClicked()
        {
            if (videoPlayer.isPlaying) return;
            if (!_readyToSeek) return;
            _readyToSeek = false;
            videoPlayer.frame -= 1;
        }

        private void OnForwardButtonClicked()
        {
            if (videoPlayer.isPlaying) return;
            if (!_readyToSeek) return;
            _readyToSeek = false;
            videoPlayer.frame += 1;
        }

        private void OnTimelineSliderPointerDown()
        {
            _timeLineFollowsVideo = false;
            // Invoking the pause button's click runs OnPauseButtonClicked, so the buttons and the
            // player both switch to paused.
            pauseButton.onClick.Invoke();
        }

        private void OnTimelineSliderValueChanged(float val)
        {
            if (videoPlayer.isPlaying) return;
            if (!_readyToSeek) return;
            _readyToSeek = false;
            // While a seek is pending, further slider moves are dropped; the release handler then
            // seeks to the final slider position.
            videoPlayer.time = val;
        }

        private void OnTimelineSliderPointerUp()
        {
            _timeLineFollowsVideo = true;
            if (videoPlayer.isPlaying) return;
            if (!_readyToSeek) return;
            // Skips a seek within 0.01 s of the current time, e.g. when the last drag seek already
            // landed there.
            if (Math.Abs(videoPlayer.time - timelineSlider.value) < 0.01f) return;
            _readyToSeek = false;
            videoPlayer.time = timelineSlider.value;
        }
    }
}
