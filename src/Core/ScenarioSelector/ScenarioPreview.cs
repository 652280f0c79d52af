/*
 * A recycled list row that shows one scenario's title, patient info and download status, and keeps
 * them current from prefetcher events and statistics updates. Awake subscribes to the prefetcher
 * events, both buttons and the statistics signal, and OnDestroy removes those same subscriptions.
 * ConfigureCell binds a scenario and must come before the handlers do anything, since each one
 * returns early while no scenario is bound. Prefetcher handlers match cases by scenario id, so a
 * row reused for another scenario ignores events for the one it showed before.
 */
using System;
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.Prefetch;
using Core.Signals;
using Core.Statistics;
using Core.UI.RecyclingListView;
using JetBrains.Annotations;
using Supyrb;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Core.ScenarioSelector
{
	public class ScenarioPreview : RecyclingListViewItem
	{
		public TextMeshProUGUI scenarioName;
		public LayoutElement scenarioNameLayoutElement;
		public TextMeshProUGUI scenarioDescription;
		public Button button;
		public Image background;
		public GameObject downloadStatusRoot;
		public Image downloadStatusImage;
		public Sprite downloadedIcon;
		public Sprite notDownloadedIcon;
		public Button downloadButton;
		public GameObject downloadAnimation;
		/// <summary>
		/// Colour for the description text of unavailable scenarios.
		/// </summary>
		private readonly Color _inactiveColor = new Color(0.8f, 0.8f, 0.8f);

		private Action<ScenarioSelectorData> _openPopupAction;
		private ScenarioSelectorData _scenario;

		[Inject] private readonly CasePrefetcher _prefetcher;

		/// <summary>
		/// The name's preferred height as set before any ConfigureCell call, reused whenever a
		/// description line is shown.
		/// </summary>
		private float _nameOneLineHeight;
		private StatisticsManager _statisticsManager;
		private StatisticsUpdatedSignal _statisticsUpdatedSignal;

		private void Awake()
		{
			_prefetcher.OnDownloadStarted += OnDownloadStarted;
			_prefetcher.OnDownloadFailed += OnDownloadFailed;
			_prefetcher.OnDownloadSuccess += OnDownloadSuccess;
			button.onClick.AddListener(ButtonListener);
			downloadButton.onClick.AddListener(DownloadButtonListener);

			Supyrb.Signals.Get(out _statisticsUpdatedSignal);
			_statisticsUpdatedSignal.AddListener(UpdateBackgroundColor);

			// Read once here, before ConfigureCell can write -1 into the same property.
			_nameOneLineHeight = scenarioNameLayoutElement.preferredHeight;
		}

		private void DownloadButtonListener()
		{
			if (_prefetcher == null) return;
			if (_scenario == null) return;
			_prefetcher.Predownload(_scenario);
		}

		/// <summary>
		/// Rebinds this reused row; hiding the spinner first stops a download animation from a
		/// previous binding carrying over.
		/// </summary>
		public void ConfigureCell(ScenarioSelectorData scenario, DbRef dbRef,
			Action<ScenarioSelectorData> openPopupAction, bool diagnosesDisabled, StatisticsManager statisticsManager)
		{
			ToggleDownloadAnimation(false);

			_statisticsManager = statisticsManager;
			_scenario = scenario;
			_openPopupAction = openPopupAction;

			// With diagnoses disabled, the complaint replaces the scenario name.
			scenarioName.text = diagnosesDisabled ? scenario.Complaint : scenario.name;
			scenarioName.color = scenario.available ? Color.black : InactiveColor;
			scenarioDescription.text = string.Empty;

			// The description gets text only when the scenario has a patient id and dbRef holds
			// that patient; otherwise it stays empty and is hidden below.
			if (scenario.PatientId.IsSome(out var patientId))
			{
				var patient =
					dbRef.Patients.FirstOrDefault(p => p.Id == patientId);

				if (patient != null)
				{
					scenarioDescription.text = patient.GetInfo();
				}
			}

			scenarioDescription.color = scenario.available ? Color.black : _inactiveColor;

			var scenarioDescriptionEmpty = string.IsNullOrEmpty(scenarioDescription.text);
			scenarioDescription.gameObject.SetActive(!scenarioDescriptionEmpty);

			// -1 leaves the name's preferred height unset so it can grow when there is no
			// description; otherwise it is held to one line.
			scenarioNameLayoutElement.preferredHeight = scenarioDescriptionEmpty ? -1 : _nameOneLineHeight;

			// Without a status value the whole status area is hidden; true means downloaded.
			var hasDownloadStatus = scenario.downloadStatus.IsSome(out var downloadStatus);
			downloadStatusRoot.SetActive(hasDownloadStatus);
			if (hasDownloadStatus)
			{
				downloadStatusImage.sprite =
					downloadStatus ? downloadedIcon : notDownloadedIcon;

				var downloadStarted = _prefetcher.IsDownloadStarted(_scenario);

				// Example: not downloaded and no download running gives an enabled button; already
				// downloaded, or a download the prefetcher has started, gives a disabled one.
				downloadButton.interactable = !downloadStatus && !downloadStarted;
				if (downloadStarted)
				{
					ToggleDownloadAnimation(true);
				}
			}

			UpdateBackgroundColor();
		}

		/// <summary>
		/// The spinner and the status icon share one spot, so exactly one of them is shown.
		/// </summary>
		private void ToggleDownloadAnimation(bool active)
		{
			downloadStatusImage.gameObject.SetActive(!active);
			downloadAnimation.SetActive(active);
		}

		/// <summary>
		/// Prefetcher events arrive for every case, so only one whose id matches this row's
		/// scenario changes it.
		/// </summary>
		private void OnDownloadStarted(Case @case)
		{
			if (_scenario == null) return;
			if (!(@case is ScenarioSelectorData scenarioSelector)) return;
			if (scenarioSelector.id != _scenario.id) return;

			downloadButton.interactable = false;
			ToggleDownloadAnimation(true);
		}

		private void OnDownloadFailed(Case @case, Exception error)
		{
			if (_scenario == null) return;
			if (!(@case is ScenarioSelectorData scenarioSelector)) return;
			if (scenarioSelector.id != _scenario.id) return;

			// The button is enabled again so the download can be retried.
			downloadButton.interactable = true;
			ToggleDownloadAnimation(false);
			downloadStatusImage.sprite = notDownloadedIcon;
		}

		private void OnDownloadSuccess(Case @case)
		{
			if (_scenario == null) return;
			if (!(@case is ScenarioSelectorData scenarioSelector)) return;
			if (scenarioSelector.id != _scenario.id) return;

			downloadButton.interactable = true;
			ToggleDownloadAnimation(false);
			downloadStatusImage.sprite = downloadedIcon;
		}

		/// <summary>
		/// Missing statistics data, scenario list or matching entry all pass null scores on to
		/// SetBackgroundColor.
		/// </summary>
		private void UpdateBackgroundColor()
		{
			if (_statisticsManager == null) return;
			if (_scenario == null) return;

			var scenario =
				_statisticsManager.StatisticsData?.scenarios?.FirstOrDefault(data => data.id == _scenario.id);

			var scores = scenario?.items.Select(i => i.score).ToList();

			SetBackgroundColor(background, scores);
		}

		[UsedImplicitly]
		public class Factory : PlaceholderFactory<ScenarioPreview>
		{
		}
        
		/// <summary>
		/// Available scenarios go to the popup callback; unavailable ones dispatch a warning signal
		/// instead.
		/// </summary>
		private void ButtonListener()
		{
			if (_scenario.available)
			{
				_openPopupAction?.Invoke(_scenario);
				return;
			}
            
			Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(TextData.Get(374), 24f));
		}

		/// <summary>
		/// Undoes every subscription made in Awake, so a destroyed row receives no further
		/// prefetcher events or statistics callbacks.
		/// </summary>
		private void OnDestroy()
		{
			button.onClick.RemoveListener(ButtonListener);
			downloadButton.onClick.RemoveListener(DownloadButtonListener);
			_statisticsUpdatedSignal?.RemoveListener(UpdateBackgroundColor);
			_prefetcher.OnDownloadStarted -= OnDownloadStarted;
			_prefetcher.OnDownloadFailed -= OnDownloadFailed;
			_prefetcher.OnDownloadSuccess -= OnDownloadSuccess;
		}
	}
}
