/*
 * A Unity panel that shows the result of a research check-up in one of four ways: a table of child
 * results, a text answer, an image, or a video. When media is shown, it also lists shuffled answer
 * buttons. Show first calls Hide to reset the panel, then stores the check-up. It picks a layout
 * from the check-up's child count and from which research root its first child descends from.
 * Choices are written into ScenarioState.DiagnosticData, so Initialize must run before Show. Hide
 * clears every view and runs the stored reopen callback once, and Terminate drops the state and
 * the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Abcde.Diagnostic;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.UI;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.UI;
using UnityEngine.Video;
using Zenject;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace Core.Abcde
{
    public class ResearchPanelViewController : MonoBehaviour
    {
        [SerializeField] protected GameObject root;

        [Header("Left")] [SerializeField] private GameObject leftRoot;
        [SerializeField] private TextMeshProUGUI leftTitleText;
        [SerializeField] private RawImage leftContentImage;
        [SerializeField] private VideoPlayer videoPlayer;
        /// <summary>
        /// Objects switched on together when a video is prepared and switched off together in Hide.
        /// </summary>
        [SerializeField] private List<GameObject> videoPlayerControlsAndPushers = new();
        [SerializeField] private Button leftContentImageButton;
        [SerializeField] private TextMeshProUGUI leftContentText;

        [Header("Right")] [SerializeField] private GameObject rightRoot;
        [SerializeField] private TextMeshProUGUI rightTitleText;
        [SerializeField] private Transform rightContent;
        [SerializeField] private ToggleTextButton toggleButtonPrefab;

        [Header("Buttons")] [SerializeField] private ToggleButton zoomButton;
        [SerializeField] private Button addToDhButton;

        [Header("Table")] [SerializeField] private Transform tableRoot;
        [SerializeField] private GameObject tableRowPrefab;

        [Inject] protected DbRef _dbRef;
        [Inject] private readonly IMediaWarmupService _mediaWarmupService;

        /// <summary>
        /// Set by Show and invoked, then cleared, by Hide, so each callback runs at most once.
        /// </summary>
        protected Action _reopenGroupMenu;
        protected CaseMode _lastCaseMode;

        /// <summary>
        /// Grows on every Show, duplicates included, so ShowAgain can look up a check-up by id.
        /// </summary>
        protected readonly List<CheckUpRef> _cachedCheckUps = new();

        /// <summary>
        /// Owned by this panel: it is released and destroyed before a new prepare replaces it.
        /// </summary>
        private RenderTexture _videoTexture;

        /// <summary>
        /// Widths used by ResizeImage; the height always follows the texture's aspect ratio.
        /// </summary>
        private const float ImageWidthHalfScreen = 913f;
        private const float ImageWidthFullScreen = 1880f;

        public ScenarioState ScenarioState { get; private set; }


        protected virtual void Awake()
        {
            // Zooming hides the right column and widens the image, and un-zooming reverses both.
            zoomButton.AssignActions(() =>
                {
                    rightRoot.SetActive(false);
                    ResizeImage(ImageWidthFullScreen);
                }, () =>
                {
                    rightRoot.SetActive(true);
                    ResizeImage(ImageWidthHalfScreen);
                }
            );

            // Clicking the image does the same as the zoom button and also flips the zoom button's
            // state, so the two controls stay in step.
            leftContentImageButton.onClick.AddListener(() =>
            {
                if (rightRoot.activeSelf)
                {
                    rightRoot.SetActive(false);
                    ResizeImage(ImageWidthFullScreen);
                    zoomButton.Activate(true);
                }
                else
                {
                    rightRoot.SetActive(true);
                    ResizeImage(ImageWidthHalfScreen);
                    zoomButton.Deactivate(true);
                }
            });

            addToDhButton.onClick.AddListener(Hide);
            // The video texture can only be sized once the player knows the clip's dimensions,
            // which happens when preparation completes.
            videoPlayer.prepareCompleted += ResizeVideoPlayer;
        }

        public void Initialize(ScenarioState diagnosticData)
        {
            ScenarioState = diagnosticData;
        }


        /// <summary>
        /// Runs when preparation completes. It sizes a new render texture to the current image rect
        /// width at the video aspect ratio. For example, with a 913 width and 1920x1080 video, the
        /// height is about 513. A new texture is created on every prepare; the old one is released.
        /// </summary>
        private void ResizeVideoPlayer(VideoPlayer vp)
        {
            var ratio = vp.width / (float)vp.height;

            var rect = leftContentImage.GetComponent<RectTransform>();
            // The width is whatever the rect currently holds, so it follows the last layout or
            // ResizeImage call that applied.
            var width = rect.rect.size.x;
            var height = width / ratio;

            if (_videoTexture != null)
            {
                _videoTexture.Release();
                Object.Destroy(_videoTexture);
            }

            // Casting to int truncates, so a computed height of 513.5 gives a 513-pixel texture.
            var rt = _videoTexture = new RenderTexture((int)width, (int)height, GraphicsFormat.R8G8B8A8_UNorm, GraphicsFormat.D16_UNorm);
            vp.targetTexture = rt;

            leftContentImage.texture = rt;
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            vp.Play();
        }

        public virtual void Show(CheckUpRef checkUp, CaseMode caseMode, Action reopenGroupMenu = null)
        {
            // Resetting first also runs the previous reopen callback before the new one is stored.
            Hide();
            _reopenGroupMenu = reopenGroupMenu;
            _lastCaseMode = caseMode;

            _cachedCheckUps.Add(checkUp);

            root.SetActive(true);

            // A check-up with several children is shown as a table, one row per child.
            if (checkUp.Children.Count > 1)
            {
                ShowTable(checkUp).Forget();
                return;
            }

            // Enumerable.First throws on an empty list, so a single-child check-up must really
            // have a child.
            var trueOption = checkUp.Children.First();

            // For lab research this returns early, with only the root made active.
            if (trueOption.IsDescendantOf(ScenarioState.DiagnosticData.Status.LabResearchRootCheckUpIds, _dbRef))
                return;
            
            if (trueOption.IsDescendantOf(ScenarioState.DiagnosticData.Status.InstrumentalResearchRootCheckUpIds, _dbRef))
            {
                if (trueOption.MediaFile.IsSome(out var file))
                {
                    // The MIME type is lowercased and matched by substring, so "image/png" takes
                    // the image path and "video/mp4" the video path.
                    var mime = file.Mime.ToLower();

                    if (mime.Contains("image"))
                    {
                        ShowMedia(checkUp, caseMode, PrepareImage).Forget();
                        return;
                    }

                    if (mime.Contains("video"))
                    {
                        ShowMedia(checkUp, caseMode, PrepareVideo).Forget();
                        return;
                    }
                }
                // Any other MIME type, or no media file at all, falls through to the text view.
                ShowText(checkUp); // if no image or video come back as text
            }
        }

        public void ShowAgain(string checkUpId)
        {
            // Reuses the last case mode and passes no reopen callback, so Hide will not reopen the
            // group menu afterwards.
            if (_cachedCheckUps.All(x => x.Id != checkUpId))
                throw new Exception($"CheckUp with id {checkUpId} has not been shown yet");

            var checkUp = _cachedCheckUps.First(x => x.Id == checkUpId);
            Show(checkUp, _lastCaseMode, null);
        }

        protected void ShowText(CheckUpRef checkUp)
        {
            leftRoot.SetActive(true);
            leftTitleText.text = checkUp.Name;
            leftContentText.gameObject.SetActive(true);
            var trueOption = checkUp.Children.First();
            leftContentText.text = trueOption.Name;
            addToDhButton.gameObject.SetActive(true);
            // Records the first child as the selected answer.
            ScenarioState.DiagnosticData.SelectCheckUp(trueOption);
        }
        
        protected async UniTaskVoid ShowTable(CheckUpRef checkUp)
        {
            leftRoot.SetActive(true);
            leftTitleText.text = checkUp.Name;
            tableRoot.gameObject.SetActive(true);
            
            // The first three children of the table root are kept, and every earlier generated row
            // is destroyed.
            for (var i = tableRoot.childCount - 1; i >= 3; i--) // three static rows
                Object.Destroy(tableRoot.GetChild(i).gameObject);

            foreach (var childrenCheckUpRef in checkUp.Children)
            {
                string col2 = null;
                string col3 = null;
                var col4 = "";
                // Details are split on ';'. For example, "a;b;c" gives COL3 "a", COL2 "b" and COL4
                // "c", and a single value "x" fills both COL2 and COL3.
                var split = childrenCheckUpRef.Details.OrElse(string.Empty).Split(";");

                if (split is not { Length: > 0 }) 
                {
                    col2 = "?";
                    col3 = "?";
                }
                else
                {
                    // With four or more parts no case matches, so COL2 and COL3 get null text.
                    switch (split.Length)
                    {
                        case 1:
                            col3 = split[0];
                            col2 = split[0];
                            // If the row has its own child, that child's Details replace COL2 in
                            // every case.
                            if (childrenCheckUpRef.Children.Any())
                                col2 = childrenCheckUpRef.Children.First().Details.OrElse(string.Empty);
                            break;
                        case 2:
                            col3 = split[0];
                            col2 = split[1];
                            if (childrenCheckUpRef.Children.Any())
                                col2 = childrenCheckUpRef.Children.First().Details.OrElse(string.Empty);
                            break;
                        case 3:
                            col3 = split[0];
                            col2 = split[1];
                            col4 = split[2];
                            if (childrenCheckUpRef.Children.Any())
                                col2 = childrenCheckUpRef.Children.First().Details.OrElse(string.Empty);
                            break;
                    }
                }

                

                var row = Instantiate(tableRowPrefab, tableRoot, false);
                row.gameObject.SetActive(true);
                var col1 = row.GetComponentsInChildren<TextMeshProUGUI>();
                
                // The prefab must contain labels named COL1 to COL4, or First throws.
                col1.First(x => x.name == "COL1").text = childrenCheckUpRef.Name;
                col1.First(x => x.name == "COL2").text = col2;
                col1.First(x => x.name == "COL3").text = col3;
                col1.First(x => x.name == "COL4").text = col4;

                LayoutRebuilder.ForceRebuildLayoutImmediate(row.GetComponent<RectTransform>());
                LayoutRebuilder.ForceRebuildLayoutImmediate(tableRoot as RectTransform);
            }
            
            // The layout is rebuilt once more after one frame, once the new rows have been through
            // a frame.
            await UniTask.DelayFrame(1);
            LayoutRebuilder.ForceRebuildLayoutImmediate(tableRoot as RectTransform);
            addToDhButton.gameObject.SetActive(true);
            // Here the parent check-up itself is selected, not one of its children.
            ScenarioState.DiagnosticData.SelectCheckUp(checkUp);
        }

        protected async UniTaskVoid ShowMedia(CheckUpRef checkUp, CaseMode caseMode,
            Func<CheckUpRef, UniTask> load)
        {
            leftRoot.SetActive(true);
            leftTitleText.text = checkUp.Name;
            var trueOption = checkUp.Children.First();
            // The loader fills the image or starts preparing the video before the answer list is
            // built.
            await load(trueOption);
            leftContentImage.gameObject.SetActive(true);
            rightRoot.SetActive(true);
            rightTitleText.text = TextData.Get(422);

            var answers = caseMode == CaseMode.Preview ? checkUp.Children : _dbRef.CheckUpsRef.CheckUpsById[checkUp.Id].Children; // in case of preview the children will be trash
            // Each element gets a fresh Guid as its sort key, which gives a random order on every
            // Show.
            var orderedAnswers = answers.OrderBy(_ => Guid.NewGuid());  //reset answers order every time 

            foreach (var answer in orderedAnswers)
            {
                var button = Instantiate(toggleButtonPrefab, rightContent, false);
                // Each button is moved to index 0, so the prefab and the separator stay as the
                // last two children, which is what Hide relies on.
                button.transform.SetSiblingIndex(0);
                button.GetComponentInChildren<TextMeshProUGUI>().text = answer.Name;
                // The handler captures the full answer list, so choosing one answer can deselect
                // all the others.
                button.AssignAction(() => ToggleButtonAction(answers, answer));

                // An answer that was already chosen in the diagnostic data is shown as active.
                if (ScenarioState.DiagnosticData.ContainsCheckup(answer))
                    button.Activate(true);
            }

            zoomButton.gameObject.SetActive(true);
        }

        protected async UniTask PrepareImage(CheckUpRef trueOption)
        {
            if (!trueOption.MediaFile.IsSome(out var media))
                return;

            var texResult = await _mediaWarmupService.Get(media);
            // If loading fails, the error is logged and the image keeps no texture, so ResizeImage
            // leaves its size unchanged.
            if (texResult.IsErr(out var err, out var obj))
            {
                Debug.LogError($"[{nameof(ResearchPanelViewController)}] Failed to load local check up image file: {err}");
                return;
            }

            // The cast throws if the warmup service returns something that is not a Texture2D.
            leftContentImage.texture = (Texture2D)obj;
            ResizeImage(ImageWidthHalfScreen);
        }

        /// <summary>
        /// Returns immediately: Prepare runs in the background, and ResizeVideoPlayer creates the
        /// texture and starts playback later.
        /// </summary>
        protected UniTask PrepareVideo(CheckUpRef trueOption)
        {
            if (!trueOption.MediaFile.IsSome(out var media))
                return UniTask.CompletedTask;
            
            if (!media.Exists())
            {
                Debug.LogError($"[{nameof(ResearchPanelViewController)}] Video file not found: {media.LocalPath}");
                return UniTask.CompletedTask;
            }
            
            videoPlayer.url = media.LocalPath;
            // Hide cleared the texture, so this resize does nothing unless a texture was set in
            // the meantime.
            ResizeImage(ImageWidthHalfScreen);
            videoPlayer.Prepare();
            videoPlayerControlsAndPushers.ForEach(v => v.SetActive(true));
            return UniTask.CompletedTask;
        }

        protected virtual void ToggleButtonAction(List<CheckUpRef> answers, CheckUpRef answer)
        {
            // Deselecting every answer and then selecting one leaves exactly one answer of this
            // group chosen.
            foreach (var checkUp in answers)
                ScenarioState.DiagnosticData.DeselectCheckUp(checkUp);

            ScenarioState.DiagnosticData.SelectCheckUp(answer);
            Hide();
        }

        private void ResizeImage(float width)
        {
            var texture = leftContentImage.texture;

            if (texture == null)
                return;

            // For example, a 1000x500 texture at width 1880 gives a ratio of 2 and a height of
            // 940.
            var ratio = texture.width / (float)texture.height;
            var imageRect = leftContentImage.GetComponent<RectTransform>();
            var height = width / ratio;
            imageRect.sizeDelta = new Vector2(width, height);
        }

        public void Hide()
        {
            videoPlayer.Stop();
            root.SetActive(false);
            leftRoot.SetActive(false);
            rightRoot.SetActive(false); // on xtra case closing it while zoomed
            tableRoot.gameObject.SetActive(false);
            leftContentImage.gameObject.SetActive(false);
            leftContentImage.texture = null;
            leftContentText.gameObject.SetActive(false);
            leftTitleText.text = "";

            // Starting at childCount - 2 keeps the last two children and destroys every answer
            // button placed before them.
            for (var i = rightContent.childCount - 2; i >= 0; i--) // minus prefab and separator
                Object.Destroy(rightContent.GetChild(i).gameObject);

            videoPlayerControlsAndPushers.ForEach(v => v.SetActive(false));
            
            zoomButton.gameObject.SetActive(false);
            // Resets the zoom toggle so the next Show starts un-zoomed.
            zoomButton.Deactivate(true);
            addToDhButton.gameObject.SetActive(false);

            _reopenGroupMenu?.Invoke();
            _reopenGroupMenu = null;
        }

        public void Terminate()
        {
            // The state is cleared before Hide, so any later Show needs a fresh Initialize, since
            // its single-child paths read ScenarioState.
            ScenarioState = null;
            _cachedCheckUps.Clear();
            Hide();
        }
    }
}
