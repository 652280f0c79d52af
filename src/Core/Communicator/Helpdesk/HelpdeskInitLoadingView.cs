/*
 * Loading panel shown while the helpdesk waits for tickets. Init clears earlier listeners before
 * adding new ones, so repeated calls don't stack handlers, and Visible reports whether the root
 * object is active.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Communicator.Helpdesk
{
public class HelpdeskInitLoadingView : MonoBehaviour
{
	[SerializeField]
	private GameObject root;
	[SerializeField]
	private Button newTicketButton;
	[SerializeField]
	private Button backButton;

	public bool Visible => root.activeSelf;

	public void Init(Action onNewTicketButtonPressed, Action onBackButtonPressed)
	{
		newTicketButton.onClick.RemoveAllListeners();
		newTicketButton.onClick.AddListener(() => onNewTicketButtonPressed());

		backButton.onClick.RemoveAllListeners();
		backButton.onClick.AddListener(() => onBackButtonPressed());
	}

	public void Show() => root.SetActive(true);

	public void Hide() => root.SetActive(false);
}
}
