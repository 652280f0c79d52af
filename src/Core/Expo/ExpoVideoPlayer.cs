/*
 * Plays one expo video at a time in a panel, with play/pause, 10-second seeks, stop and a volume
 * cycle. DownloadAndShow first fetches the file into the local expo media folder under a
 * cancellable loading screen. It then hands the path to Show, which prepares the VideoPlayer and
 * plays it, then waits until IsVideoFinished holds before hiding the panel. When each Prepare
 * completes, prepareCompleted sizes the RawImage and its RenderTexture to the video's aspect
 * ratio. Update and the seek handler keep the progress bar's anchor in step with playback time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Core.Api.Files.Download;
using Core.Books;
using Core.Common;
using Core.Loading;
using Core.PF;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.UI;
using UnityEngine.Video;
using Zenject;
using Debug = UnityEngine.Debug;

namespace Core.Expo
{
    public class ExpoVideoPlayer : MonoBehaviour
    {
        [SerializeField]
        private GameObject panel;

        [SerializeField]
        private RawImage videoRawImage;

        [SerializeField]
        private VideoPlayer videoPlayer;

        [SerializeField]
        private Button playButton;

        [SerializeField]
        private Button pauseButton;

        [SerializeField]
        private Button rewindBackButton;

        [SerializeField]
        private Button rewindForwardButton;

        [SerializeField]
        private Button stopButton;

        [SerializeField]
        private RectTransform playedTimeRect;

        [SerializeField]
        private Button volumeButton;

        [SerializeField]
        private Image volumeImage;

        /// <summary>
        /// One sprite per volume step; the index into this array also sets the volume as index /
        /// (Length - 1), so with four sprites the steps are 0, 1/3, 2/3 and 1.
        /// </summary>
        [SerializeField]
        private Sprite[] volumeSprites = new Sprite[4];

        /// <summary>
        /// Starts at 2 so the ChangeVolume call in Awake moves it to 3, which with four sprites is
        /// full volume (3 / 3 = 1).
        /// </summary>
        private int _currentVolumeIndex = 2;

        /// <summary>
        /// Owned by this component: ResizeVideoPlayer releases and destroys the previous texture
        /// before creating one for the next prepared video.
        /// </summary>
        private RenderTexture _renderTexture;

        [Inject]
        private ILoading _loading;

        [Inject]
        private PlayfabService _playfabService;

        private void Awake()
        {
            // Hides the panel and stops the player so nothing shows until Show is called.
            Hide();
            // Runs each time a Prepare started by Show completes, sizing the output to the new
            // video.
            videoPlayer.prepareCompleted += ResizeVideoPlayer;

            playButton.onClick.AddListener(() => PlayPauseVideo(true));
            pauseButton.onClick.AddListener(() => PlayPauseVideo(false));
            rewindBackButton.onClick.AddListener(() => RewindVideo(-10).Forget());
            rewindForwardButton.onClick.AddListener(() => RewindVideo(10).Forget());
            stopButton.onClick.AddListener(StopVideo);
            volumeButton.onClick.AddListener(ChangeVolume);

            // Applies the starting volume and sprite instead of leaving the player at its own
            // level.
            ChangeVolume();
        }

        private void ChangeVolume()
        {
            _currentVolumeIndex++;

            var maxIndex = volumeSprites.Length - 1;
            // Stepping past the last sprite wraps to 0, which is muted because 0 / maxIndex is 0.
            if (_currentVolumeIndex > maxIndex)
            {
                _currentVolumeIndex = 0;
            }
            var percentage = (float)_currentVolumeIndex / maxIndex;
            // Only audio track 0 is set; the level is the index divided by the last index.
            videoPlayer.SetDirectAudioVolume(0, percentage);
            volumeImage.sprite = volumeSprites[_currentVolumeIndex];
        }

        private void StopVideo()
        {
            // Jumping to the end and pausing makes IsVideoFinished true, which ends the wait in
            // Show and hides the panel.
            videoPlayer.time = videoPlayer.length;
            videoPlayer.Pause();
        }

        private void ResizeVideoPlayer(VideoPlayer vp)
        {
            // For a 1920×1080 video the ratio is about 1.78; a RawImage 540 high then becomes 960
            // wide, and the RenderTexture is 960×540.
            var videoRatio = (float)vp.width / vp.height;

            // Always match height of video to height of RawImage
            var rawImageRect = videoRawImage.GetComponent<RectTransform>();
            var rawImageHeight = rawImageRect.rect.size.y;
            var rawImageWidth = rawImageHeight * videoRatio;

            // Create a RenderTexture with appropriate aspect ratio 
            if (_renderTexture != null)
            {
                _renderTexture.Release();
                Destroy(_renderTexture);
            }
            // Width and height are truncated to whole pixels.
            var renderTexture = new RenderTexture((int)rawImageWidth, (int)rawImageHeight, GraphicsFormat.R8G8B8A8_UNorm, GraphicsFormat.D16_UNorm);
            _renderTexture = renderTexture;

            // Assign it
            vp.targetTexture = renderTexture;
            videoRawImage.texture = renderTexture;
            // Only the width changes; the height stays as laid out.
            rawImageRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rawImageWidth);
        }

        public async UniTask<Res> DownloadAndShow(string fileName, CancellationToken cancellationToken)
        {
            // Download destination, and also the path later passed to Show.
            var localFilePath = Path.Combine(DirectoryPath.ExpoMedia, fileName);

            try
            {
                // Linked to the caller's token so either the loading screen's cancel button or the
                // caller can stop the download.
                var internalCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                _loading.Show(TextData.Get(TextData.Id.PleaseWaitForFileToDownload));
                _loading.SetCancelButton(() => internalCts.Cancel());

                // Source path for the single file handed to the updater together with the local
                // destination.
                var downloadFilePath = $"Resourses/ExpoMedia/{fileName}";
                var apiAccess        = _playfabService.GetApiAccess();
                var uploadConfig = new List<FileUpdateConfig> { new FileUpdateConfig(downloadFilePath, localFilePath) };
                var res = await MediaBatchFileUpdater.UpdateFiles(apiAccess,
                                                                  uploadConfig,
                                                                  null,
                                                                  null,
                                                                  internalCts.Token);
                // A failed update returns its error without playing; the finally block still hides
                // the loading screen.
                if (res.IsErr(out var err))
                {
                    return err;
                }
            }
            catch (Exception e)
            {
                // Any exception, including cancellation from the loading screen's button, is
                // returned as the result instead of thrown.
                return e;
            }
            finally
            {
                _loading.Hide();
            }

            // Playback uses the caller's token, not the linked one, so the loading screen's cancel
            // button does not affect it.
            return await Show(localFilePath, cancellationToken);
        }

        public async UniTask<Res> Show(string localPath, CancellationToken cancellationToken, Action onStartPlaying = null)
        {
            // Resetting time before Prepare starts each video from the beginning even if the
            // previous one was left at its end.
            videoPlayer.url  = localPath;
            videoPlayer.time = 0;
            videoPlayer.Prepare();

            // Cancellation here throws before the panel is shown, so it stays hidden.
            await UniTask.WaitUntil(() => videoPlayer.isPrepared, cancellationToken: cancellationToken);

            // Runs once the video is prepared, just before the panel appears.
            onStartPlaying?.Invoke();
            
            panel.SetActive(true);

            Debug.Log("playing video");
            videoPlayer.Play();
            try
            {
                await UniTask.DelayFrame(2, cancellationToken: cancellationToken); // to prevent video finished being true before it started

                Debug.Log("waiting video finish");
                // Polled every frame; on cancellation the exception leaves Show after the finally
                // block runs.
                await UniTask.WaitUntil(IsVideoFinished, cancellationToken: cancellationToken);
                Debug.Log("video finished");
            }
            finally
            {
                // Runs on finish and on cancellation alike, so the panel is hidden whenever Show
                // leaves this block.
                Hide();
            }

            return Res.Ok();
        }

        private bool IsVideoFinished()
        {
            // Finished means paused near the end: a playing player, or one that is neither playing
            // nor paused, never counts.
            if (videoPlayer.isPlaying)
            {
                return false;
            }
            
            if (!videoPlayer.isPaused)
            {
                return false;
            }

            // Within 10% of the length counts as the end: for a 60 s video any time after 54 s, so
            // pausing there with the pause button also ends Show.
            return Mathf.Abs(GetVideoNormalizedTime() - 1) < 0.1f;
        }

        private void Hide()
        {
            panel.SetActive(false);
            videoPlayer.Stop();
        }

        private void OnDestroy()
        {
            videoPlayer.Stop();
        }

        /// <summary>
        /// The visible button is the opposite action: while playing only pause is shown, while
        /// paused only play.
        /// </summary>
        private void PlayPauseVideo(bool play)
        {
            if (play)
            {
                videoPlayer.Play();
            }
            else
            {
                videoPlayer.Pause();
            }

            playButton.gameObject.SetActive(!play);
            pauseButton.gameObject.SetActive(play);
        }

        private async UniTaskVoid RewindVideo(float seconds)
        {
            // Seeks that would land at or before 0 or at or past the end are ignored, e.g. at 5 s
            // a -10 s rewind does nothing.
            var target = (float)videoPlayer.time + seconds;
            if (target > 0 && target < videoPlayer.length)
            {
                SetVideoTime(target);
                // Waits ten frames for the seek to take effect before redrawing the timeline,
                // which Update does not refresh while paused.
                await UniTask.DelayFrame(10);
                SetVideoTimeline();
            }
        }

        /// <summary>
        /// Clamps out-of-range targets: below 0 goes to 0, past the end to half a second before it.
        /// </summary>
        private void SetVideoTime(float target)
        {
            if (target >= 0 && target <= videoPlayer.length)
            {
                videoPlayer.time = target;
                return;
            }

            if (target < 0)
            {
                videoPlayer.time = 0;
            }
            else
            {
                videoPlayer.time = videoPlayer.length - 0.5;
            }
        }

        private void SetVideoTimeline()
        {
            var normalized = GetVideoNormalizedTime();
            // The bar's right anchor is the played fraction, so 30 s into a 120 s video it spans
            // 25% of its parent.
            playedTimeRect.anchorMax = new Vector2(normalized, 1);
        }

        private float GetVideoNormalizedTime()
        {
            // Both values are seconds; the result runs from 0 at the start to 1 at the end.
            return (float)videoPlayer.time / (float)videoPlayer.length;
        }

        private void Update()
        {
            // Skipped while paused or stopped; seeks redraw the bar themselves.
            if (!videoPlayer.isPlaying)
            {
                return;
            }
            SetVideoTimeline();
        }

        #region Debug

        /// <summary>
        /// Inspector button that plays a fixed file from the local expo media folder without
        /// downloading it.
        /// </summary>
        [UsedImplicitly, Alchemy.Inspector.Button]
        public void TestLocalVideo()
        {
            var path = Path.Combine(DirectoryPath.ExpoMedia, "1. Видео о программе.mp4");
            Show(path, CancellationToken.None).Forget();
        }

        #endregion
    }
}
