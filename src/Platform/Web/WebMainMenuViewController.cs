/*
 * Hosts main-menu popups that other code registers through a signal: each popup's transform moves
 * under one plant target and its show/hide callback is stored by id. A show request activates the
 * root, switches every popup off, then switches the requested one on, hides the header's parent
 * and raises that popup's priority.
 */
using System;
using Core.Common;
using Core.MainMenu;
using Core.Signals;
using Supyrb;
using UnityEngine;
using UnityEngine.Events;

namespace Platform.Web
{
	public class WebMainMenuViewController : MonoBehaviour
	{
		/// <summary>
		/// Keyed by popup id; each callback takes true to show its popup and false to hide it.
		/// </summary>
		private readonly MainMenuViewComponentRegistry<MainMenuPopupId, UnityAction<bool>> _popups = new();

		[SerializeField]
		private GameObject root;

		[SerializeField] public Transform componentPlantTarget;

		[SerializeField]
		private Transform headerContainer;

		MainMenuAddPopupSignal _mainMenuAddPopupSignal;
		MainMenuShowPopupSignal _mainMenuShowPopupSignal;

		bool _visible;

		const int DefaultDisplaySortingOrder = 5;

		/// <summary>
		/// Incremented before each successful show, so the third popup shown gets priority 3 and
		/// outranks the two before it.
		/// </summary>
		int _totalViewPriority;

		private void Awake()
		{
			Signals.Get(out _mainMenuAddPopupSignal);
			_mainMenuAddPopupSignal.AddListener(AddPopup);
			Signals.Get(out _mainMenuShowPopupSignal);
			_mainMenuShowPopupSignal.AddListener(ShowPopup);
		}

		void OnDestroy()
		{
			_mainMenuAddPopupSignal?.RemoveListener(AddPopup);
			_mainMenuShowPopupSignal?.RemoveListener(ShowPopup);
		}

		void AddPopup(MainMenuAddPopupSignal.Config c)
		{
			// A repeated id is ignored: its transform stays where it is and the first callback is
			// kept.
			if (_popups.Contains(c.popupId))
			{
				return;
			}

			InterceptComponent(c.trans);
			_popups.Add(c.popupId, c.call);
		}

		void ShowPopup(MainMenuPopupId popupId)
		{
			ToggleVisibility(true);

			DisableAll();

			if (_popups.TryGetComponent(popupId, out var call))
			{
				ToggleHeaderContainer(false);

				call.Invoke(true);
				_popups.SetViewPriority(popupId, ++_totalViewPriority);

				Signals.Get<ToggleCursorSignal>().Dispatch(true);
				return;
			}

			// With an unknown id the root stays active with every popup hidden, and only this
			// error marks the failure.
			Debug.LogError($"[MainMenuView] Failed to show popup: {popupId}, falling back...");
		}

		void InterceptComponent(Transform t)
		{
			var parent = t.parent;
			parent.TryGetComponent<Canvas>(out var popupCanvas);
			// Read before reparenting: if t is the parent's only child, moving it leaves the
			// canvas object empty, so that object is destroyed below.
			bool removeSourceCanvas = parent.childCount == 1;
			t.SetParent(componentPlantTarget, false);
			((RectTransform)t).anchoredPosition = Vector2.zero;

			if (!removeSourceCanvas || popupCanvas == null)
			{
				return;
			}

			Destroy(popupCanvas.gameObject);
		}

		private void ToggleVisibility(bool willBeVisible)
		{
			AdjustSortingOrder(DefaultDisplaySortingOrder);
			_visible = willBeVisible;
			root.SetActive(_visible);
			SessionData.Set(SessionData.Key.MainMenuOpen, _visible);

			if (_visible)
			{
				Signals.Get<ToggleCursorSignal>().Dispatch(true);
				return;
			}

			DisableAll();
		}

		void DisableAll() =>
			_popups.ForEach(callback =>
			{
				callback.Invoke(false);
			});

		void AdjustSortingOrder(int sortingOrder)
		{
			if (!root.TryGetComponent<Canvas>(out var canvas))
			{
				return;
			}

			canvas.sortingOrder = sortingOrder;
		}

		private void ToggleHeaderContainer(bool enable)
		{
			headerContainer.parent.gameObject.SetActive(enable);
		}
	}
}
