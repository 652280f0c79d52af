/*
 * Shows a hint inside a content rect and, when its elements are taller than 65 units, scrolls them
 * up after a delay. SetText cleans the text, resets the content position and starts
 * FindTotalHeightAndMove, which measures the elements after layout and starts MoveScrollFromTo.
 * _moveScrollRoutine holds the one movement coroutine that may run at a time. A drag reported by
 * ScrollHintDragger stops any movement, and with the magnet enabled FixedUpdate pulls the content
 * to _closestPositionY once each drag ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Core.UI
{
    public class ScrollHintController : MonoBehaviour
    {
        [SerializeField] private RectTransform _contentT;
        [SerializeField] private ScrollHintDragger _scrollHintDragger;
        [SerializeField] private List<GameObject> _elements;
        [SerializeField] private float _speedOfScrolling;
        [SerializeField] private bool isDraggingScroll;
        /// <summary>
        /// True once a magnet movement has started; only Drag clears it, so FixedUpdate starts the
        /// magnet once per release rather than on every tick.
        /// </summary>
        [SerializeField] private bool _isMagnetActive;
        [SerializeField] private float _closestPositionY;
        [SerializeField] private bool _enableMagnet;
        [SerializeField] private VerticalLayoutGroup _verticalLayout;
        [HideInInspector] public bool IsActivePanel;
        
        public Action<string> OnTextSet;
        [HideInInspector] public string LastHint;

        private Vector2 _defaultAnchPos;
        private Coroutine _findTotalHeightRoutine;
        private Coroutine _moveScrollRoutine;
        private ScrollHintView _view;

        void Awake()
        {
            _view = GetComponent<ScrollHintView>();
             _scrollHintDragger.OnDragStarted += Drag;
            _scrollHintDragger.OnDragEnded += () => { isDraggingScroll = false; };
            // Starting position that SetText restores before each new hint.
            _defaultAnchPos = _contentT.anchoredPosition;
        }


        private void FixedUpdate()
        {
            // Starts the magnet once after each drag ends, and once on the first tick if no drag
            // has happened yet.
            if (_enableMagnet && gameObject.activeSelf && !isDraggingScroll && !_isMagnetActive)
            {
                ActivateScrollMagnite();
            }
        }
        
        private void CheckAndChangeTopVerticalLayoutSettings(float totalHeight)
        {
            // Totals below 36 set the top padding to 18 and any larger total sets 0; for example
            // 30 gives 18 and 50 gives 0.
            var padding = _verticalLayout.padding;
            switch (totalHeight)
            {
                case < 36:
                    padding.top = 18;
                    break;
                case < 70:
                    padding.top = 0;
                    break;
                default:
                    padding.top = 0;
                    break;
            }
        }
        
        public void SetActivePanel(bool val)
        {
            IsActivePanel = val;
            _view?.SetActive(val);
        }

        public void SetText(string text)
        {
            if (_view == null)
            {
                _view = GetComponent<ScrollHintView>();
            }
                
            // Repeating the same non-empty text does nothing; null or empty text is always handled
            // again.
            if (LastHint == text && !string.IsNullOrEmpty(LastHint))
            {
                return;
            }
            
            IsActivePanel = true;

            LastHint = text;
            // Null hides the view and returns before the content is reset or any running movement
            // is stopped.
            if (text == null)
            {
                _view.SetActive(false);
                return;
            }

            _view.SetActive(true);
            if (_moveScrollRoutine != null)
            {
                StopCoroutine(_moveScrollRoutine);
                _moveScrollRoutine = null;
            }
            _contentT.anchoredPosition = _defaultAnchPos;

            // The cleaned text, without surrounding whitespace, line breaks or plus signs, is what
            // the view shows and what OnTextSet receives.
            text = text.Trim().Replace("\r", "").Replace("\n", "").Replace("+", "");
            _view.SetText(text);
            
            if (IsActivePanel)
            {
                if (_findTotalHeightRoutine != null)
                {
                    StopCoroutine(_findTotalHeightRoutine);
                }

                // Coroutines cannot start on an inactive object, so a hint set while hidden is
                // shown without the delayed scroll.
                if (gameObject.activeInHierarchy)
                {
                    _findTotalHeightRoutine = StartCoroutine(FindTotalHeightAndMove(4f));
                }
            }

            OnTextSet?.Invoke(text);
        }

        #region HintScroll

        private IEnumerator FindTotalHeightAndMove(float time = 4f)
        {
            // Waiting for the end of the frame lets layout size the elements for the new text
            // before they are measured.
            yield return new WaitForEndOfFrame();
            
            float totalHeight = 0;
            foreach (var capsule in _elements)
            {
                var rt = capsule.GetComponent<RectTransform>();
                totalHeight += rt.sizeDelta.y;
            }

            // Example: elements summing to 100 give 35, so the content scrolls from 0 to 35; a
            // total of 65 or less leaves it in place.
            var scrollLvl = totalHeight - (65);
            
            CheckAndChangeTopVerticalLayoutSettings(totalHeight);

            if (scrollLvl > 0)
            {
                if (_moveScrollRoutine != null)
                {
                    StopCoroutine(_moveScrollRoutine);
                }

                // The move always starts from 0 and first waits time seconds of unscaled time.
                _moveScrollRoutine = StartCoroutine(MoveScrollFromTo(_contentT, new Vector3(0, 0, 0), new Vector3(0, scrollLvl, 0), _speedOfScrolling, time));
            }
           
        }

        private void ActivateScrollMagnite()
        {
            // Set before starting, so the next FixedUpdate does not start a second magnet.
            _isMagnetActive = true;

            if (_moveScrollRoutine != null)
            {
                StopCoroutine(_moveScrollRoutine);
            }

            // Moves at 2 units per fixed step with no delay, starting from the current y.
            _moveScrollRoutine = StartCoroutine(MoveScrollFromTo(_contentT, new Vector3(0, _contentT.anchoredPosition.y, 0), new Vector3(0, _closestPositionY, 0), 2, 0));
        }
        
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
        /// Steps y by speed on each fixed update until it passes b.y, then snaps to b.y; for
        /// example, 0 to 35 at speed 10 goes 10, 20, 30, 40 and ends at 35. The sign comes from a
        /// and b, so speed must be above zero for the loop to end.
        /// </summary>
        private IEnumerator MoveScrollFromTo(RectTransform objectToMove, Vector3 a, Vector3 b, float speed,
            float timeBeforeMove = 0)
        {
            if (timeBeforeMove > 0)
            {
                yield return new WaitForSecondsRealtime(timeBeforeMove);
            }

            var reverse = false;
            if (a.y > b.y) // двигаемся вниз, значит легче обозвать движение как анти-спид
            {
                speed *= -1;
                reverse = true;
            }

            // Continues while y is below the target going up, or above it going down.
            while (a.y < b.y && !reverse || a.y > b.y & reverse)
            {
                a = new Vector3(0, a.y + speed, 0);
                objectToMove.anchoredPosition = a;
                yield return new WaitForFixedUpdate();
            }

            a = new Vector3(0, b.y, 0);
            objectToMove.anchoredPosition = a;
            // A null handle tells the other methods that no movement is running.
            _moveScrollRoutine = null;
        }

        #endregion
    }
}
