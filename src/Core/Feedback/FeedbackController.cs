/*
 * Runs the feedback panel. On an open signal it captures the screen to a JPG, previews it,
 * rebuilds the dropdown from open helpdesk tickets and asks the main menu to show the panel on
 * top. Sending needs a non-empty subject; it reports the subject and message to Sentry with the
 * screenshot attached, then closes through the close button's own handler. The panel is registered
 * as a main-menu popup in Start and again on each close, and the menu's visibility is recorded at
 * open and restored at close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Common;
using Core.License;
using Core.Signals;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using Sentry;
using Sentry.Unity;
using TMPro;
using UnityEngine;
using Zenject;

namespace Core.Feedback
{
    using Signals = Supyrb.Signals;

    public class FeedbackController : MonoBehaviour
    {
        private FeedbackView _currentView;
        [Inject] private readonly PF.TitleData.PlayfabTitleData _titleData;
        [Inject] private readonly PF.PlayfabService _playfab;
        [Inject] private readonly ActivationService _activationService;
        [Inject] private readonly Communicator.Helpdesk.HelpdeskViewController _helpdeskViewController;
        [Inject] private readonly IMediaLoader _mediaLoader;

        private OpenFeedbackPanelSignal _openFeedbackPanelSignal;
        private const int TopSortingOrderIndex = 2000;
        private bool _mainMenuWasVisibleBeforeOpeningFeedback;

        /// <summary>
        /// Maps each dropdown label to an id: the first label maps to 0, and each open ticket's
        /// prefixed label maps to that ticket's id. The map is rebuilt on every open.
        /// </summary>
        private readonly Dictionary<string, int>
            _sendingMethodIds =
                new Dictionary<string, int>();

        public static string ScreenshotPath => DirectoryPath.Screenshots + "Screenshot.jpg";

        private void Awake()
        {
            _currentView = GetComponent<FeedbackView>();
            _currentView.Init();

            Signals.Get(out _openFeedbackPanelSignal);
            _openFeedbackPanelSignal.AddListener(OnOpenFeedbackPanelSignal);

            _currentView.sendReport.onClick.AddListener(CheckBeforeSendReport);
            // Removing and then re-adding the popup leaves it registered for the next open, and
            // the menu returns to the visibility recorded when the panel opened.
            _currentView.closeButton.onClick.AddListener(() =>
            {
                Signals.Get<MainMenuRemovePopupSignal>().Dispatch(MainMenuPopupId.Feedback);
                AddToMainMenu();
                Signals.Get<MainMenuToggleVisibilitySignal>().Dispatch(_mainMenuWasVisibleBeforeOpeningFeedback);
            });
            // Index 0 keeps the subject editable and empty. Any other option locks the subject and
            // fills it with the label minus the ticket prefix, so the prefix, a space and "Login
            // issue" yield "Login issue". A label that strips to blank gives "###", which still
            // passes the empty-subject check when sending.
            _currentView.sendingMethodDropdown.onValueChanged.AddListener((value) =>
            {
                var staffIsSelect = value == 0;
                _currentView.subjectInputField.interactable = staffIsSelect;
                var subjectPara = _currentView.sendingMethodDropdown.options[value]
                    .text
                    .Replace(TextData.Get(764) + " ", "");
                if (string.IsNullOrWhiteSpace(subjectPara))
                    subjectPara = "###";
                _currentView.subjectInputField.text = staffIsSelect ? string.Empty : subjectPara;
            });
        }


        private void Start()
        {
            AddToMainMenu();
        }

        private void AddToMainMenu()
        {
            Signals.Get<MainMenuAddPopupSignal>()
                .Dispatch(new MainMenuAddPopupSignal.Config(MainMenuPopupId.Feedback, SetPanelVisibleStatus,
                    _currentView.root.transform));
        }


        private void OnOpenFeedbackPanelSignal()
        {
            _mainMenuWasVisibleBeforeOpeningFeedback = SessionData.Get(SessionData.Key.IsMainMenuVisible, false);
            MakeScreenshotAndOpenPanel().Forget();
        }

        private async UniTask MakeScreenshotAndOpenPanel()
        {
            await MakeScreenshot();
            _currentView.subjectInputField.text = "";
            _currentView.subjectInputField.interactable = true;
            _currentView.messageInput.text = "";
            _currentView.sendingMethodDropdown.ClearOptions();
            _sendingMethodIds.Clear();
            _sendingMethodIds[TextData.Get(755)] = 0;
            // Each label must be distinct, because Add throws on a key already present, such as
            // two open tickets with the same info text.
            foreach (var (info, id) in _helpdeskViewController.GetOpenedTicketInfos)
            {
                _sendingMethodIds.Add(TextData.Get(764) + " " + info, id);
            }

            var dropdownList = _sendingMethodIds.Keys
                .Select(info => new TMP_Dropdown.OptionData(info))
                .ToList();
            _currentView.sendingMethodDropdown.AddOptions(dropdownList);

            Signals.Get<MainMenuShowPopupAdjustSortingOrderSignal>().Dispatch(MainMenuPopupId.Feedback, TopSortingOrderIndex);
        }

        private async UniTask MakeScreenshot()
        {
            // Deleting the previous file first means a missing file afterwards marks a failed
            // capture, so neither the preview nor sending picks up an older image.
            MightyFileHandler.DeleteFile(ScreenshotPath);
            try
            {
                _currentView.screenshotRoot.SetActive(true);
                await CaptureScreenshot(ScreenshotPath);
                await LoadScreenshot();
            }
            catch (Exception e)
            {
                // Failures are only logged, so the panel still opens without a preview.
                Debug.LogError(e);
            }
        }

        private static async UniTask CaptureScreenshot(string path)
        {
            // Waiting for the end of the frame lets ReadPixels copy the fully rendered frame.
            await UniTask.WaitForEndOfFrame();

            // ReSharper disable once Unity.IncorrectScriptableObjectInstantiation
            var tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            tex.Apply();

            // JPG quality 50 of 100. The texture is destroyed after writing, since its memory is
            // not freed by garbage collection alone.
            var bytes = tex.EncodeToJPG(50);
            await System.IO.File.WriteAllBytesAsync(path, bytes);
            UnityEngine.Object.Destroy(tex);
        }

        private async UniTask LoadScreenshot()
        {
            await UniTask.Yield();

            // If the file is not visible yet, this polls for up to two seconds and clears the
            // preview when the file still has not appeared.
            if (!System.IO.File.Exists(ScreenshotPath))
            {
                await UniTask.WaitUntil(() =>
                {
                    return System.IO.File.Exists(ScreenshotPath);
                }).TimeoutWithoutException(TimeSpan.FromSeconds(2));

                if (!System.IO.File.Exists(ScreenshotPath))
                {
                    _currentView.screenshotPreview.texture = null;
                    return;
                }
            }

            // On a load error the preview keeps whatever texture it already had.
            if ((await _mediaLoader.LoadTexture2D(ScreenshotPath)).IsErr(out var error, out var tex))
            {
                Debug.LogError(error);
                return;
            }

            _currentView.screenshotPreview.texture = tex;

            // Fits the image into a square the width of the root, keeping the aspect ratio. With
            // width 400, a 1920x1080 capture becomes 400x225, and a 1080x1920 capture becomes
            // 225x400.
            var maxLength = ((RectTransform)_currentView.screenshotRoot.transform).rect.width;
            _currentView.screenshotPreview.rectTransform.sizeDelta =
                tex.width > tex.height ? new Vector2(maxLength, maxLength * tex.height / tex.width) :
                new Vector2(maxLength * tex.width / tex.height, maxLength);
        }


        #region Dispatch Functions

        /// <summary>
        /// Callback handed to the main menu in AddToMainMenu, through which the menu shows or hides
        /// the panel.
        /// </summary>
        private void SetPanelVisibleStatus(bool visible)
        {
            _currentView.SetActivePanel(visible);
        }

        #endregion

        #region Send Data Functions

        /// <summary>
        /// An empty or whitespace-only subject stops here with a warning. Otherwise Sentry gets the
        /// report before the panel closes, the preview is cleared and a confirmation warning is
        /// shown.
        /// </summary>
        private void CheckBeforeSendReport()
        {
            var subject = _currentView.subjectInputField.text.Trim();
            if (subject == string.Empty)
            {
                Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(TextData.Get(765)));
                return;
            }

            var message = _currentView.messageInput.text.Trim();

            SendToSentry(subject, message);


            var value = _currentView.sendingMethodDropdown.value;
            var option = _sendingMethodIds[_currentView.sendingMethodDropdown.options[value].text];
            var optionalScreenshotPath =
                System.IO.File.Exists(ScreenshotPath) ? ScreenshotPath : Opt<string>.None();

            // Reuses the close listener, so the popup is removed, re-registered and the menu
            // visibility restored just as on a manual close.
            _currentView.closeButton.onClick.Invoke();
            _currentView.screenshotPreview.texture = null;
            _currentView.screenshotRoot.SetActive(false);


            Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(
                TextData.Get(321) + "\n" +
                TextData.Get(322)));
        }

        /// <summary>
        /// Sends an info-level event that carries the screenshot and its creation time when the
        /// file exists. It then records "subject: message" as feedback linked to that event's id.
        /// </summary>
        private static void SendToSentry(string subject, string message)
        {
            var eventId = Sentry.Unity.SentrySdk.CaptureMessage(
                "User feedback captured",
                scope =>
                {
                    if (System.IO.File.Exists(ScreenshotPath))
                    {
                        scope.AddAttachment(ScreenshotPath, AttachmentType.Default);
                        scope.Contexts["Screenshot"] = new
                        {
                            Time = System.IO.File.GetCreationTime(ScreenshotPath)
                        };
                    }
                },
                SentryLevel.Info
            );

            Sentry.Unity.SentrySdk.CaptureFeedback(
                $"{subject}: {message}",
                associatedEventId: eventId
            );
        }

        #endregion


        private void OnDestroy()
        {
            // Unsubscribing stops the signal from calling into a destroyed component; the ?.
            // covers a field that was never set.
            _openFeedbackPanelSignal?.RemoveListener(OnOpenFeedbackPanelSignal);
        }
    }
}
