/*
 * Runs a loading overlay that callers open with Show and close with Hide, setting the message,
 * title, progress and cancel button between those calls. Progress also arrives by
 * ShowLoadingProgressSignal and HideLoadingProgressSignal, and log items by ShowLoadingLogSignal;
 * the last six items are drawn only when the app config turns the loading log on. Every visibility
 * change goes through SetVisible, which dispatches LoadingChangedVisibilitySignal. Show clears the
 * title, progress and cancel button, so set those after calling Show.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Core.AppConfig;
using Core.Loading;
using Core.Signals;
using Supyrb;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CoreNonVr.Loading
{
    /// <summary>
    /// The loading screen of the desktop build: a message, a title, a progress bar with its text,
    /// an optional cancel button and, when the setting is on, the last lines of the loading log.
    /// </summary>
    public class LoadingController : MonoBehaviour, ILoading
    {
        private const int LogLines = 6;

        [SerializeField] private GameObject root;
        [SerializeField] private TextMeshProUGUI messageText;
        [SerializeField] private TextMeshProUGUI titleText;
        [SerializeField] private TextMeshProUGUI progressText;
        [SerializeField] private Slider progressBar;
        [SerializeField] private Button cancelButton;
        [SerializeField] private TextMeshProUGUI logText;

        /// <summary>
        /// Optional injection; without it OnLog treats the loading log as off and hides the log
        /// text.
        /// </summary>
        [InjectOptional] private AppConfig _appConfig;

        private readonly Queue<LogItem> _log = new Queue<LogItem>();
        private Action _cancelAction;
        private bool _visible;

        private void Awake()
        {
            // The signal listeners added here are removed in OnDestroy, so signals stop reaching a
            // destroyed screen.
            cancelButton.onClick.AddListener(OnCancel);
            Signals.Get<ShowLoadingLogSignal>().AddListener(OnLog);
            Signals.Get<ShowLoadingProgressSignal>().AddListener(OnProgress);
            Signals.Get<HideLoadingProgressSignal>().AddListener(HideProgress);
            // Starts hidden; if root is still active, this also dispatches the visibility signal
            // even though _visible is already false.
            SetVisible(false);
        }

        private void OnDestroy()
        {
            Signals.Get<ShowLoadingLogSignal>().RemoveListener(OnLog);
            Signals.Get<ShowLoadingProgressSignal>().RemoveListener(OnProgress);
            Signals.Get<HideLoadingProgressSignal>().RemoveListener(HideProgress);
        }

        public bool IsVisible() => _visible;

        public void Show(string val)
        {
            messageText.text = val ?? string.Empty;
            titleText.text = string.Empty;
            HideProgress();
            // Drops any cancel action left from an earlier load.
            SetCancelButton(null);
            SetVisible(true);
        }

        public void SetCancelButton(Action cancelAction)
        {
            _cancelAction = cancelAction;
            // The button shows only while there is an action to run.
            cancelButton.gameObject.SetActive(cancelAction != null);
        }

        public void SetTitle(string val) => titleText.text = val ?? string.Empty;

        /// <summary>Progress of a download of the given size in bytes.</summary>
        public void SetProgress(float val, long size)
        {
            var percent = Mathf.Clamp01(val);
            // Example: val 0.25 with size 10485760 bytes shows "2.5 / 10.0 MB"; a size of 0 or
            // less falls back to a percentage, here "25%".
            ShowProgress(percent, size > 0
                ? $"{percent * size / (1024f * 1024f):0.0} / {size / (1024f * 1024f):0.0} MB"
                : $"{Mathf.RoundToInt(percent * 100)}%");
        }

        public void SetProgress(string context, float percent)
        {
            // Values above 1 are read as percentages, so 45 becomes 0.45 while 0.45 stays as is.
            // Context "Scenes" with 45 shows "Scenes 45%"; an empty context leaves "45%" after
            // Trim.
            var value = Mathf.Clamp01(percent > 1f ? percent / 100f : percent);
            ShowProgress(value, $"{context} {Mathf.RoundToInt(value * 100).ToString(CultureInfo.InvariantCulture)}%".Trim());
        }

        /// <summary>
        /// With size 0 the bar stays empty instead of dividing by zero, but the text still reads
        /// "val / 0".
        /// </summary>
        public void SetProgressCount(int val, int size) =>
            ShowProgress(size > 0 ? Mathf.Clamp01((float)val / size) : 0f, $"{val} / {size}");

        public void Hide()
        {
            SetCancelButton(null);
            HideProgress();
            SetVisible(false);
        }

        private void ShowProgress(float value, string text)
        {
            progressBar.gameObject.SetActive(true);
            progressBar.value = value;
            progressText.text = text;
        }

        private void HideProgress()
        {
            progressBar.gameObject.SetActive(false);
            progressText.text = string.Empty;
        }

        /// <summary>
        /// Signal progress carries no context, so only the percentage is shown.
        /// </summary>
        private void OnProgress(float percent) => SetProgress(string.Empty, percent);

        private void OnLog(LogItem item)
        {
            _log.Enqueue(item);
            while (_log.Count > LogLines) _log.Dequeue();

            // Items are queued even while the log is hidden, so the first item after the setting
            // turns on shows up to six recent ones.
            var show = _appConfig != null && _appConfig.Get(AppConfig.Type.LoadingLog);
            logText.gameObject.SetActive(show);
            if (!show) return;

            var lines = new List<string>();
            // Lines are joined oldest first, each formatted by the item with the white colour
            // argument.
            foreach (var line in _log) lines.Add(line.Format("#FFFFFF"));
            logText.text = string.Join("\n", lines);
        }

        private void OnCancel()
        {
            // The action is taken and cleared before it runs, so a cancel button set by the action
            // itself is not wiped afterwards, and a repeated press does nothing.
            var action = _cancelAction;
            SetCancelButton(null);
            action?.Invoke();
        }

        private void SetVisible(bool visible)
        {
            // Returns early only when both the flag and the root already match; otherwise it
            // applies the state and dispatches the signal.
            if (_visible == visible && root.activeSelf == visible) return;
            _visible = visible;
            root.SetActive(visible);
            Signals.Get<LoadingChangedVisibilitySignal>().Dispatch(visible);
        }
    }
}
