/*
 * Launches a selected scenario through the first registered controller that lists its type, then
 * reports the result through signals. Launch interrupts any previously active selector, hides the
 * main menu and shows a loading screen before the controller runs. PostHandleStatus then either
 * warns and logs a failure, or hides the loading screen and announces the launch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.Loading;
using Core.SceneLoader;
using Core.ScenarioSelector;
using Core.Selector;
using Core.Signals;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using Supyrb;
using UnityEngine;
using Zenject;

namespace Platform.Web
{
	[UsedImplicitly]
	public class WebScenarioControllerAggregator : IScenarioControllerAggregator
	{
		#region Injections

		[Inject]
		private ILoading _loading;

		[Inject]
		private ISceneLoader _sceneLoader;

		#endregion
		
		/// <summary>
		/// Kept in registration order, so when two controllers support the same scenario type the
		/// one added first wins.
		/// </summary>
		private readonly List<ScenarioControllerBase> _scenarioControllers = new List<ScenarioControllerBase>();
		
		public void AddScenarioController(ScenarioControllerBase controller)
		{
			_scenarioControllers.Add(controller);
		}

		public ScenarioControllerBase CurrentScenarioController { get; set; }

		public async UniTask Launch(ScenarioSelectorData selectedScenario)
		{
			if (ISelectorController.LastActiveController != null)
			{
				await ISelectorController.LastActiveController.Interrupt();
			}

			Debug.Log($"[ScenarioSelectorController] Identified scenario type id: {selectedScenario.ScenarioType}");

			// The match uses the string form of the scenario type, because controllers list their
			// supported types as strings.
			CurrentScenarioController = _scenarioControllers.FirstOrDefault(sc =>
				sc.GetSupportedScenarioTypes().Contains(selectedScenario.ScenarioType.ToString()));

			if (CurrentScenarioController == null)
			{
				PostHandleStatus(new FailedLoadStatus("Unknown scenario type", FailedLoadStatus.ErrorType.GENERAL), selectedScenario.id);
				return;
			}

			Debug.Log($"[ScenarioSelectorController] Identified controller: {CurrentScenarioController}");

			Signals.Get<MainMenuToggleVisibilitySignal>().Dispatch(false);
			
			ICaseLoadStatus status = null;
			_loading.Show(TextData.Get(357));

			var context = new ArrayList();

			try
			{
				status = await CurrentScenarioController.Launch(selectedScenario, CaseMode.Normal, context);
				// A WEB_503 failure starts a fresh Launch without awaiting it, and that new call
				// reports its own outcome. The finally block below skips reporting for this one.
				if (status is FailedLoadStatus && ((FailedLoadStatus) status).errorType == FailedLoadStatus.ErrorType.WEB_503)
				{
					Launch(selectedScenario).Forget();
				}
			}
			catch (Exception e)
			{
				status = new FailedLoadStatus(e.ToString(), FailedLoadStatus.ErrorType.GENERAL);
			}
			finally
			{
				// A null status counts as EMPTY here, so it is reported, and PostHandleStatus
				// treats it as a success; a thrown exception arrives as a GENERAL failure.
				if (((status as FailedLoadStatus)?.errorType ?? FailedLoadStatus.ErrorType.EMPTY) != FailedLoadStatus.ErrorType.WEB_503)
				{
					PostHandleStatus(status, selectedScenario.id);
				}
			}
		}

		private void PostHandleStatus(ICaseLoadStatus status, string caseId)
		{
			if (status is FailedLoadStatus errorStatus)
			{
				Signals.Get<ToggleCursorSignal>().Dispatch(true);

				var message = errorStatus.GetTextDataCodeForDisplayMessage().Match(TextData.Get,
					() => "Unknown error");

				// The failure message for text 355 is not shown as a warning, but it is still
				// logged unless the error type is EMPTY.
				if (message != TextData.Get(355))
				{
					Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(message));
				}

				if (errorStatus.errorType != FailedLoadStatus.ErrorType.EMPTY)
				{
					Debug.LogError(errorStatus.errorType);
					Debug.LogError(errorStatus.debugMessage);
				}
			}
			else
			{
				_loading.Hide();
				Signals.Get<CaseControllerLaunchedSignal>().Dispatch();
			}
		}
	}
}
