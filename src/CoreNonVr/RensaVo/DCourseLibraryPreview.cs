/*
 * A reusable list cell that shows one course: its name, a download status icon or animation, a
 * download button and a background tint derived from the course's scores. Awake subscribes once
 * per instance to the prefetcher's download events, the two button clicks and the
 * statistics-updated signal. ConfigureCell then rebinds the cell to new data each time it is
 * reused. The download handlers compare the event's id with the bound course, so a reused cell
 * reacts only to its current course. OnDestroy removes the same subscriptions.
 */
using System;
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.PF;
using Core.Prefetch;
using Core.Signals;
using Core.Statistics;
using Core.UI.RecyclingListView;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CoreNonVr.RensaVo
{
    public class DCourseLibraryPreview : RecyclingListViewItem
    {
        public TextMeshProUGUI courseName;
        public Button button;
        public Image background;
        public GameObject downloadStatusRoot;
        public Image downloadStatusImage;
        public Sprite downloadedIcon;
        public Sprite notDownloadedIcon;
        public Button downloadButton;
        public GameObject downloadAnimation;

        /// <summary>
        /// The currently bound course, replaced on every ConfigureCell call; each handler checks it
        /// against incoming events.
        /// </summary>
        private LessonSelectorData _lessonSelectorData;
        private Action<LessonSelectorData> _openPopupAction;
        private StatisticsManager _statisticsManager;

        private StatisticsUpdatedSignal _statisticsUpdatedSignal;
        /// <summary>
        /// Awake subscribes to this prefetcher's events, so it must already be injected when Awake
        /// runs.
        /// </summary>
        [Inject] private readonly CasePrefetcher _prefetcher;

        private void Awake()
        {
            _prefetcher.OnDownloadStarted += OnDownloadStarted;
            _prefetcher.OnDownloadFailed += OnDownloadFailed;
            _prefetcher.OnDownloadSuccess += OnDownloadSuccess;
            
            button.onClick.AddListener(ButtonListener);
            downloadButton.onClick.AddListener(DownloadButtonListener);

            // Listening for statistics changes lets the background recolour without the list
            // reconfiguring the cell.
            Supyrb.Signals.Get(out _statisticsUpdatedSignal);
            _statisticsUpdatedSignal.AddListener(UpdateBackgroundColor);
        }

        private void DownloadButtonListener()
        {
            if (_prefetcher == null)
                return;
            if (_lessonSelectorData == null)
                return;

            // This call does not change the UI itself; the OnDownloadStarted callback disables the
            // button and shows the animation.
            _prefetcher.Predownload(_lessonSelectorData);
        }

        /// <summary>
        /// Events arrive for every case the prefetcher handles, so all three handlers ignore
        /// non-lesson cases and ids other than the bound one.
        /// </summary>
        private void OnDownloadSuccess(Case @case)
        {
            if (_lessonSelectorData == null)
                return;
            if(!(@case is LessonSelectorData data))
                return;
            if (data.id != _lessonSelectorData.id)
                return;
            
            // The button becomes interactable again here, but the next ConfigureCell disables it
            // because the course then reports as downloaded.
            downloadButton.interactable = true;
            ToggleDownloadAnimation(false);
            
            downloadStatusImage.sprite = downloadedIcon;
        }
        private void OnDownloadFailed(Case @case, Exception error)
        {
            if (_lessonSelectorData == null)
                return;
            if(!(@case is LessonSelectorData data))
                return;
            if (data.id != _lessonSelectorData.id)
                return;
            
            downloadButton.interactable = true;
            ToggleDownloadAnimation(false);
            
            downloadStatusImage.sprite = notDownloadedIcon;
        }
        private void OnDownloadStarted(Case @case)
        {
            if (_lessonSelectorData == null)
                return;
            if(!(@case is LessonSelectorData data))
                return;
            if (data.id != _lessonSelectorData.id)
                return;
            
            downloadButton.interactable = false;
            ToggleDownloadAnimation(true);
        }

        public void ConfigureCell(LessonSelectorData lessonSelectorData, Action<LessonSelectorData> openPopupAction, StatisticsManager statisticsManager)
        {
            // Clears any animation left from the previous binding before checking whether this
            // course is downloading.
            ToggleDownloadAnimation(false);
            
            _statisticsManager = statisticsManager;
            _lessonSelectorData = lessonSelectorData;
            _openPopupAction = openPopupAction;
            courseName.text = lessonSelectorData.name;
            courseName.color = lessonSelectorData.available? Color.black : InactiveColor;

            // When downloadStatus holds no value, the whole status area is hidden and the icon and
            // button keep their previous state.
            var hasDownloadStatus = lessonSelectorData.downloadStatus.IsSome(out bool isDownloaded);
            downloadStatusRoot.SetActive(hasDownloadStatus);
            if (hasDownloadStatus)
            {
                downloadStatusImage.sprite = isDownloaded ? downloadedIcon : notDownloadedIcon;

                var isDownloadStarted = _prefetcher.IsDownloadStarted((Case) lessonSelectorData);
                // Example: Some(false) with no download running gives the not-downloaded icon and
                // an interactable button; Some(false) with a download running gives a disabled
                // button and the animation.
                downloadButton.interactable = !isDownloaded && !isDownloadStarted;
                if (isDownloadStarted)
                {
                    ToggleDownloadAnimation(true);
                }
            }

            UpdateBackgroundColor();
        }

        private void ToggleDownloadAnimation(bool active)
        {
            // The static icon and the animation are shown one at a time, never together.
            downloadStatusImage.gameObject.SetActive(!active);
            downloadAnimation.SetActive(active);
        }

        private void UpdateBackgroundColor()
        {
            if (_statisticsManager == null || _lessonSelectorData == null)
                return;

            // Scores are null when there are no statistics, no course list or no course with this
            // id; otherwise there is one score per item, in item order.
            var scores = _statisticsManager.StatisticsData?.courses
                ?.FirstOrDefault(data => data.id == _lessonSelectorData.id)?.items
                .Select(i => i.score).ToList();

            SetBackgroundColor(background, scores);
        }

        private void ButtonListener()
        {
            // Unavailable courses never open the popup and show a warning instead.
            if (_lessonSelectorData.available)
            {
                _openPopupAction?.Invoke(_lessonSelectorData);
                return;
            }
            
            Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(TextData.Get(374), 24f));
        }
        
        private void OnDestroy()
        {
            // Removes exactly the listeners added in Awake, so a destroyed cell no longer receives
            // clicks, signals or download events.
            button.onClick.RemoveListener(ButtonListener);
            downloadButton.onClick.RemoveListener(DownloadButtonListener);
            
            _statisticsUpdatedSignal?.RemoveListener(UpdateBackgroundColor);

            if (_prefetcher != null)
            {
                _prefetcher.OnDownloadStarted -= OnDownloadStarted;
                _prefetcher.OnDownloadFailed -= OnDownloadFailed;
                _prefetcher.OnDownloadSuccess -= OnDownloadSuccess;
            }
        }

        [UsedImplicitly]
        public class Factory : PlaceholderFactory<DCourseLibraryPreview>
        {
        }
    }
}
