using System;
using System.Collections.Generic;
using System.Linq;
using Core.UI;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CoreNonVr.RensaVo
{
    /// <summary>
    /// The lesson player's panel: playback buttons, the timeline with one marker per animated
    /// step, the heading of the current step, the four-answer question panel and the
    /// multiple-choice panel. Button presses go to the callbacks given in Init.
    /// </summary>
    public class DCourseView : MonoBehaviour
    {
        public GameObject root;
        public Button closeButton;
        public Button previousButton;
        public Button nextButton;
        public Button playPauseButton;
        public Button continueButton;
        public Button volumeButton;
        public Image playPauseImage;
        public Sprite playSprite;
        public Sprite pauseSprite;
        public Image volumeImage;
        public Sprite volumeOnSprite;
        public Sprite volumeOffSprite;
        public TextMeshProUGUI headingText;

        [Header("Timeline")]
        public TimelineSlider timelineSlider;
        public RectTransform segmentRoot;
        public Button segmentPrefab;

        [Header("Question")]
        public GameObject questionPanel;
        public List<Button> answerButtons = new List<Button>();

        [Header("Multiselect")]
        public GameObject multiselectPanel;
        public GameObject multiselectWarningPanel;
        public Button multiselectConfirmButton;
        public List<Toggle> checkboxes = new List<Toggle>();

        [HideInInspector] public bool isAnswered;
        [HideInInspector] public bool isCorrectAnswer;

        private DCourseController _controller;
        private readonly List<(int actionIndex, Button button)> _segments = new List<(int, Button)>();

        public void Init(DCourseController controller, Action onClose, Action onPrevious, Action onNext,
            Action onPlayPause, Action<float> onScroll, Action onSetTimeline, Action onVolume)
        {
            _controller = controller;
            closeButton.onClick.AddListener(() => onClose());
            previousButton.onClick.AddListener(() => onPrevious());
            nextButton.onClick.AddListener(() => onNext());
            // Continue goes on to the next step, which then starts from its beginning.
            continueButton.onClick.AddListener(() => onNext());
            playPauseButton.onClick.AddListener(() => onPlayPause());
            volumeButton.onClick.AddListener(() => onVolume());
            timelineSlider.onValueChanged.AddListener(value => onScroll(value));
            (timelineSlider.onPointerUp ??= new UnityEvent()).AddListener(() => onSetTimeline());
            SetActivePanel(false);
        }

        public void SetActivePanel(bool active)
        {
            root.SetActive(active);
        }

        /// <summary>
        /// Prepares the panel for a new lesson; the timeline runs to the end time of the last
        /// animated step.
        /// </summary>
        public void ResetView(LessonRuntimeData lastAnimatedAction)
        {
            timelineSlider.minValue = 0;
            timelineSlider.maxValue = lastAnimatedAction?.AnimationEndTime ?? 0;
            timelineSlider.SetValueWithoutNotify(0);
            headingText.text = string.Empty;
            isAnswered = false;
            isCorrectAnswer = false;
            ToggleContinueButton(false);
            ShowQuestionPanel(false);
            ToggleMultiselectPanel(false);
            SetPlaySprite(false);
        }

        /// <summary>
        /// One timeline marker per animated step (its action index and heading); a marker starts
        /// its step.
        /// </summary>
        public async UniTask SetValue(List<(int index, string heading)> segments)
        {
            foreach (var (_, button) in _segments)
            {
                Destroy(button.gameObject);
            }

            _segments.Clear();

            foreach (var (index, heading) in segments)
            {
                var button = Instantiate(segmentPrefab, segmentRoot);
                var label = button.GetComponentInChildren<TextMeshProUGUI>();
                if (label != null)
                {
                    label.text = heading;
                }

                button.onClick.AddListener(() => _controller.LaunchActionByIndex(index));
                _segments.Add((index, button));
            }

            // Lets the layout place the new markers before the lesson starts.
            await UniTask.Yield();
        }

        /// <summary>
        /// Marks the segment the given step belongs to: the last one that starts at or before it.
        /// </summary>
        public void SetSegment(int actionIndex)
        {
            var current = _segments.LastOrDefault(s => s.actionIndex <= actionIndex).button;
            foreach (var (_, button) in _segments)
            {
                button.interactable = button != current;
            }
        }

        public void SetScrollHintText(string text)
        {
            headingText.text = text;
        }

        public void SetPlaySprite(bool showPlay)
        {
            playPauseImage.sprite = showPlay ? playSprite : pauseSprite;
        }

        public void SetVolumeIcon(bool muted)
        {
            volumeImage.sprite = muted ? volumeOffSprite : volumeOnSprite;
        }

        public void ToggleContinueButton(bool active)
        {
            continueButton.gameObject.SetActive(active);
        }

        public void ShowQuestionPanel(bool active)
        {
            questionPanel.SetActive(active);
        }

        /// <summary>
        /// Fills the answer buttons in the given order; a press records whether that answer is
        /// the correct one and marks the question answered.
        /// </summary>
        public void SetAnswers(List<ButtonListAnswer> answers)
        {
            isAnswered = false;
            for (var i = 0; i < answerButtons.Count; i++)
            {
                var button = answerButtons[i];
                button.onClick.RemoveAllListeners();
                button.gameObject.SetActive(i < answers.Count);
                if (i >= answers.Count)
                {
                    continue;
                }

                var answer = answers[i];
                var label = button.GetComponentInChildren<TextMeshProUGUI>();
                if (label != null)
                {
                    label.text = answer.Answer;
                }

                button.onClick.AddListener(() =>
                {
                    isCorrectAnswer = answer.IsCorrect;
                    isAnswered = true;
                });
            }
        }

        /// <summary>
        /// Shows one checkbox per answer: the model's own toggle where the answer names one,
        /// otherwise a panel checkbox labelled with the answer. Confirming records the question
        /// as right only when exactly the correct answers are ticked, then calls onDone.
        /// </summary>
        public void SetupMultiselectPanel(string[] answerTexts, Toggle[] existingCheckboxes, bool hideWarningPanel,
            Action onDone, Dictionary<string, Toggle> existingToggleByName, LessonRuntimeData action)
        {
            var used = new Toggle[answerTexts.Length];
            for (var i = 0; i < checkboxes.Count; i++)
            {
                checkboxes[i].gameObject.SetActive(false);
            }

            for (var i = 0; i < answerTexts.Length; i++)
            {
                var toggle = existingCheckboxes[i];
                if (toggle == null && i < checkboxes.Count)
                {
                    toggle = checkboxes[i];
                    var label = toggle.GetComponentInChildren<TextMeshProUGUI>(true);
                    if (label != null)
                    {
                        label.text = answerTexts[i];
                    }
                }

                if (toggle == null)
                {
                    continue;
                }

                toggle.SetIsOnWithoutNotify(false);
                toggle.gameObject.SetActive(true);
                used[i] = toggle;
            }

            multiselectWarningPanel.SetActive(!hideWarningPanel);
            multiselectConfirmButton.onClick.RemoveAllListeners();
            multiselectConfirmButton.onClick.AddListener(() =>
            {
                var correct = true;
                for (var i = 0; i < answerTexts.Length; i++)
                {
                    var answer = action.Answers.FirstOrDefault(a => a.Answer == answerTexts[i]);
                    var ticked = used[i] != null && used[i].isOn;
                    correct &= ticked == (answer != null && answer.IsCorrect);
                }

                _controller.SetAnswer(action.Heading, correct);
                onDone?.Invoke();
            });
            ToggleMultiselectPanel(true);
        }

        public void ToggleMultiselectPanel(bool active)
        {
            multiselectPanel.SetActive(active);
        }
    }
}
