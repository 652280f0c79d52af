/*
 * Tracks which scenario triggers the user has fired against the required, alternative and
 * unordered actions of the current diagnostic step. ParseNextTrigger loads those actions from the
 * DiagnosticController's scenario model, and SetTriggers supplies the list of known trigger ids;
 * registration reads both. RegisterTriggerInvoke marks matching triggers done, shows a green or
 * red indicator outside exam mode, and plays or clears hints in self-check mode. Once every
 * required trigger is done in order, it awaits an optional announcement and then asks the
 * controller to change step. RegisterTriggerInvokeNoBlackout keeps the same bookkeeping without
 * indicator or speech, and Clean resets the state between runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.CorrectnessIndicator;
using Core.Diagnostic.Data.CheckTable;
using Core.SpeechKit;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;

namespace Core.Diagnostic
{
	public class CheckTableController : MonoBehaviour
	{
		public CheckTable CurrentStatusCheckTable;

		[HideInInspector]
		public string LastRegisteredTriggerID;

		/// <summary>
		/// Holds every registration, repeats included, so CountOfSelectedIDInCompletedTriggers can
		/// count them; CompletedTriggers keeps one entry per id with its latest correctness.
		/// </summary>
		[HideInInspector]
		public List<string> CompletedTriggerIDs = new();

		/// <summary>
		/// Raised after ParseNextTrigger has loaded the next step's actions.
		/// </summary>
		public System.Action OnTriggerChange;
		public List<CheckUpRef> PhysicalExamCheckUps { get; private set; }
		public readonly Dictionary<string, bool> CompletedTriggers = new();
		
		[Inject]
		private DbRef _dbRef;
		[Inject]
		private ICorrectnessIndicator _correctnessIndicator;
		[Inject]
		private Speaker _speaker;
		private TrackedCheckTableAction _requiredTrackedCheckTableAction;
		private TrackedCheckTableAction _alternativeTrackedCheckTableAction;
		private List<string> _allTriggers;
		private DiagnosticController _diagnosticController;
		private List<Trigger> _unorderedActions;
		/// <summary>
		/// Stops a second WaitChangeStep from starting while an announcement is still pending.
		/// </summary>
		private bool _isWaitingChangeStep;

		private void Awake()
		{
			_diagnosticController = GetComponent<DiagnosticController>();
		}
		
		public void RegisterTriggerInvoke(string id, bool isCorrect = true, bool activateRedGreenAnim = true, bool announceAction = true)
		{
			if (!id.IsCorrect()) return;
			// Nothing is tracked until ParseNextTrigger has loaded a required action.
			if (_requiredTrackedCheckTableAction == null)
			{
				return;
			}
			// An immediate repeat of the last id is dropped only when its check-up has both a
			// parent and a grandparent and neither is "5831". For example, if A's parent is B and
			// B's parent is C, registering A twice in a row ignores the second call.
			if (LastRegisteredTriggerID == id && _dbRef.CheckUpsRef.CheckUpsById.TryGetValue(id, out var checkUp) &&
			    checkUp.ParentId.IsSome(out var parentCheckUpId) && parentCheckUpId != "5831" &&
			    _dbRef.CheckUpsRef.CheckUpsById.TryGetValue(parentCheckUpId, out var parentCheckUp) &&
			    parentCheckUp.ParentId.IsSome(out var parentParentCheckUpId) && parentParentCheckUpId != "5831")
			{
				return;
			}

			_speaker.StopSpeaking();
			_correctnessIndicator.Kill();
			LastRegisteredTriggerID = id;
			CompletedTriggerIDs.Add(id);
			// For a repeated id: if it was stored as correct and is not a service trigger, it is
			// ignored unless it is still one of the current required triggers. Otherwise the
			// stored correctness is overwritten with the new value.
			if (!CompletedTriggers.TryAdd(id, isCorrect))
			{
				if (CompletedTriggers[id] && !IsServiceTrigger(id))
				{
					if (!IsCurrentRequiredTrigger(id))
					{
						return;
					}
				}
				else
				{
					CompletedTriggers[id] = isCorrect;
				}
			}

			// A match in the required action takes precedence. IsDoneInOrder turns true once all
			// required triggers are done, which the step-change check below relies on.
			var triggersWhitchMatchIDfromRequired = _requiredTrackedCheckTableAction.Triggers.FirstOrDefault(a => a.ID == id);

			if (triggersWhitchMatchIDfromRequired != null)
			{
				triggersWhitchMatchIDfromRequired.SetDone();
				triggersWhitchMatchIDfromRequired.SetCorrect(isCorrect);
				if (_requiredTrackedCheckTableAction.Triggers.All(x => x.IsDone))
				{
					_requiredTrackedCheckTableAction.IsDoneInOrder = true;
				}
				if (_diagnosticController.IsSelfcheckMode)
				{
					ClearHintsPanel();
				}
			}
			else
			{
				// An id that is not unordered but appears as a substring of any known trigger
				// counts as off-path. It is green only when it completes the alternative action
				// and red otherwise. Unless it is a selection id, it breaks in-order progress and
				// returns before any step change. An id matching no known trigger falls through to
				// the step-change check.
				if (_unorderedActions.All(a => a.ID != id))
				{
					if (_allTriggers.Any(trigger => trigger.Contains(id)))
					{
						var triggersWhitchMatchIDfromAlternative = _alternativeTrackedCheckTableAction?.Triggers.FirstOrDefault(a => a.ID == id);
						if (triggersWhitchMatchIDfromAlternative != null)
						{
							triggersWhitchMatchIDfromAlternative.SetDone();
							triggersWhitchMatchIDfromAlternative.SetCorrect(isCorrect);
							if (activateRedGreenAnim)
							{
								if (_alternativeTrackedCheckTableAction.Triggers.All(x => x.IsDone))
								{
									ShowRedGreenBlackout(true);
								}
							}

							if (_diagnosticController.IsSelfcheckMode)
							{
								ClearHintsPanel();
							}
						}
						else
						{
							if (activateRedGreenAnim)
							{
								ShowRedGreenBlackout(false);
							}

							if (_diagnosticController.IsSelfcheckMode)
							{
								_diagnosticController.PlayHint().Forget();
							}
						}
						
						if (!Config.PhysicalExamSelectIDs.Contains(id))
						{
							_requiredTrackedCheckTableAction.IsDoneInOrder = false;
						}
						_diagnosticController.SwitchTrigger(id, true, isCorrect);
						return;
					}
				}
				else
				{
					// Unordered triggers are always stored as correct, whatever isCorrect says.
					var triggerToSet = _unorderedActions.First(a => a.ID == id);
					triggerToSet.SetDone();
					triggerToSet.SetCorrect(true);
					if (activateRedGreenAnim)
					{
						ShowRedGreenBlackout(true);
					}
				}
			}

			// Advances only when the required action has triggers, all were done in order, and no
			// step change is already pending.
			if (_requiredTrackedCheckTableAction.Triggers.Count > 0 && _requiredTrackedCheckTableAction.IsDoneInOrder && !_isWaitingChangeStep)
			{
				if (activateRedGreenAnim)
				{
					ShowRedGreenBlackout(true);
				}

				WaitChangeStep(announceAction).Forget();
			}

			Debug.Log("NEED count: " + _requiredTrackedCheckTableAction.Triggers.Count);
			foreach (Trigger action in _requiredTrackedCheckTableAction.Triggers)
			{
				Debug.Log("NEED: " + action.ActionName + "\n");
			}
		}

		public static bool IsServiceTrigger(string triggerId)
		{
			// True when the id lacks "select" in any letter case and has at least one non-digit
			// character. For example, "1234" gives false, "OpenDoor" gives true, and "SelectX"
			// gives false.
			return !triggerId.ToLower().Contains("select") && triggerId.Any(letter => !char.IsDigit(letter));
		}
		
		public void RegisterTriggerInvokeNoBlackout(string id, bool needToSwitchTrigger = false)
		{
			// Unlike RegisterTriggerInvoke, this skips the duplicate filtering and always records
			// the id as correct.
			if (_diagnosticController.isUnloading) return;
			
			LastRegisteredTriggerID = id;
			var isSelection = Config.PhysicalExamSelectIDs.Contains(id);
			CompletedTriggerIDs.Add(id);
			CompletedTriggers[id] = true;
			var triggersWhitchMatchIDfromRequired = _requiredTrackedCheckTableAction.Triggers.FirstOrDefault(a => a.ID == id);
			if (triggersWhitchMatchIDfromRequired != null)
			{
				triggersWhitchMatchIDfromRequired.SetDone();
				triggersWhitchMatchIDfromRequired.SetCorrect(true);
				if (_requiredTrackedCheckTableAction.Triggers.All(x => x.IsDone))
				{
					_requiredTrackedCheckTableAction.IsDoneInOrder = true;
				}
				if (needToSwitchTrigger)
				{
					_diagnosticController.SwitchTrigger(id, true, true);
				}
			}
			else
			{
				if (_unorderedActions.All(a => a.ID != id))
				{
					// Same substring test as in RegisterTriggerInvoke, but SwitchTrigger is called
					// with false as its second argument.
					foreach (string trigger in _allTriggers)
					{
						if (trigger.Contains(id))
						{
							var triggersWhitchMatchIDfromAlternative =
								_alternativeTrackedCheckTableAction?.Triggers.FirstOrDefault(a => a.ID == id);
							if (triggersWhitchMatchIDfromAlternative != null)
							{
								triggersWhitchMatchIDfromAlternative.SetDone();
								triggersWhitchMatchIDfromAlternative.SetCorrect(true);
							}
							
							if (!isSelection)
							{
								_requiredTrackedCheckTableAction.IsDoneInOrder = false;
							}
							_diagnosticController.SwitchTrigger(id, false, true);
							return;
						}
					}
				}
				else
				{
					var triggerToSet = _unorderedActions.First(a => a.ID == id);
					triggerToSet.SetDone();
					triggerToSet.SetCorrect(true);
				}
			}
		}

		public void ParseNextTrigger()
		{
			Debug.Log("ParseNextTrigger");
			_requiredTrackedCheckTableAction = _diagnosticController.CurrentScenarioModel.GetRequiredAction();
			_alternativeTrackedCheckTableAction = _diagnosticController.CurrentScenarioModel.GetAlternativeAction();
			_unorderedActions = _diagnosticController.CurrentScenarioModel.GetUnorderedTriggersInSection();
			OnTriggerChange?.Invoke();
		}

		/// <summary>
		/// The flag is cleared in finally so a failed announcement cannot leave it set. ChangeStep
		/// runs only if the await completes without throwing.
		/// </summary>
		private async UniTask WaitChangeStep(bool announceAction)
		{
			_isWaitingChangeStep = true;
			try
			{
				if (announceAction)
				{
					await _diagnosticController.AnnounceAction();
				}
			}
			finally
			{
				_isWaitingChangeStep = false;
			}
			_diagnosticController.ChangeStep(true);
		}

		public void SetTriggers(List<string> allTriggers) 
		{
			_allTriggers = allTriggers;
			// Collects the children of every check-up whose id is listed in
			// Config.PhysicalExamIDs.
			PhysicalExamCheckUps = new List<CheckUpRef>(_diagnosticController.RuntimeData.CheckUpsById
				.Where<KeyValuePair<string, CheckUpRef>>(kvp => Config.PhysicalExamIDs.Contains(kvp.Key))
				.SelectMany(kvp => kvp.Value.Children));
		}

		/// <summary>
		/// After this, RegisterTriggerInvoke returns immediately until ParseNextTrigger loads a new
		/// required action.
		/// </summary>
		public void Clean()
		{
			CurrentStatusCheckTable = null;
			_allTriggers = null;
			_requiredTrackedCheckTableAction = null;
			_alternativeTrackedCheckTableAction = null;
			LastRegisteredTriggerID = null;
			_unorderedActions = null;
			_isWaitingChangeStep = false;
			CompletedTriggerIDs.Clear();
			CompletedTriggers.Clear();
		}

		private void ShowRedGreenBlackout(bool isGreen)
		{
			// In exam mode no correctness feedback is shown.
			if (_diagnosticController.IsExamMode) return;

			_correctnessIndicator.Show(isGreen).Forget();
		}
		
		private void ClearHintsPanel()
		{
			_speaker.StopSpeaking();
			_diagnosticController.ScenarioHintsController.ShowHint(String.Empty);
		}

		public bool IsCurrentRequiredTrigger(string id)
		{
			// Returns false when no required action is loaded.
			return _requiredTrackedCheckTableAction?.Triggers.Any(a => a.ID == id) == true;
		}

		public int CountOfSelectedIDInCompletedTriggers(string triggerID)
		{
			return CompletedTriggerIDs.Count(trigger => trigger == triggerID);
		}
	}
}
