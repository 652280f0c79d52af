/*
 * Lets the record button be dragged up to 50 units above its starting y. Within Threshold of that
 * top it counts as locked, and OnLockRequest fires with the lock state on every drag step. Ending
 * a drag snaps the button to the top if locked, or back to the start otherwise.
 */
using System;

using UnityEngine;
using UnityEngine.EventSystems;

namespace Core.UI.ChatAi
{
	public class RecordButtonLocker : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		[SerializeField] private LockAnimation lockAnimation;
	
		private RectTransform _rectTransform;
		private float _defaultYPosition;

		private float MaxYPosition => _defaultYPosition + 50f;
		private float DistanceToMaxY => MaxYPosition - _rectTransform.anchoredPosition.y;

		private const float Threshold = 5f;
		private bool _dragging;
		private bool _disabledForSpecificSpeechRecognizer;

		public bool Locked { get; private set; }
		
		public bool interactable;
		private Vector2 _delta;

		public event Action<bool> OnLockRequest;

		private void Awake()
		{
			_rectTransform = GetComponent<RectTransform>();
			_defaultYPosition = _rectTransform.anchoredPosition.y;
			lockAnimation.SetActive(false);
		}

		private void OnDisable()
		{
			SetYPosition(_defaultYPosition);
			_dragging = false;
		}

		public void ResetPositionAndUnlock()
		{
			ResetPosition();
			SetLocked(false);
		}

		private void ResetPosition()
		{
			SetYPosition(_defaultYPosition);
			lockAnimation.SetActive(false);
		}
		
		private void SetLocked(bool locked)
		{
			Locked = locked;
			OnLockRequest?.Invoke(locked);
		}

		private void OnEnable()
		{
			var newRecognizerSide = PlayerPrefs.GetInt("SpeechRecognizer", -1);
			// Dragging is turned off when the stored value equals 2.
			_disabledForSpecificSpeechRecognizer = newRecognizerSide == 2;
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			if (!interactable)
				return;
			
			if (_disabledForSpecificSpeechRecognizer)
				return;
			
			_dragging = true;
			// Keeps the offset between button and pointer, so the button does not jump to the
			// pointer when the drag starts.
			_delta = _rectTransform.anchoredPosition - eventData.position;
		}
		
		public void OnDrag(PointerEventData eventData)
		{
			if (!_dragging)
				return;

			// For example, with a default y of 0 the range is 0 to 50. A lock needs y of 45 to 50,
			// and y of 0 to 5 hides the animation.
			var yPosition = Mathf.Clamp((eventData.position + _delta).y, _defaultYPosition, MaxYPosition);

			SetYPosition(yPosition);
			SetLocked(CheckLock());
			
			if (CheckUnlock())
			{
				lockAnimation.SetActive(false);
				return;
			}

			lockAnimation.SetActive(true);
			lockAnimation.UpdateHeight(DistanceToMaxY);
		}
		
		public void OnEndDrag(PointerEventData eventData)
		{
			_dragging = false;
			// Locked is not changed here and keeps its value from the last drag step.
			SetYPosition(CheckLock() ? MaxYPosition : _defaultYPosition);
			lockAnimation.SetActive(false);
		}

		private bool CheckLock()
		{
			var yPosition = _rectTransform.anchoredPosition.y;
			var lockMinY = MaxYPosition - Threshold;
			var lockMaxY = MaxYPosition;
			
			return yPosition >= lockMinY && yPosition <= lockMaxY;
		}

		private bool CheckUnlock()
		{
			var yPosition = _rectTransform.anchoredPosition.y;
			var unlockMinY = _defaultYPosition;
			var unlockMaxY = _defaultYPosition + Threshold;

			return yPosition >= unlockMinY && yPosition <= unlockMaxY;
		}

		private void SetYPosition(float yPosition)
		{
			_rectTransform.anchoredPosition = new Vector2(_rectTransform.anchoredPosition.x, yPosition);
		}
	}
}
