/*
 * Unity component on the record button that raises its pointer and drag callbacks as events and
 * offers the icon, visualizer, position and lock-animation setters the recording states use.
 * Height is read from anchoredPosition.y: the first read of DefaultYPosition fixes the resting
 * height, MaxYPosition sits 50 units above it, and SetYPosition passes the remaining distance to
 * the top on to the lock animation.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace Core.UI.ChatAi.AiChatInputButton
{
    public class AiChatInputRecordButtonViewController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public event Action<PointerEventData> OnPressed;
        public event Action<PointerEventData> OnReleased;
        
        public event Action<PointerEventData> OnStartDrag;
        public event Action<PointerEventData> OnDragging;
        public event Action<PointerEventData> OnFinishDrag;
        public RectTransform RectTransform 
        { 
            // Looked up on first use and cached for later calls.
            get => _rectTransform ?? (_rectTransform = GetComponent<RectTransform>()); 
        }
        /// <summary>
        /// Captured on first read and never refreshed; had the first read happened after the button
        /// moved, that moved height would become the default.
        /// </summary>
        public float DefaultYPosition => _defaultYPosition ?? (_defaultYPosition = RectTransform.anchoredPosition.y).Value;
        public float MaxYPosition => DefaultYPosition + 50f;
           
        [SerializeField] private GameObject startRecordIcon;
        [SerializeField] private GameObject stopRecordIcon;
        [SerializeField] private GameObject visualizer;
        [SerializeField] private LockAnimation lockAnimation;

        private RectTransform _rectTransform;
        private float? _defaultYPosition;
        /// <summary>
        /// Width of the bottom and top bands that the locking state checks; with a default of 100
        /// they are 100 to 105 and 145 to 150.
        /// </summary>
        public const float Threshold = 5;
        public void SetIcon(bool idle)
        {
            startRecordIcon.SetActive(idle);
            stopRecordIcon.SetActive(!idle);
        }

        public void SetVisualizerActive(bool active)
        {
            visualizer.SetActive(active);
        }

        public void SetYPosition(float yPosition)
        {
            RectTransform.anchoredPosition = new Vector2(RectTransform.anchoredPosition.x, yPosition);
            // Distance still left to the top: with a default of 100 and y at 120 the animation
            // gets 30, and at MaxYPosition it gets 0.
            var delta = MaxYPosition - RectTransform.anchoredPosition.y;
            lockAnimation.UpdateHeight(delta);
        }

        public void SetLockAnimationActive(bool active)
        {
            lockAnimation.SetActive(active);
        }
        
        public void SetActive(bool active)
        {
            // Toggles the parent object, so this component needs a parent transform and hides
            // together with anything else under that parent.
            gameObject.transform.parent.gameObject.SetActive(active);
        }

        #region Pointer event functions

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            OnPressed?.Invoke(eventData);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            OnReleased?.Invoke(eventData);
        }

        #endregion

        #region Drag event functions
        public void OnBeginDrag(PointerEventData eventData)
        {
            OnStartDrag?.Invoke(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            OnDragging?.Invoke(eventData);
        }
        
        public void OnEndDrag(PointerEventData eventData)
        {
            OnFinishDrag?.Invoke(eventData);
        }


        #endregion

        public void RemoveAllListeners()
        {
            // Setting each event to null drops every subscriber, including the forwarding lambdas
            // AiChatInputButtonView adds in Awake.
            OnPressed = null;
            OnReleased = null;
            OnStartDrag = null;
            OnDragging = null;
            OnFinishDrag = null;
        }
    }
}
