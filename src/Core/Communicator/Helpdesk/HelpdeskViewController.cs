/*
 * Runs the helpdesk popup around a DataSyncManager, which reports ticket updates and player-id
 * changes, switching between the loading, ticket-list, new-ticket and single-ticket views. Each
 * ticket update waits for TextData to be ready, refreshes whichever view is showing, updates the
 * unread indicator and may raise a warning about unread replies. A screenshot path and runtime
 * info stored by OpenExternal are attached to the next ticket or message sent and then cleared.
 * Showing the popup through ToggleRoot also clears them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Api.Helpdesk;
using Core.Books;
using Core.Common;
using Core.PF;
using Core.PF.TitleData;
using Core.Signals;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Zenject;

namespace Core.Communicator.Helpdesk
{
using Signals = Supyrb.Signals;

public class HelpdeskViewController : MonoBehaviour
{
	[Inject]
	private PlayfabService _playfabService;
	[Inject]
	private PlayfabTitleData _titleData;

	[SerializeField]
	private GameObject root;
	[SerializeField]
	private AllTicketsView allTicketsView;
	[SerializeField]
	private NewTicketView newTicketView;
	[SerializeField]
	private HelpdeskInitLoadingView helpdeskInitLoadingView;
	[SerializeField]
	private TicketView ticketView;
	[SerializeField]
	private Core.Helpdesk.Helpdesk.BigImagePreview bigImagePreview;

	[SerializeField]
	private Sprite warningSprite;
	
	/// <summary>
	/// Open tickets as (label, id) pairs, with labels like "#12 | subject" built by Convert; the
	/// list is rebuilt from the merged tickets on every read.
	/// </summary>
	public List<(string, int)> GetOpenedTicketInfos => Convert(_dataSyncManager.MergedTickets
																.Where(t => !t.Closed)
																.ToList())
															.Select(tdi => (tdi.Info, tdi.Id))
															.ToList();


	private DataSyncManager _dataSyncManager;
	private CancellationTokenSource _waitTranslationCts;
	private bool _ticketsLoaded;

	/// <summary>
	/// Sorting order that OpenExternal requests when the main menu is hidden.
	/// </summary>
	private const int TopSortingOrderIndex = 2000;

	private Opt<string> _localScreenshotPath = Opt<string>.None();
	private Opt<Dictionary<string, string>> _runtimeInfo = Opt<Dictionary<string, string>>.None();
	/// <summary>
	/// ExitHelpdesk restores this visibility; ToggleRoot sets it true on show, and OpenExternal
	/// overwrites it with the main-menu state it found.
	/// </summary>
	private bool _mainMenuWasVisibleBeforeShowingHelpdesk;

	private void Awake()
	{
		allTicketsView.Init(AllTicketsViewTicketSelected, AllTicketsViewNewTicket, ExitHelpdesk);
		newTicketView.Init(NewTicketViewSend, NewTicketViewBackButtonPressed, bigImagePreview);
		ticketView.Init(TicketViewBackButtonPressed, TicketViewMessageSent, bigImagePreview);
		
		helpdeskInitLoadingView.Init(HelpdeskInitLoginViewNewTicket, ExitHelpdesk);
		helpdeskInitLoadingView.Show();
		
		// The views are initialized before this point because the manager's callbacks drive them.
		_dataSyncManager = new DataSyncManager(_playfabService, _titleData, OnTicketsUpdated, OnPlayfabIdChanged);
	}

	private void Start()
	{
		// Registers the root with the main menu as the Help popup; the menu shows and hides it
		// through ToggleRoot.
		Signals.Get<MainMenuAddPopupSignal>().Dispatch(new MainMenuAddPopupSignal.Config(MainMenuPopupId.Help, ToggleRoot, root.transform));
	}

	private void OnPlayfabIdChanged()
	{
		// Cancels any pending update so the previous player's tickets are not shown, and returns
		// to the loading panel until new tickets arrive.
		_waitTranslationCts?.Cancel();
		allTicketsView.Hide();
		newTicketView.Hide();
		ticketView.Hide();
		helpdeskInitLoadingView.Show();
	}

	private void OnTicketsUpdated(List<TicketDto> tickets)
	{
		// Only the newest update is applied: an update arriving before TextData is ready cancels
		// the earlier wait.
		_waitTranslationCts?.Cancel();
		_waitTranslationCts = new CancellationTokenSource();

		OnTicketsUpdatedAsync(tickets, _waitTranslationCts.Token).Forget();
	}

	private async UniTask OnTicketsUpdatedAsync(List<TicketDto> tickets, CancellationToken token)
	{
		await UniTask.WaitUntil(() => TextData.IsReady, cancellationToken: token);

		// Lets the back buttons choose the list over the loading panel from now on.
		_ticketsLoaded = true;

		// If the new-ticket form is open, no branch matches and the form stays as it is.
		if (helpdeskInitLoadingView.Visible)
		{
			helpdeskInitLoadingView.Hide();
			allTicketsView.Show(tickets);
		}
		else if (allTicketsView.Visible)
		{
			allTicketsView.Show(tickets);
		}
		else if (ticketView.Visible)
		{
			// The open ticket is refreshed by id; if it is no longer in the list, the detail view
			// closes and the list is shown instead.
			var ticket = tickets.FirstOrDefault(t => t.Id == ticketView.CurrentTicket.Id);
			if (ticket != null)
			{
				ticketView.UpdateTicket(ticket);
			}
			else
			{
				ticketView.Hide();
				allTicketsView.Show(tickets);
			}
		}

		SetUnreadIndicator(tickets);
		await NotifyAboutUnreadMessage(tickets, token);
	}
	
	private static void SetUnreadIndicator(List<TicketDto> tickets)
	{
		bool anyUnreadTickets = UnreadTicketsCache.GetUnreadTickets(tickets).Any();
		Signals.Get<ToggleNewTicketReplyIndicatorSignal>().Dispatch(anyUnreadTickets);
	}

	private async UniTask NotifyAboutUnreadMessage(List<TicketDto> tickets, CancellationToken cancellationToken)
	{
		if (UnreadTicketsCache.ShouldNotify(tickets) == false)
		{
			return;
		}

		// Polls each frame until no warning, popup or running selector session is on screen; the
		// token ends this wait when a newer update or a player change arrives.
		await UniTask.WaitUntil(NotificationWarningCanBeShown, cancellationToken: cancellationToken);

		// No warning is shown if the helpdesk is already open by then.
		if (root.activeInHierarchy)
		{
			return;
		}
		
		Signals.Get<ShowWarningSignal>().Dispatch(new Warning2Config(
			new WarningTextConfig(TextData.Get(767)),
			warningSprite,
			new Color(0,0,0, 1),
			TextData.Get(768),
			new WarningButtonConfig(TextData.Get(5), () =>
			{
				Signals.Get<MainMenuShowPopupSignal>().Dispatch(MainMenuPopupId.Help);
				// Both buttons dismiss the notification for this ticket list, and this one also
				// opens the Help popup.
				UnreadTicketsCache.DismissNotification(tickets);
			}),
			new WarningButtonConfig(TextData.Get(6), () =>
			{
				UnreadTicketsCache.DismissNotification(tickets);
			})));
	}
	
	private static bool NotificationWarningCanBeShown()
	{
		bool anyWarningVisible = SessionData.Get<bool>(SessionData.Key.WarningVisible);
		if (anyWarningVisible)
		{
			return false;
		}
		
		// Defaults to true, so an unset key blocks the warning.
		bool popupVisible = SessionData.Get<bool>(SessionData.Key.PopupVisible, true);
		if (popupVisible)
		{
			return false;
		}

		if (ISelectorController.LastActiveController?.IsRunning() ?? false)
		{
			return false;
		}

		return true;
	}

	private void AllTicketsViewTicketSelected(int ticketId)
	{
		var tickets = _dataSyncManager.MergedTickets;
		var ticket = tickets.FirstOrDefault(t => t.Id == ticketId);

		if (ticket == null)
		{
			return;
		}

		allTicketsView.Hide();
		// The stored screenshot is offered as an attachment in the detail view, and the indicator
		// is recomputed from the merged tickets.
		ticketView.Show(ticket, _localScreenshotPath);

		SetUnreadIndicator(tickets);
	}

	private void HelpdeskInitLoginViewNewTicket()
	{
		helpdeskInitLoadingView.Hide();
		newTicketView.Show(_localScreenshotPath);
	}

	private void AllTicketsViewNewTicket()
	{
		allTicketsView.Hide();
		newTicketView.Show(_localScreenshotPath);
	}

	private void ExitHelpdesk()
	{
		Signals.Get<MainMenuShowModuleSignal>().Dispatch(MainMenuModuleId.Selector);
		Signals.Get<MainMenuToggleVisibilitySignal>().Dispatch(_mainMenuWasVisibleBeforeShowingHelpdesk);
	}

	private void NewTicketViewSend(string subject, string message, Opt<string> attachmentLocalPath)
	{
		_dataSyncManager.AddTicket(subject, message, attachmentLocalPath, _runtimeInfo);
		NewTicketViewBackButtonPressed();

		// Attachment state is used for one send only, so a screenshot does not carry over to a
		// later ticket.
		_localScreenshotPath = Opt<string>.None();
		_runtimeInfo = Opt<Dictionary<string, string>>.None();
	}

	private void NewTicketViewBackButtonPressed()
	{
		newTicketView.Hide();
		
		if (_ticketsLoaded)
		{
			allTicketsView.Show(_dataSyncManager.MergedTickets);
		}
		else
		{
			helpdeskInitLoadingView.Show();
		}
	}

	public static List<TicketDisplayInfo> Convert(List<TicketDto> tickets)
	{
		return tickets.Select(t =>
		{
			var info = $"#{t.Id} | {t.Subject}";
			var lastOpenedLocalTime = t.UpdatedAtLocalTime;
			// One status text for closed tickets, another when the last message came from the
			// user, a third otherwise; it is then prefixed with the local update time.
			var unreadSuffix = t.Closed ? TextData.Get(762) : t.Messages.Last().FromUser ? TextData.Get(760) : TextData.Get(761);
			unreadSuffix = $"{lastOpenedLocalTime} | {unreadSuffix}";
			return new TicketDisplayInfo(t.Id, info, unreadSuffix, t.Closed);
		})
		.ToList();
	}

	private void TicketViewBackButtonPressed()
	{
		ticketView.Hide();
		allTicketsView.Show(_dataSyncManager.MergedTickets);
	}

	private void TicketViewMessageSent(int ticketId, string message, Opt<string> attachmentLocalPath)
	{
		_dataSyncManager.AddMessage(ticketId, message, attachmentLocalPath, _runtimeInfo);
		_localScreenshotPath = Opt<string>.None();
		_runtimeInfo = Opt<Dictionary<string, string>>.None();
	}

	private void ToggleRoot(bool visible)
	{
		root.SetActive(visible);

		// Hiding leaves the stored state alone; showing clears the attachment state.
		if (visible == false)
		{
			return;
		}

		_mainMenuWasVisibleBeforeShowingHelpdesk = true;
		
		_localScreenshotPath = Opt<string>.None();
		_runtimeInfo = Opt<Dictionary<string, string>>.None();
	}

	private void LeaveSubmenu()
	{
		// Nothing to do at a top-level view. Otherwise every view is closed, then the list is
		// shown, or the loading panel if tickets have not loaded yet.
		if (helpdeskInitLoadingView.Visible || allTicketsView.Visible)
		{
			return;
		}

		ticketView.Hide();
		newTicketView.Hide();
		allTicketsView.Hide();
		helpdeskInitLoadingView.Hide();

		if (_ticketsLoaded)
		{
			allTicketsView.Show(_dataSyncManager.MergedTickets);
		}
		else
		{
			helpdeskInitLoadingView.Show();
		}
	}
	private void OnDestroy()
	{
		_dataSyncManager?.Dispose();
		// Stops a pending update wait before the token source is disposed.
		_waitTranslationCts?.Cancel();
		_waitTranslationCts?.Dispose();
		_waitTranslationCts = null;
	}

	public void OpenExternal(Opt<string> localScreenshotPath)
	{
		// Reads the main-menu visibility: if the menu is visible, the Help popup opens normally;
		// if not, it opens with the raised sorting order.
		bool popupVisible = SessionData.Get<bool>(SessionData.Key.MainMenuVisible);
		if (popupVisible)
		{
			Signals.Get<MainMenuShowPopupSignal>().Dispatch(MainMenuPopupId.Help);
		}
		else
		{
			Signals.Get<MainMenuShowPopupAdjustSortingOrderSignal>().Dispatch(MainMenuPopupId.Help, TopSortingOrderIndex);
		}

		// This is set after the show signal, so it replaces the true value that ToggleRoot stores
		// if the signal reaches it during dispatch; the path below is stored after the signal for
		// the same reason.
		_mainMenuWasVisibleBeforeShowingHelpdesk = popupVisible;
		
		_localScreenshotPath = localScreenshotPath;
		// Runtime info is recorded only while a selector session is running or loading and a
		// current exercise id is stored; "unset" is the default that means none.
		if (ISelectorController.LastActiveController != null &&
			(ISelectorController.LastActiveController.IsRunning() || ISelectorController.LastActiveController.IsLoading()))
		{
			string myEnding = SessionData.Get<string>(SessionData.Key.CurrentExerciseId, "unset");
			if (myEnding != "unset")
			{
				_runtimeInfo = new Dictionary<string, string>()
				{
					{ "content", myEnding}
				};
			}
		}
		// Makes sure the user lands on the list or the loading panel, not inside a leftover
		// subview.
		LeaveSubmenu();
	}
}
}
