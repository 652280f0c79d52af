/*
 * Controls a report panel. When the panel is shown or hidden it places the panel and turns it
 * toward the camera through signals. It also switches the row list between a scaled and a
 * full-size layout, smoothly scrolls that list to a chosen row, blinks the repeat button, and
 * clears generated rows while keeping ones marked static. Two cancellation sources govern the
 * async blink and scroll loops: starting either one cancels its previous run, and OnDestroy
 * cancels both. ScrollTo and ScaleUi both expect the list's ScrollRect and RectTransform two
 * levels above rowContentRoot.
 */
using System;
using System.Threading;
using Core.Signals;
using Core.UI;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using ColorManager = Core.Skin.ColorManager;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace Core.ReportViewer
{
    public class ReportView : MonoBehaviour
    {
        [Header("Main controls")]
        public GameObject root;
        public GameObject rowContentRoot;
        public Transform rotationPivot;

        [Space(10f)] [Header("Buttons")]
        public Button     closeButton;
        public Button     repeatButton;
        public Button     generateHTMLButton;
        public ToggleButton aiDebriefingExpandReportToggleButton;

        [Space(10f)] [Header("Main inform texts")]
        public TextMeshProUGUI titleText;
        public TextMeshProUGUI headerText;
        public TextMeshProUGUI userName;
        public TextMeshProUGUI userScore;
        public TextMeshProUGUI vilatInfo;
        public TextMeshProUGUI scoreBottomText;

        [Space(10f)] [Header("Additional inform texts")]
        public TextMeshProUGUI scorePanelText_Pass;
        public TextMeshProUGUI scorePanelText_Fail;
        public TextMeshProUGUI scorePanelText_NotCompleted;
        public TextMeshProUGUI scorePanelText_NotInTime;
        public TextMeshProUGUI scorePanelText_ProgressBar;

        [Space(10f)] [Header("Images")]
        public Image scorePanelBackground;
        public Image mainBackground;
        public Image circleProgressBar;
        public Image circleSmall;
        
        [Space(10f)] [Header("Other")]
        private Color _repeatButtonColor;

        private CancellationTokenSource _repeatButtonBlinkCts;
        private CancellationTokenSource _scrollCts;

        private const float ScrollDuration = 0.3f;

        protected virtual void Awake()
        {
            // The button's starting color is cached so StopGlowingRepeatButton can restore it, and
            // Glow alternates back to it.
            _repeatButtonColor = ColorManager.GetNewColor(repeatButton.image.color);
        }

        /// <summary>
        /// When the app regains focus while the panel is shown, a signal asks for the cursor to be
        /// shown again.
        /// </summary>
        private void OnApplicationFocus(bool hasFocus)
        {
            if (!IsActive())
                return;

            if (hasFocus)
            {
                Supyrb.Signals.Get<ToggleCursorSignal>()
                    .Dispatch(true);
            }
        }

        /// <summary>
        /// The move and rotate signals are dispatched on both show and hide, using forward 1 and up
        /// 0.3 relative to the camera, with the rotation delayed 0.5. The RTL refresh runs last,
        /// after root has been toggled.
        /// </summary>
        public virtual void SetActivePanel(bool val)
        {
            Supyrb.Signals.Get<MoveObjectRelativeToCameraSignal>()
                .Dispatch(new MoveObjectRelativeToCameraSignal.Config()
                {
                    objectTransform = root.transform,
                    forward = 1f,
                    up = 0.3f,
                    right = 0f,

                    time = 0.1f
                });
  
            Supyrb.Signals.Get<RotateObjectToCameraSignal>()
                .Dispatch(new RotateObjectToCameraSignal.Config()
                {
                    objectTransform = rotationPivot,
                    time = 0,
                    delay = 0.5f
                });
            
            root.SetActive(val);

            Supyrb.Signals.Get<RtlRefreshTextSignal>().Dispatch(transform);
        }

        public bool IsActive()
        {
            return root.activeInHierarchy;
        }

        /// <summary>
        /// Stopping first leaves only one blink loop running and starts the loop from the cached
        /// color.
        /// </summary>
        public void StartGlowingRepeatButton()
        {
            StopGlowingRepeatButton();
            _repeatButtonBlinkCts = new CancellationTokenSource();
            Glow(Color.red, _repeatButtonColor, repeatButton.image, _repeatButtonBlinkCts.Token).Forget();
        }

        public void StopGlowingRepeatButton()
        {
            _repeatButtonBlinkCts?.Cancel();
            _repeatButtonBlinkCts?.Dispose();
            _repeatButtonBlinkCts                   = null;
            repeatButton.image.color = _repeatButtonColor;
        }

        public void SetupScoreColors()
        {
            scoreBottomText.color = Color.black;
            scorePanelBackground.color = Color.white;
            mainBackground.color = Color.white;
        }

        /// <summary>
        /// Each pass sets the image to color2 if it currently equals color, and to color otherwise,
        /// then waits 0.75 s. From any starting color the image therefore alternates color, color2,
        /// color and so on, until the token is cancelled or the image is null.
        /// </summary>
        private static async UniTask Glow(Color color, Color color2, Image image, CancellationToken token = default)
        {
            while (true)
            {
                if (token.IsCancellationRequested)
                    return;

                if (image is null)
                    return;

                var colorToSet = image.color == color
                    ? color2
                    : color;

                image.color = colorToSet;
                await UniTask.Delay(TimeSpan.FromSeconds(0.75f), cancellationToken: token);
            }
        }

        /// <summary>
        /// In debriefing mode the bottom score block is hidden, the row list shrinks to 0.7 scale,
        /// and the expand toggle is shown but reset to inactive. Outside debriefing the list is
        /// full size and the toggle is hidden.
        /// </summary>
        public void PrepareDebriefing(bool debriefing)
        {
            scoreBottomText.transform.parent.gameObject.SetActive(!debriefing);
            var shouldBeFreeScale = !debriefing;
            ScaleUi(shouldBeFreeScale);
            aiDebriefingExpandReportToggleButton.gameObject.SetActive(debriefing);
            aiDebriefingExpandReportToggleButton.Deactivate(true);
        }

        public void ScaleUi(bool fullscreen)
        {
            var row = rowContentRoot.transform.parent.parent.GetComponent<RectTransform>();
            if (fullscreen)
            {
                row.localScale = Vector3.one;

                row.anchorMin = Vector2.zero;
                row.anchorMax = Vector2.one;
            }
            else
            {
                // Scale 0.7 with anchors widened by 0.21428573 on each side keeps the visual size
                // equal to the parent. The anchored box spans 1 + 2 × 0.21428573 ≈ 1.4286 parent
                // widths, and 1.4286 × 0.7 ≈ 1.0, so the shrunk content gets about 43% more layout
                // room.
                row.localScale = Vector3.one * 0.7f;

                row.anchorMin = Vector2.one * -0.21428573f;
                row.anchorMax = Vector2.one + Vector2.one * 0.21428573f;
            }
            
            row.offsetMin = Vector2.zero;
            row.offsetMax = Vector2.zero;
        }

        public void ScrollTo(int index)
        {
            if (rowContentRoot.transform.childCount <= index)
            {
                Debug.Log($"[{nameof(ReportView)}] Failed to find {index} row");
                return;
            }
            
            var scrollView = rowContentRoot.transform.parent.parent.GetComponent<ScrollRect>();
            var row = rowContentRoot.transform.GetChild(index).GetComponent<RectTransform>();
    
            // Layout is forced so the corners read below match the current row sizes.
            Canvas.ForceUpdateCanvases();
    
            var content = scrollView.content;
            var viewport = scrollView.viewport;
    
            var contentCorners = new Vector3[4];
            var rowCorners = new Vector3[4];

            content.GetWorldCorners(contentCorners);
            row.GetWorldCorners(rowCorners);

            var contentTopYLocalToViewPort = viewport.InverseTransformPoint(contentCorners[1]);
            var rowTopYLocalToViewPort = viewport.InverseTransformPoint(rowCorners[1]);

            var height = content.rect.height;
            var viewportHeight = viewport.rect.height;
            var delta = contentTopYLocalToViewPort.y - rowTopYLocalToViewPort.y;
            // Corner 1 is the top-left, and delta is how far the row's top lies below the
            // content's top. Position 1 means scrolled to the top. For example, with content
            // height 1000, viewport 400 and delta 300, the target is 1 - 300/600 = 0.5. Rows near
            // the end give values below 0, which are clamped.
            var normalizedOnTarget = 1 - (delta / (height - viewportHeight));
            normalizedOnTarget = Mathf.Clamp01(normalizedOnTarget);

            // Cancelling the previous scroll stops its loop, so two animations never compete for
            // the position.
            _scrollCts?.Cancel();
            _scrollCts = new CancellationTokenSource();
            SmoothScrollTo(scrollView, normalizedOnTarget, _scrollCts.Token).Forget();
        }
        
        /// <summary>
        /// Eases from the current position to the target over ScrollDuration using SmoothStep. It
        /// uses unscaled time, so it still moves when Time.timeScale is 0, and the final assignment
        /// lands exactly on the target.
        /// </summary>
        private static async UniTask SmoothScrollTo(ScrollRect scrollRect, float targetPosition, CancellationToken token)
        {
            float start = scrollRect.verticalNormalizedPosition;
            var elapsed = 0f;

            while (elapsed < ScrollDuration)
            {
                token.ThrowIfCancellationRequested();
                elapsed += Time.unscaledDeltaTime;
                var t = Mathf.Clamp01(elapsed / ScrollDuration);
                scrollRect.verticalNormalizedPosition = Mathf.Lerp(start, targetPosition, Mathf.SmoothStep(0, 1, t));
                await UniTask.Yield(PlayerLoopTiming.Update, token);
            }

            scrollRect.verticalNormalizedPosition = targetPosition;
        }

        private void OnDestroy()
        {
            _repeatButtonBlinkCts?.Cancel();
            _scrollCts?.Cancel();
        }

        public void RemoveGeneratedContent()
        {
            // Object.Destroy is deferred to the end of the frame, so children keep their indexes
            // during the loop and every one is visited. Children whose name starts with "static",
            // in any letter case, are kept.
            for (var i = 0; i < rowContentRoot.transform.childCount; i++)
            {
                var element = rowContentRoot.transform.GetChild(i);
                if (ElementIsStatic(element)) continue;
                Object.Destroy(element.gameObject);
            }

            bool ElementIsStatic(Transform element)
            {
                return element.gameObject.name.ToLower().StartsWith("static");
            }
        }
    }
}
