/*
 * Shows a hint text in a panel and, once layout has settled, scrolls long text upward so the
 * reader sees all of it. SetText cleans the text, prepends a speaker prefix, shows the view and
 * starts FindTotalHeightAndMove. That routine measures the listed elements at end of frame, waits,
 * then hands a scroll to MoveScrollFromTo. A user drag reported by MessageHintScrollDragger stops
 * the running scroll. With the magnet enabled, FixedUpdate then pulls the content back to the top.
 * Only one scroll coroutine runs at a time: every starter stops the one held in _moveScrollRoutine
 * first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core.Books;
using Core.Common;
using Core.SpeechKit;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Core.UI.MessageHint
{
    public class MessageHintController : MonoBehaviour
    {
        [SerializeField] private RectTransform _contentT;

        [SerializeField]
        private MessageHintScrollDragger _messageHintScrollDragger;

        /// <summary>
        /// Children whose RectTransform heights are summed to find how far the content overflows.
        /// </summary>
        [SerializeField] private List<GameObject> _elements;
        [SerializeField] private bool isDraggingScroll;
        [SerializeField] private bool _isMagnetActive;
        [SerializeField] private bool _enableMagnet;

        [SerializeField] private VerticalLayoutGroup _verticalLayout;

        /// <summary>
        /// Distance added to the content's y on each physics step while scrolling, not a per-second
        /// rate.
        /// </summary>
        [SerializeField] private float _speedOfScrolling;

        [Inject] private Speaker _speaker;

        protected MessageHintView View;

        public bool IsActive { get; private set; }

        /// <summary>
        /// Position the content is reset to whenever a new text arrives.
        /// </summary>
        private Vector2 _defaultAnchPos;

        private Coroutine _coroutine;

        private Coroutine _moveScrollRoutine;
        private Coroutine _findTotalHeightRoutine;

        private string _lastHintText;

        /// <summary>
        /// Registers the skip button and the drag callbacks, and captures the starting content
        /// position before anything scrolls.
        /// </summary>
        protected void Awake()
        {
            View = GetComponent<MessageHintView>();
            View.skipButton.onClick.AddListener(SkipCurrentAction);
            _messageHintScrollDragger.OnDragStarted += Drag;
            _messageHintScrollDragger.OnDragEnded += () => { isDraggingScroll = false; };

            _defaultAnchPos = _contentT.anchoredPosition;
        }

        void FixedUpdate()
        {
            // Without the magnet, or while the object is hidden, the content keeps whatever
            // position it has.
            if (!_enableMagnet || !gameObject.activeSelf)
            {
                return;
            }

            // _isMagnetActive is cleared only by Drag, so after a drag ends the magnet starts one
            // scroll back to y = 0 and does not restart it on every step.
            if (!isDraggingScroll && !_isMagnetActive)
            {
                ActivateScrollMagnite();
            }
        }

        /// <summary>
        /// A total height under 36 gets a top padding of 18, and anything taller gets 0.
        /// </summary>
        private void CheckAndChangeTopVerticalLayoutSettings(float totalHeight)
        {
            RectOffset rectOffset = _verticalLayout.padding;
            if (totalHeight < 36)
            {
                rectOffset.top = 18;
            }
            else if (totalHeight < 70)
            {
                rectOffset.top = 0;
            }
            else
            {
                rectOffset.top = 0;
            }
        }

        public void SetActivePanel(bool val)
        {
            IsActive = val;
            View.SetActive(val);
        }

        public Transform GetRoot()
        {
            return View.panel.transform;
        }

        public void SetText(string text, CharacterType speakerType)
        {
            // Repeating the same non-empty text is ignored, so an in-progress scroll is not
            // restarted.
            if (_lastHintText == text &&
                Extensions.IsCorrect(_lastHintText))
            {
                return;
            }

            // _lastHintText stores the text before any trimming or prefixing, and that raw form is
            // what later calls compare against.
            text ??= string.Empty;
            _lastHintText = text;

            _contentT.anchoredPosition = _defaultAnchPos;
            // Empty or invalid text hides the view but leaves IsActive unchanged.
            if (!Extensions.IsCorrect(text))
            {
                View.SetActive(false);
                return;
            }

            // Carriage returns and every '+' character are removed.
            text = text.Trim().Replace("\r", "").Replace(@"+", "");

            if (Extensions.IsCorrect(text) && speakerType != CharacterType.None)
            {
                // Only these three speaker types get a prefix, looked up by id. If the lookup
                // returns an empty value, the text is shown without one.
                var prefix = speakerType switch
                {
                    CharacterType.Mamma => TextData.Get(481),
                    CharacterType.Sister => TextData.Get(482),
                    CharacterType.Child => TextData.Get(483),
                    _ => string.Empty,
                };

                if (Extensions.IsCorrect(prefix))
                {
                    text = prefix + ": " + text;
                }
            }

            View.SetText(text);
            View.SetActive(true);
            // Both the pending measurement and any running scroll belong to the old text, so they
            // are stopped before the new text is measured.
            if (_findTotalHeightRoutine != null) StopCoroutine(_findTotalHeightRoutine);
            if (_moveScrollRoutine != null) StopCoroutine(_moveScrollRoutine);
            // Unity cannot start a coroutine on an inactive object, so a hidden controller shows
            // the text without scrolling.
            if (gameObject.activeInHierarchy)
            {
                _findTotalHeightRoutine = StartCoroutine(FindTotalHeightAndMove());
            }
        }

        /// <summary>
        /// Same as the other overload, except that the scroll waits for the audio duration in
        /// seconds instead of the default 4 s.
        /// </summary>
        public void SetText(string text, CharacterType speakerType, TimeSpan audioDuration)
        {
            if (_lastHintText == text &&
                Extensions.IsCorrect(_lastHintText))
            {
                return;
            }

            text ??= string.Empty;
            _lastHintText = text;

            _contentT.anchoredPosition = _defaultAnchPos;
            if (!Extensions.IsCorrect(text))
            {
                View.SetActive(false);
                return;
            }

            text = text.Trim().Replace("\r", "").Replace(@"+", "");

            if (Extensions.IsCorrect(text) && speakerType != CharacterType.None)
            {
                var prefix = speakerType switch
                {
                    CharacterType.Mamma => TextData.Get(481),
                    CharacterType.Sister => TextData.Get(482),
                    CharacterType.Child => TextData.Get(483),
                    _ => string.Empty,
                };

                if (Extensions.IsCorrect(prefix))
                {
                    text = prefix + ": " + text;
                }
            }

            View.SetText(text);
            View.SetActive(true);
            if (_findTotalHeightRoutine != null) StopCoroutine(_findTotalHeightRoutine);
            if (_moveScrollRoutine != null) StopCoroutine(_moveScrollRoutine);
            if (gameObject.activeInHierarchy)
            {
                _findTotalHeightRoutine = StartCoroutine(FindTotalHeightAndMove((float) audioDuration.TotalSeconds));
            }
        }

        /// <summary>
        /// Passing empty text hides the view and stores an empty last text, so the same hint sent
        /// again will show.
        /// </summary>
        public void SkipCurrentAction()
        {
            _speaker?.StopSpeaking();
            SetText(string.Empty, CharacterType.None);
            SetActivePanel(false);
        }

        /// <summary>
        /// Replaces every listener on the skip button, including the SkipCurrentAction registered
        /// in Awake. It fetches the view itself so it can run before Awake.
        /// </summary>
        public void SetSkipButtonAction(Action action)
        {
            View = GetComponent<MessageHintView>();
            if (View == null) return;
            View.skipButton.onClick.RemoveAllListeners();
            View.skipButton.onClick.AddListener(action.Invoke);
        }

        public void ResetPanelStatus()
        {
            View.SetActive(false);
            View.SetText(string.Empty);
            // Setting this to null lets the next SetText show the same text again.
            _lastHintText = null;
            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }

            StopAllCoroutines();
        }

        /// <summary>
        /// Waiting for end of frame lets the layout resize the elements before their heights are
        /// read. For example, a total of 120 gives moveTo = 55, so after `time` seconds the content
        /// scrolls from 0 up to 55. Any total of 65 or less gives no scroll.
        /// </summary>
        private IEnumerator FindTotalHeightAndMove(float time = 4f)
        {
            yield return new WaitForEndOfFrame();

            var totalHeight = 0f;
            foreach (var g in _elements)
            {
                var rt = g.GetComponent<RectTransform>();
                totalHeight += rt.sizeDelta.y;
            }

            var moveTo = totalHeight - 65f;

            CheckAndChangeTopVerticalLayoutSettings(totalHeight);

            if (moveTo <= 0f) yield break;

            if (_moveScrollRoutine != null)
            {
                StopCoroutine(_moveScrollRoutine);
            }

            _moveScrollRoutine = StartCoroutine(MoveScrollFromTo(_contentT, new Vector3(0, 0, 0),
                new Vector3(0, moveTo, 0), _speedOfScrolling, time));
        }

        private void ActivateScrollMagnite()
        {
            _isMagnetActive = true;
            if (_moveScrollRoutine != null)
            {
                StopCoroutine(_moveScrollRoutine);
            }

            // Scrolls from the current y back to 0 with no delay.
            _moveScrollRoutine = StartCoroutine(MoveScrollFromTo(_contentT,
                new Vector3(0, _contentT.anchoredPosition.y, 0), new Vector3(0, 0, 0), _speedOfScrolling));
        }

        /// <summary>
        /// Stops any scroll, so the code does not fight the user's finger, and re-arms the magnet
        /// for when the drag ends.
        /// </summary>
        private void Drag()
        {
            isDraggingScroll = true;
            _isMagnetActive = false;

            if (_moveScrollRoutine != null)
            {
                StopCoroutine(_moveScrollRoutine);
                _moveScrollRoutine = null;
            }
        }

        /// <summary>
        /// Steps y by `speed` once per physics step, then snaps exactly to b. For example, from 0
        /// to 10 at speed 3, y goes 3, 6, 9, 12 and is then set to 10. If a is above b, speed is
        /// negated and the loop runs downward.
        /// </summary>
        private IEnumerator MoveScrollFromTo(RectTransform objectToMove, Vector3 a, Vector3 b, float speed,
            float timeBeforeMove = 0f)
        {
            if (timeBeforeMove > 0f)
            {
                yield return new WaitForSecondsRealtime(timeBeforeMove);
            }

            var reverse = false;
            if (a.y > b.y)
            {
                speed *= -1;
                reverse = true;
            }

            while (a.y < b.y && reverse == false || a.y > b.y && reverse)
            {
                a = new Vector3(0, a.y + speed, 0);
                objectToMove.anchoredPosition = a;
                yield return new WaitForFixedUpdate();
            }

            a = new Vector3(0, b.y, 0);
            objectToMove.anchoredPosition = a;

            // Clearing the handle tells the other methods that no scroll is running.
            _moveScrollRoutine = null;
        }
    }
}
