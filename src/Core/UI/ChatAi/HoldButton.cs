/*
 * Press-and-hold button that swaps sprites, shows hideOnRelease while held, and raises OnHold and
 * OnRelease. It also listens to its RecordButtonLocker, so a drag into the lock zone keeps the
 * hold alive after the finger lifts.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

#nullable enable
namespace Core.UI.ChatAi
{
	public class HoldButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		[SerializeField] private Sprite idleSprite;
		[SerializeField] private Sprite pressedSprite;
		[SerializeField] private Image image;
		[SerializeField] private GameObject hideOnRelease;
		[SerializeField] public RecordButtonLocker recordButtonLocker;

		public bool Locked => recordButtonLocker.Locked;
		public bool Pressed { get; private set; }
		private bool Interactable { get; set; } = true;

		public event Action? OnHold;
		public event Action? OnRelease;
		
		private void Awake()
		{
			recordButtonLocker.OnLockRequest += LockRequestHandler;
			recordButtonLocker.interactable = true;
			hideOnRelease.SetActive(false);
		}

		public void SetInteractable(bool interactable)
		{
			Interactable = interactable;
			recordButtonLocker.interactable = interactable;
			image.sprite = interactable ? idleSprite : pressedSprite;
		}

		private void LockRequestHandler(bool locked)
		{
			// While locked, OnPointerUp returns early, so the hold continues. The next pointer
			// down sees Locked and force-releases.
			Interactable = !locked;
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			if (Locked)
			{
				// This release path runs before the Pressed and Interactable checks.
				ForceRelease();
				
				return;
			}

			if (Pressed)
				return;

			if (!Interactable)
				return;

			Pressed = true;
			image.sprite = pressedSprite;
			hideOnRelease.SetActive(true);
			OnHold?.Invoke();
		}
		
		public void OnPointerUp(PointerEventData eventData)
		{
			if (!Pressed)
				return;
			
			if (!Interactable)
				return;
			
			ForceRelease();
		}

		/// <summary>
		/// Raises OnRelease even when the button was not pressed.
		/// </summary>
		public void ForceRelease()
		{
			Pressed = false;
			image.sprite = idleSprite;
			hideOnRelease.SetActive(false);
			
			OnRelease?.Invoke();
		}
		
		public void SetActive(bool active)
		{
			transform.parent.gameObject.SetActive(active);
		}

		private void OnDestroy()
		{
			recordButtonLocker.OnLockRequest -= LockRequestHandler;
		}
	}
}
