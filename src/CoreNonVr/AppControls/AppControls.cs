/*
 * Drives a UI panel of app controls: it starts hidden and is shown once the
 * application-initialized signal fires, while a separate signal shows or hides the
 * new-ticket-reply indicator. The feedback button dispatches a helpdesk signal, and the help
 * button opens a per-language manual URL from injected title data. Signal listeners added in Awake
 * are removed in OnDestroy.
 */
using Core.Common;
using Core.PF.TitleData;
using Core.Signals;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CoreNonVr.AppControls
{
	public class AppControls : MonoBehaviour, IAppControls
	{
		[SerializeField]
		private GameObject panel;

		[SerializeField]
		protected Button feedback;
		[SerializeField]
		protected GameObject newTicketReplyIndicator;
		[SerializeField]
		protected Button help;

		[Inject]
		private PlayfabTitleData _titleData;

		[Inject]
		private Language _language;

		private ApplicationInitializedSignal _applicationInitializedSignal;
		private ToggleNewTicketReplyIndicatorSignal _toggleNewTicketReplyIndicatorSignal;

		protected void Awake()
		{
			OnToggleNewTicketReplyIndicator(false);

			Supyrb.Signals.Get(out _applicationInitializedSignal);
			_applicationInitializedSignal.AddListener(Show);

			Supyrb.Signals.Get(out _toggleNewTicketReplyIndicatorSignal);
			_toggleNewTicketReplyIndicatorSignal.AddListener(OnToggleNewTicketReplyIndicator);

			feedback.onClick.AddListener(() => Supyrb.Signals.Get<ExternalOpenHelpdeskSignal>().Dispatch());
			help.onClick.AddListener(
				() =>
				{
					// Help does nothing when no URL map is loaded or the current language code has
					// no entry.
					if (_titleData.ManualUrlsByLanguage is not { } b) return;
					if (!b.TryGetValue(_language.CurrentLanguage.LanguageCode, out var uri)) return;
					Application.OpenURL(uri);
				}
			);

			SetVisible(visible: false);
		}

		private void OnToggleNewTicketReplyIndicator(bool activate)
		{
			newTicketReplyIndicator.SetActive(activate);
		}

		private void Show()
		{
			SetVisible(visible: true);
		}

		public void SetVisible(bool visible)
		{
			panel.SetActive(visible);
		}

		protected void OnDestroy()
		{
			// The null checks skip removal for any signal field that was never assigned.
			_applicationInitializedSignal?.RemoveListener(Show);
			_toggleNewTicketReplyIndicatorSignal?.RemoveListener(OnToggleNewTicketReplyIndicator);
		}
	}
}
