/*
 * Runs one flash-card session screen: a question counter, a running timer, shuffled answer
 * toggles, question text split into text blocks and media buttons, a media overlay for images and
 * video, and the answer buttons that change with the answer state. The owner wires callbacks once
 * through Init, then calls Show, SetupQuestion for each question, SetupReveal after the user
 * confirms, and Hide at the end. Answer toggles report back through OnAnswerToggle, which sets
 * _answerState; the sure and not-sure buttons read that state when clicked. _timerCts and
 * _mediaLoadCts cancel the async timer and the image load when they are replaced or hidden.
 */
using Core.Books;
using Core.Books.V2.Source;
using Core.Common;
using Cysharp.Threading.Tasks;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.UI;
using UnityEngine.Video;

namespace CoreNonVr.FlashCards.Internal
{
    public class SessionView : MonoBehaviour
    {
        /// <summary>
        /// Which answer buttons are visible: NotSelected shows only "don't know", Selected shows
        /// the confirm pair, Answered shows only continue, and Lock disables all of them without
        /// changing what is visible.
        /// </summary>
        enum SessionButtonsState
        {
            NotSelected,
            Selected,
            Answered,
            Lock
        }

        /// <summary>
        /// SelectedCorrect is what the sure and not-sure callbacks receive as true; both other
        /// values give false.
        /// </summary>
        enum AnswerState
        {
            NotSelected,
            Selected,
            SelectedCorrect
        }

        [Header("Session elements")]
        [SerializeField] private GameObject panelRoot = null;
        [SerializeField] private Button finishButton = null;
        [SerializeField] private TextMeshProUGUI questionCounterTmp = null;
        [SerializeField] private TextMeshProUGUI timerTmp = null;
        [SerializeField] private ToggleGroup answersToggleGroup = null;
        [SerializeField] private Transform questionContentRoot = null;
        [SerializeField] private DynamicHeightTextPanel textContentPrefab = null;
        [SerializeField] private Button openMediaContentButtonPrefab = null;
        [SerializeField] private AudioMediaContentButton audioMediaContentButtonPrefab = null;
        [SerializeField] private ScrollRect answersScrollRect = null;
        [SerializeField] private Transform answersContent = null;
        [SerializeField] private FlashCardsAnswer answerPrefab = null;
        [SerializeField] private Button dontKnowButton = null;
        [SerializeField] private Button continueButton = null;
        [SerializeField] private GameObject confirmButtonsContainer = null;
        [SerializeField] private Button sureButton = null;
        [SerializeField] private Button notSureButton = null;

        [Header("Media Panel")]
        [SerializeField] private GameObject mediaPanelRoot = null;
        [SerializeField] private Button closeMediaPanelButton = null;

        [Header("Media Panel/Image")]
        [SerializeField] private GameObject mediaImageContentRoot = null;
        [SerializeField] private RawImage mediaImageRawImage = null;

        [Header("Media Panel/Video")]
        [SerializeField] private GameObject mediaVideoContentRoot = null;
        [SerializeField] private VideoPlayer mediaVideoPlayer = null;
        [SerializeField] private RawImage mediaVideoRawImage = null;
        /// <summary>
        /// Render texture made by ResizeVideoPlayer to fit each prepared video; this view releases
        /// and destroys it before making the next one.
        /// </summary>
        private RenderTexture _videoTexture;
        [SerializeField] private Button mediaVideoPlayButton = null;
        [SerializeField] private Button mediaVideoPauseButton = null;
        [SerializeField] private Button mediaVideoRewindBackButton = null;
        [SerializeField] private Button mediaVideoRewindForwardButton = null;
        
        [SerializeField] private RectTransform mediaVideoPlayedTimeRect = null;

        /// <summary>
        /// Controls the running TimerTicker; ManageTimer replaces it so that only one ticker writes
        /// to timerTmp.
        /// </summary>
        private CancellationTokenSource _timerCts = null;
        /// <summary>
        /// Cancels an image load still in progress when the panel is closed or other media is
        /// opened.
        /// </summary>
        private CancellationTokenSource _mediaLoadCts = null;

        /// <summary>
        /// 1-based number of the question on screen; Show sets it to 0 so that the first
        /// SetupQuestion shows 1.
        /// </summary>
        private int _currentQuestionIndex = 0;
        private AnswerState _answerState = AnswerState.NotSelected;

        /// <summary>
        /// Call once: each call adds the listeners again, so a second call would fire every
        /// callback twice per click.
        /// </summary>
        public void Init(
            Action onFinishButton,
            Action nextQuestion,
            Action onDontKnowSelected,
            Action<bool> onNotSureSelected,
            Action<bool> onSureSelected)
        {
            closeMediaPanelButton.onClick.AddListener(HideMedia);
            finishButton.onClick.AddListener(onFinishButton.Invoke);
            dontKnowButton.onClick.AddListener(onDontKnowSelected.Invoke);
            // The lambda reads _answerState at click time, not when Init runs, so it passes
            // whether the currently selected answer is correct.
            notSureButton.onClick.AddListener(() => onNotSureSelected.Invoke(_answerState == AnswerState.SelectedCorrect));
            sureButton.onClick.AddListener(() => onSureSelected.Invoke(_answerState == AnswerState.SelectedCorrect));
            continueButton.onClick.AddListener(nextQuestion.Invoke);

            mediaVideoPlayButton.onClick.AddListener(() => PlayPauseVideo(true));
            mediaVideoPauseButton.onClick.AddListener(() => PlayPauseVideo(false));
            mediaVideoRewindBackButton.onClick.AddListener(() => RewindVideo(-10).Forget());
            mediaVideoRewindForwardButton.onClick.AddListener(() => RewindVideo(10).Forget());
            // Video size is known only after preparation, so the render texture is made on
            // prepareCompleted rather than in ShowMedia.
            mediaVideoPlayer.prepareCompleted += ResizeVideoPlayer;
        }

        /// <summary>
        /// Keeps the raw image's current height and sets its width from the video's aspect ratio,
        /// then renders into a texture of that size. Example: a 1920x1080 video in a 540-high rect
        /// gives width 960 and a 960x540 texture.
        /// </summary>
        private void ResizeVideoPlayer(VideoPlayer vp)
        {
            var videoRatio = (float)vp.width / vp.height;
            var rawImageRect = mediaVideoRawImage.GetComponent<RectTransform>();

            var newRawImageHeight = rawImageRect.rect.size.y;
            var newRawImageWidth = newRawImageHeight * videoRatio;
            // The previous texture is released and destroyed before it is replaced, so opening
            // several videos does not leave unused render textures behind.
            if (_videoTexture != null)
            {
                _videoTexture.Release();
                Destroy(_videoTexture);
            }

            var renderTexture = _videoTexture = new RenderTexture((int)newRawImageWidth, (int)newRawImageHeight, GraphicsFormat.R8G8B8A8_UNorm, GraphicsFormat.D16_UNorm);
            
            vp.targetTexture = renderTexture;
            mediaVideoRawImage.texture = renderTexture;
            
            rawImageRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newRawImageWidth);
        }

        public void Show()
        {
            ManageTimer(true);
            panelRoot.SetActive(true);
            _currentQuestionIndex = 0;
        }

        public void Hide()
        {
            PauseAllAudioMediaContents();
            HideMedia();
            ManageTimer(false);
            panelRoot.SetActive(false);
        }

        /// <summary>
        /// Always stops any running ticker first, so a restart counts again from 00:00; with
        /// running false it only stops.
        /// </summary>
        private void ManageTimer(bool running)
        {
            _timerCts?.Cancel();
            _timerCts?.Dispose();
            _timerCts = null;

            if (!running)
            {
                return;
            }

            _timerCts = new CancellationTokenSource();
            TimerTicker(_timerCts.Token).Forget();
        }

        /// <summary>
        /// Counts whole seconds from zero and writes total minutes and seconds, for example 125 s
        /// as "02:05" and 3725 s as "62:05", since minutes are not wrapped into hours. The delay
        /// takes the token, so cancelling ends the wait and the loop.
        /// </summary>
        private async UniTaskVoid TimerTicker(CancellationToken cancellationToken)
        {
            var seconds = 0;
            do
            {
                var time = TimeSpan.FromSeconds(seconds);

                timerTmp.text = string.Format("{0:D2}:{1:D2}", (int)time.TotalMinutes, time.Seconds);
                
                await UniTask.Delay(TimeSpan.FromSeconds(1), cancellationToken: cancellationToken);

                seconds++;
            } while (!cancellationToken.IsCancellationRequested);
        }

        /// <summary>
        /// Clears the previous question's answers and content, builds the new ones and resets the
        /// buttons to NotSelected. The counter shows index over index plus remaining minus one:
        /// with index 2 and 4 remaining it shows "2/5".
        /// </summary>
        public void SetupQuestion(FlashCardsQuestion flashCardsQuestion, int notAnsweredQuestionsCount)
        {
            PauseAllAudioMediaContents();

            _currentQuestionIndex++;
            
            questionCounterTmp.text = $"{_currentQuestionIndex}/{_currentQuestionIndex + notAnsweredQuestionsCount - 1}";

            // Children are destroyed from the last index down; Destroy is deferred to the end of
            // the frame, so the new items are added alongside the old ones until then.
            for (var i = answersContent.childCount - 1; i >= 0; i--)
            {
                Destroy(answersContent.GetChild(i).gameObject);
            }

            for (var i = questionContentRoot.childCount - 1; i >= 0; i--)
            {
                Destroy(questionContentRoot.GetChild(i).gameObject);
            }

            // Ordering by a fresh Guid per answer shuffles the answers on every call.
            foreach (var (s, isCorrect) in flashCardsQuestion.Answers.Select(a => (a.Text, a.IsCorrect)).ToList().OrderBy(_ => Guid.NewGuid()))
            {
                var answer = Instantiate(answerPrefab, answersContent);
                answer.Init(s,
                    answersToggleGroup,
                    isCorrect,
                    OnAnswerToggle,
                    ShowMedia,
                    PauseAllAudioMediaContents).Forget();
            }

            // Text parts become height-adjusting text panels; audio gets an inline player; image
            // and video get a button that opens the media overlay.
            var contents = ExtractContent(flashCardsQuestion.QuestionText);
            foreach (var content in contents)
            {
                switch (content)
                {
                    case Text text:
                        Instantiate(textContentPrefab, questionContentRoot).SetTextAsync(text.Value).Forget();
                        break;

                    case Media media:
                        switch (media.MediaType)
                        {
                            case Media.Type.Audio:
                                var mediaPath = UnixPath.Combine(DirectoryPath.FlashCardsMedia, media.FileName);
                                Instantiate(audioMediaContentButtonPrefab, questionContentRoot)
                                    .Init(mediaPath, PauseAllAudioMediaContents);
                                break;

                            default:
                                var buttonInstance = Instantiate(openMediaContentButtonPrefab, questionContentRoot);
                                buttonInstance.onClick.AddListener(() => ShowMedia(media).Forget());

                                var buttonText = buttonInstance.GetComponentInChildren<TextMeshProUGUI>();
                                // The button label comes from TextData with one id for images and
                                // another for video.
                                buttonText.text = TextData.Get(media.MediaType == Media.Type.Image ? 585 : 586);

                                break;
                        }
                        break;
                }
            }

            // Resets the selection so a sure or not-sure click before a new selection does not
            // carry the previous question's correctness.
            _answerState = AnswerState.NotSelected;
            SetSessionButtonState(SessionButtonsState.NotSelected);
        }

        /// <summary>
        /// Cancels any pending image load, stops video, clears the url and all textures, then hides
        /// the overlay; the render texture in _videoTexture is kept until the next resize.
        /// </summary>
        private void HideMedia()
        {
            _mediaLoadCts?.Cancel();

            if (mediaVideoPlayer.isPlaying)
            {
                mediaVideoPlayer.Stop();
            }

            mediaVideoPlayer.url = null;
            mediaVideoPlayer.targetTexture = null;
            mediaVideoRawImage.texture = null;
            mediaImageRawImage.texture = null;

            mediaPanelRoot.SetActive(false);
        }

        /// <summary>
        /// Searches the whole scene, not only this panel, so inline audio in answers and in the
        /// question is paused alike.
        /// </summary>
        private static void PauseAllAudioMediaContents()
        {
            FindObjectsByType<AudioMediaContentButton>(FindObjectsSortMode.None).ForEach(b => b.Pause());
        }

        /// <summary>
        /// Hides both content roots first so only the requested media shows, and replaces
        /// _mediaLoadCts so a newer request cancels an older image load.
        /// </summary>
        async private UniTask ShowMedia(Media media)
        {
            PauseAllAudioMediaContents();

            mediaImageContentRoot.SetActive(false);
            mediaVideoContentRoot.SetActive(false);
            mediaPanelRoot.SetActive(true);

            _mediaLoadCts?.Cancel();
            _mediaLoadCts = new CancellationTokenSource();

            var mediaPath = UnixPath.Combine(DirectoryPath.FlashCardsMedia, media.FileName);
            switch (media.MediaType)
            {
                case Media.Type.Video:
                    mediaVideoPlayer.url = mediaPath;
                    // Prepare runs asynchronously; ResizeVideoPlayer sets the target texture when
                    // prepareCompleted fires, and Play is requested straight away.
                    mediaVideoPlayer.Prepare();
                    mediaVideoContentRoot.SetActive(true);
                    PlayPauseVideo(true);
                    break;

                case Media.Type.Image:
                    {
                        var loadResult = await new DefaultMediaLoader().LoadTexture2D(mediaPath, _mediaLoadCts.Token);

                        // On a load error the error is logged and the overlay stays open with
                        // neither content root active.
                        if (loadResult.IsErr(out var _error, out var texture))
                        {
                            Debug.LogError(_error);
                            break;
                        }

                        // Fits the image root to the image's aspect at its current height: a
                        // 800x400 image in a 300-high root gives width 600.
                        var aspectRatio = (float)texture.width / texture.height;
                        mediaImageRawImage.texture = texture;
                        mediaImageContentRoot.SetActive(true);
                        var rawImageRect = mediaImageContentRoot.GetComponent<RectTransform>();
                        var newRectTransformWidth = rawImageRect.rect.height * aspectRatio;
                        rawImageRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newRectTransformWidth);
                        break;
                    }
            }
        }

        /// <summary>
        /// Splits question text into Text and Media parts in their original order. Null or empty
        /// input gives an empty list.
        /// </summary>
        public static List<IContent> ExtractContent(string raw)
        {
            var content = new List<IContent>();

            if (raw.IsNullOrEmpty())
            {
                return content;
            }

            //images are markdown so it should be ![media_type](media_path)
            // regex is created so it can only modify data (!...) - opposed to (...)

            var splits = Regex.Split(raw, @"(!\[[^\]]+\]\([^)]+\))");

            // Because the split pattern is a capture group, Regex.Split keeps each media token in
            // the result: "See ![image](a.png) now" gives "See ", "![image](a.png)" and " now",
            // which become Text, Media and Text. Empty pieces appear when a token is at either end
            // or two are adjacent, and are skipped.
            foreach (var str in splits)
            {
                if (string.IsNullOrEmpty(str))
                    continue;

                var match = Regex.Match(str, @"!\[([^\]]+)\]\(([^)]+)\)");
                if (match.Success)
                {
                    // Only the labels image, audio and video are accepted; any other label throws,
                    // so one unknown tag stops the whole question text from being parsed.
                    var mediaType = match.Groups[1].Value switch
                    {
                        "image" => Media.Type.Image,
                        "audio" => Media.Type.Audio,
                        "video" => Media.Type.Video,
                        _ => throw new ArgumentOutOfRangeException()
                    };

                    var filePath = match.Groups[2].Value;
                    content.Add(new Media(filePath, mediaType));
                }
                else
                {
                    content.Add(new Text(str));
                }
            }

            return content;
        }

        /// <summary>
        /// Lock only turns interaction off, so the buttons visible before the reveal stay on screen
        /// but cannot be used. Every other state hides all three groups first and then shows
        /// exactly one.
        /// </summary>
        private void SetSessionButtonState(SessionButtonsState buttonsState)
        {
            var active = buttonsState != SessionButtonsState.Lock;
            dontKnowButton.interactable = active;
            notSureButton.interactable = active;
            sureButton.interactable = active;
            continueButton.interactable = active;

            if (active)
            {
                // reset state
                dontKnowButton.gameObject.SetActive(false);
                confirmButtonsContainer.SetActive(false);
                continueButton.gameObject.SetActive(false);
            }

            switch (buttonsState)
            {
                case SessionButtonsState.NotSelected:
                    dontKnowButton.gameObject.SetActive(true);
                    break;

                case SessionButtonsState.Selected:
                    confirmButtonsContainer.SetActive(true);
                    break;

                case SessionButtonsState.Answered:
                    continueButton.gameObject.SetActive(true);
                    break;

                case SessionButtonsState.Lock:
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(buttonsState), buttonsState, null);
            }
        }

        /// <summary>
        /// Called by each answer toggle: deselecting returns to NotSelected, selecting records
        /// whether that answer is correct and shows the confirm buttons.
        /// </summary>
        private void OnAnswerToggle(bool active, bool correct)
        {
            if (!active)
            {
                _answerState = AnswerState.NotSelected;
                SetSessionButtonState(SessionButtonsState.NotSelected);
                return;
            }

            _answerState = correct ? AnswerState.SelectedCorrect : AnswerState.Selected;
            SetSessionButtonState(SessionButtonsState.Selected);
        }

        /// <summary>
        /// Locks all buttons and answers, highlights a wrongly chosen answer and then the correct
        /// one, one second each. When showExplanation is false the buttons stay locked, so the
        /// caller has to move on itself.
        /// </summary>
        public async UniTask SetupReveal(FlashCardsQuestion flashCardsQuestion, bool showExplanation)
        {
            SetSessionButtonState(SessionButtonsState.Lock);
            
            var selected = (FlashCardsAnswer) null;
            var correct = (FlashCardsAnswer) null;

            for (var i = 0; i < answersContent.childCount; i++)
            {
                var answerPb = answersContent.GetChild(i).GetComponent<FlashCardsAnswer>();
                answerPb.Lock();

                if (answerPb.Correct)
                {
                    correct = answerPb;
                }

                // Only a wrong active answer is recorded; when the correct answer was chosen,
                // selected stays null and only the correct one is highlighted. With several
                // correct answers, the last one found is used.
                if (!answerPb.Correct && answerPb.Active)
                {
                    selected = answerPb;
                }
            }

            if (selected != null)
            {
                selected.Highlight();
                await UniTask.Delay(TimeSpan.FromSeconds(1));
            }

            correct.Highlight();
            await UniTask.Delay(TimeSpan.FromSeconds(1));

            if (showExplanation)
            {
                await correct.ShowExplanation(flashCardsQuestion.Explanation);
                await ScrollToCorrectAnswer();
                SetSessionButtonState(SessionButtonsState.Answered);
            }
        }

        /// <summary>
        /// Scrolls the answers list so the correct answer is near the top, easing in and out at
        /// 1000 units per second. Example: going from 0 to 500 takes 0.5 s.
        /// </summary>
        private async UniTask ScrollToCorrectAnswer()
        {
            // Heights are read after a 0.1 s delay, after the explanation has been shown.
            await UniTask.Delay(TimeSpan.FromSeconds(0.1));

            var targetY = 0f;

            for (var i = 0; i < answersContent.childCount; i++)
            {
                var answerPb = answersContent.GetChild(i).GetComponent<FlashCardsAnswer>();

                if (answerPb.Correct)
                    break;

                // Sums the heights of every answer above the correct one plus 20 each; the target
                // is then clamped to the scrollable range, content height minus viewport height
                // and never below zero.
                targetY += answerPb.GetComponent<RectTransform>().rect.height + 20f;
            }

            var answersContentRect = answersContent.GetComponent<RectTransform>();
            var contentHeight = answersContentRect.rect.height;
            var viewportHeight = answersScrollRect.GetComponent<RectTransform>().rect.height;
            var maxScrollY = Mathf.Max(0f, contentHeight - viewportHeight);
                    
            targetY = Mathf.Clamp(targetY, 0f, maxScrollY);

            var startY = answersContentRect.anchoredPosition.y;
            var duration = Mathf.Abs(targetY - startY) / 1000f;
            var time = 0f;
            var easeInOutCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

            while (time < duration)
            {
                time += Time.deltaTime;
                var t = time / duration;
                var smoothT = easeInOutCurve.Evaluate(t);

                var newY = Mathf.Lerp(startY, targetY, smoothT);
                // Stops early once the next position reaches the target; the assignment after the
                // loop always places the content at the target exactly.
                if (newY >= targetY)
                    break;

                answersContentRect.anchoredPosition = new Vector2(0, newY);
                await UniTask.Yield();
            }

            answersContentRect.anchoredPosition = new Vector2(0, targetY);
        }

        /// <summary>
        /// Shows the opposite control of the action taken: playing shows pause and pausing shows
        /// play.
        /// </summary>
        private void PlayPauseVideo(bool play)
        {
            if (play)
            {
                mediaVideoPlayer.Play();
            }
            else
            {
                mediaVideoPlayer.Pause();
            }

            mediaVideoPlayButton.gameObject.SetActive(!play);
            mediaVideoPauseButton.gameObject.SetActive(play);
        }

        /// <summary>
        /// Jumps by the given seconds from the current time and updates the timeline bar 10 frames
        /// later rather than at once.
        /// </summary>
        private async UniTaskVoid RewindVideo(float seconds)
        {
            var targetTime = (float)mediaVideoPlayer.time + seconds;

            SetVideoTime(targetTime);
            await UniTask.DelayFrame(10);

            SetVideoTimeline();
        }

        /// <summary>
        /// Keeps the seek inside the clip: below zero goes to 0 and past the end goes to half a
        /// second before the end. Example: a 60 s clip at 55 s rewound forward 10 gives 65, which
        /// becomes 59.5.
        /// </summary>
        private void SetVideoTime(float target)
        {
            if (target >= 0f && target <= mediaVideoPlayer.length)
            {
                mediaVideoPlayer.time = target;
                return;
            }

            if (target < 0f)
            {
                mediaVideoPlayer.time = 0;
                return;
            }

            mediaVideoPlayer.time = mediaVideoPlayer.length - 0.5f;
        }
        
        /// <summary>
        /// Sets the played bar's right anchor to the played fraction: 30 s of a 120 s clip gives
        /// 0.25.
        /// </summary>
        private void SetVideoTimeline()
        {
            var rectPercentTarget = (float)mediaVideoPlayer.time / (float)mediaVideoPlayer.length;
            mediaVideoPlayedTimeRect.anchorMax = new Vector2(rectPercentTarget, 1.0f);
        }

        /// <summary>
        /// The timeline moves only while a video plays; a paused video's bar is updated only by a
        /// seek.
        /// </summary>
        void Update()
        {
            if (!mediaVideoPlayer.isPlaying)
            {
                return;
            }
            
            SetVideoTimeline();
        }
    }
}
