/*
 * Captures the current screen as a preview image for the selected scenario or course when F12 is
 * released in an editor session, saves it locally and, once the user confirms, uploads it. Update
 * finds the running selector controller and calls GeneratePreview. GeneratePreview starts a fresh
 * cancellation source and runs CreatePreviewScreenshot, which hides the UI, captures the frame,
 * scales it to 1024x768 JPG, writes it to the previews folder and passes it to SaveToServer.
 * SaveToServer shows the loading overlay, waits on the two-button dialog from AskAboutUpload and
 * reports upload progress and outcome. The hidden-canvas list and the cancellation source are
 * shared by these calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Core.Api.Files.Upload;
using Core.Books;
using Core.Common;
using Core.Loading;
using Core.PF;
using Core.PF.TitleData;
using Core.ScenarioSelector;
using Core.Signals;
using CoreNonVr.AppControls;
using CoreNonVr.RensaVo;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Zenject;

namespace CoreDesktop.Screenshot {
    public class ScreenshotGenerator : MonoBehaviour {
        [Inject] private PlayfabService       _playfabService;
        [Inject] private PlayfabTitleData     _titleData;
        [Inject] private IAppControls         _appControls;
        [Inject] private ILoading             _loading;
        private const    int                  StandardPreviewWidth  = 1024;
        private const    int                  StandardPreviewHeight = 768;
        /// <summary>
        /// Replaced by each new preview. A run compares the source it captured with this field to
        /// know whether it still owns the hidden UI.
        /// </summary>
        private          CancellationTokenSource _cts;
        private enum CaseType {
            Scenario = 0,
            Course   = 1
        }

        /// <summary>
        /// Cancels the token of any earlier preview still in flight before installing a fresh
        /// source for the new one.
        /// </summary>
        private void ResetCts() {
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
        }

        private void SetUiVisibleStatus(bool status) {
            _appControls.SetVisible(status);
            if (status == false) {
                // Canvases that are active right now are added to those recorded by an earlier
                // hide that was not restored yet. Restoring them later reactivates exactly this
                // set and leaves canvases that were already hidden untouched.
                var foundCanvases = FindObjectsByType<Canvas>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
                _currentCanvases  = _currentCanvases.Union(foundCanvases.Select(x => x.gameObject)).ToList();
            }
            // When status is true, this reuses the list captured by the hide calls since the last
            // restore. Showing the UI before any hide would therefore act on an empty list.
            _currentCanvases.ForEach(x => x.SetActive(status));
            if (status) {
                _currentCanvases.Clear();
            }
        }

        /// <summary>
        /// The screenshot task is forgotten rather than awaited, so Update returns at once and the
        /// callback runs only after the task finishes.
        /// </summary>
        private void GeneratePreview(CaseType caseType, string id, Action callback = null) {
            ResetCts();
            CreatePreviewScreenshot(caseType, id)
                .ContinueWith(() => callback?.Invoke())
                .Forget();
        }

        private async UniTask CreatePreviewScreenshot(CaseType caseType, string id) {
            // Captured so the finally block can tell whether a later GeneratePreview call replaced
            // the source in the meantime.
            var cts = _cts;
            SetUiVisibleStatus(false);
            try {
            var tempPreviewPath = DirectoryPath.Screenshots + "tempPreview.jpg";
            // The wait below ends as soon as this path exists, so a leftover file from an earlier
            // capture must be removed first or its stale image would be read.
            MightyFileHandler.DeleteFile(tempPreviewPath);
            ScreenCapture.CaptureScreenshot(tempPreviewPath);
            // CaptureScreenshot writes the file later in the frame rather than during the call, so
            // the file's appearance is polled each frame.
            await UniTask.WaitUntil(
                predicate: () => File.Exists(tempPreviewPath),
                cancellationToken: _cts.Token);
            // LoadImage resizes the texture to the decoded image, so the screen size given here
            // only holds until the bytes are loaded.
            var        sourceTexture = new Texture2D(Screen.width, Screen.height);
            var        fileData      = await File.ReadAllBytesAsync(tempPreviewPath);
            sourceTexture.LoadImage(fileData);
            var bytes = ResizeTexture(sourceTexture, StandardPreviewWidth, StandardPreviewHeight).EncodeToJPG();
            MightyFileHandler.DeleteFile(tempPreviewPath);
            // For example, id "42" gives PVDS42.jpg for a scenario and PVDC42.jpg for a course,
            // and the same name is used locally and remotely.
            var savePath = caseType == CaseType.Scenario? $"PVDS{id}.jpg" : $"PVDC{id}.jpg";
            tempPreviewPath = DirectoryPath.Previews + savePath;
            await MightyFileHandler.WriteBytesFileAsync(tempPreviewPath, bytes, _cts.Token);
            var type = caseType == CaseType.Scenario ? "ScenarioPreview" : "CoursePreview";
            // If the key is missing, remotePath stays null and the next line turns it into just
            // "/", so the upload goes to "/" plus the file name.
            _titleData.S3Config.BooksConfig.GetBooksCurrentPath().TryGetValue(type, out var remotePath);
            remotePath += "/";
            await SaveToServer(tempPreviewPath, remotePath + savePath);
            }
            finally {
                // The UI comes back after the upload dialog and upload finish, or when an await
                // above is cancelled or throws, unless a newer preview now owns the hidden UI.
                if (cts == _cts) {
                    SetUiVisibleStatus(true);
                }
            }
        }

        private void SetUploadProgress(float progress) {
            _loading.SetProgress("", progress);
        }

        private async UniTask SaveToServer(string localPathFile, string remotePathFile) {
            // The overlay stays up through the dialog and the upload, and the finally block hides
            // it on every exit, including a declined upload or an exception.
            _loading.Show(TextData.Get(8));
            try {
                var result = await AskAboutUpload();

                // A declined upload only shows a warning, and the JPG written earlier stays in the
                // previews folder.
                if (!result) {
                    new Warning1Config(TextData.Get(10)).Dispatch();
                    return;
                }

                _loading.SetProgress("", 0f);

                // Progress reports drive the overlay bar, and the token is read from the current
                // source, so a newer preview request cancels this upload.
                var uploadResult = await FileUploader.UploadFile(
                    _playfabService.GetApiAccess(),
                    remotePathFile,
                    localPathFile,
                    new Progress<float>(progress => _loading.SetProgress("", progress)),
                    _cts.Token);

                if (uploadResult.IsErr(out var err)) {
                    Debug.LogError($"[{nameof(ScreenshotGenerator)}] Upload Error: {err}");
                    new Warning1Config(TextData.Get(423)).Dispatch();
                }
                else {
                    new Warning1Config(TextData.Get(746)).Dispatch();
                }
            }
            finally {
                _loading.Hide();
            }
        }

        private static async UniTask<bool> AskAboutUpload() {
            // Null means no button has been pressed yet. The box lets a false answer be told apart
            // from no answer.
            Box<bool> result = null;

            new Warning2Config(
                new WarningTextConfig(TextData.Get(745)),
                new WarningButtonConfig(() => result = new Box<bool>(true)),
                new WarningButtonConfig(() => result = new Box<bool>(false))
            ).Dispatch<ShowWarningSignal>();

            // Checked every frame with no timeout, so this waits until one of the two buttons is
            // pressed.
            await UniTask.WaitWhile(() => result == null);
            
            return result.value;
        }

        private static Texture2D ResizeTexture(Texture2D source, int targetWidth, int targetHeight) {
            // The texture is created with a mip chain, and Apply below rebuilds the lower mip
            // levels from the pixels written to level 0.
            var result      = new Texture2D(targetWidth, targetHeight, source.format, mipChain: true);
            var resultPixel = result.GetPixels(0);
            var ratX        = 1.0f / targetWidth;
            var ratY        = 1.0f / targetHeight;
            // The index walks the flat pixel array row by row, giving column y % targetWidth and
            // row y / targetWidth. With width 1024, index 1025 is column 1, row 1, sampled at
            // (1/1024, 1/768) in normalized coordinates, so a source of any size maps onto the
            // target.
            for (var y = 0; y < resultPixel.Length; y++) {
                resultPixel[y] = source.GetPixelBilinear(ratX * ((float)y % targetWidth), ratY * Mathf.Floor((float)y / targetWidth));
            }

            result.SetPixels(resultPixel, 0);
            result.Apply();
            return result;
        }

        private void Update() {
            
            // Proceeds only on the frame F12 is released and when the session flag IsEditor is
            // true, which defaults to false.
            if (!Input.GetKeyUp(KeyCode.F12) || !SessionData.Get(SessionData.Key.IsEditor, false)) {
                return;
            }

            var controller = ISelectorController.LastActiveController;
            
            // A null controller and a controller that is not running are both skipped.
            if (controller?.IsRunning() != true) {
                return;
            }

            switch (controller) {
                case IScenarioSelectorController scenarioSelectorController:
                    GenerateCasePreview(scenarioSelectorController);
                    return;
                
                case LibrarySelectorController librarySelectorController:
                    GenerateLessonPreview(librarySelectorController);
                    return;
                default: 
                    return;
            }
        }

        private void GenerateCasePreview(IScenarioSelectorController controller) {
            Debug.Log("[F12] Started creating case preview...");
            // The selected scenario is cast to Case to read its id, so it must be a Case.
            var caseId   = ((Case)controller.SelectedScenario).id;
            Debug.Log($"[F12] Creating screenshot for Scenario -> {caseId}");
            GeneratePreview(CaseType.Scenario, caseId, () => {
                Debug.Log("[F12] Screenshot saving");
            });
        }

        private void GenerateLessonPreview(LibrarySelectorController controller) {
            Debug.Log("[F12] Started creating lesson preview...");
            var courseId   = ((Case)controller.SelectedCourse).id;
            Debug.Log($"[F12] Creating screenshot for Course -> {courseId}");
            // The course canvas is hidden before the capture and restored in the callback, which
            // runs after the whole save and upload flow.
            controller.GetCourseController().SetCanvasStatus(false);
            GeneratePreview(CaseType.Course, courseId, () => {
                controller.GetCourseController().SetCanvasStatus(true);
                Debug.Log("[F12] Screenshot saving");
            });
        }

        /// <summary>
        /// Holds the canvases deactivated by hides since the last restore, and is cleared once they
        /// are shown again.
        /// </summary>
        List<GameObject> _currentCanvases = new List<GameObject>();
    }
}
