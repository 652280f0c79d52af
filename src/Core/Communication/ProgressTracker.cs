using System.Collections.Generic;
using JetBrains.Annotations;
using System.Linq;
using Core.Communication.Processing;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Diagnostic.Data.CheckTable;
using Cysharp.Threading.Tasks;
using Core.Common;
using Core.Books;
using UnityEngine;

namespace Core.Communication
{
	/// <summary>
	/// Отслеживает прогресс пользователя в обследовании и ставит на отслеживание новые триггеры
	/// </summary>
	public class ProgressTracker
	{
		private readonly CommunicationModules _modules;
		public readonly TriggerProcessor TriggerProcessor;
		public readonly List<TrackedCheckTableAction> AllTrackedActions;

		public ProgressTracker(CommunicationModules modules)
		{
			_modules = modules;
			AllTrackedActions = ParseAllTriggers(modules.Data.ScenarioRuntimeData);

			TriggerProcessor = new TriggerProcessor(modules, SwitchTrigger, ChangeStep);
			TriggerProcessor.SetNextTriggers(GetCurrentTrigger());
		}

#region Парсинг триггеров

		private List<TrackedCheckTableAction> ParseAllTriggers(ScenarioRuntimeData runtimeData)
		{
			var allTriggers = new List<TrackedCheckTableAction>();
			
			foreach (var action in _modules.Data.CheckTableTracker.CheckTable.Actions)
			{
				var trigger = new TrackedCheckTableAction(action.RuntimeId);
				// Actions without their own triggers advance through a dialog button named after
				// the action, or through a plain continue trigger.
				if (!action.HasAnyTriggers)
				{
					if(action.ButtonName.IsSome(out var buttonName))
					{
						trigger.Triggers.Add(new Trigger("dialog_" + action.RuntimeId, buttonName));
					}
					else
					{
						trigger.Triggers.Add(new Trigger("continue", string.Empty));
					}
				}
				else
				{
					if (action.ActionTriggers.IsSome(out var actionTriggers))
					{
						foreach (var actionTrigger in actionTriggers)
						{
							var trackedTrigger = CheckTableActionConverter.FromCheckTableActionTrigger(actionTrigger, runtimeData);
							// A repeated trigger ID within one action is logged and dropped,
							// keeping the first.
							if (trigger.Triggers.Any(t => t.ID == trackedTrigger.ID))
							{
								Debug.LogError($"[ScenarioModel] Duplicate action trigger: {actionTrigger}");
								continue;
							}

							trigger.Triggers.Add(trackedTrigger);
						}
					}
				}

				// Actions with a repeated runtime ID are dropped, so lookups by ID with First
				// always find a single entry.
				if (allTriggers.Any(a => a.ID == trigger.ID))
				{
					Debug.LogError($"[ScenarioModel] Duplicate trigger with id: {action.RuntimeId}");
					continue;
				}

				allTriggers.Add(trigger);
			}
			
			return allTriggers;
		}

#endregion

		[Pure]
		private (TrackedCheckTableAction current, TrackedCheckTableAction alternative, List<Trigger> unordered) GetCurrentTrigger()
		{
			var currentAction = _modules.Data.CheckTableTracker.GetCurrentAction();
			var unorderedTriggersInSection = GetUnorderedTriggersInSection();

			// Reaching the saved alternative step clears it, so this method is not free of side
			// effects despite the attribute.
			if(_modules.Data.CheckTableTracker.AlternativeAction.IsSomeAnd(a => a.RuntimeId == currentAction.RuntimeId))
			{
				_modules.Data.CheckTableTracker.ClearAlternativeAction();
			}
			
			return
			(
				AllTrackedActions.First(a => a.ID == currentAction.RuntimeId),
				_modules.Data.CheckTableTracker.AlternativeAction.IsSome(out var alt) ? AllTrackedActions.First(a => a.ID == alt.RuntimeId) : null,
				unorderedTriggersInSection
			);
		}

		[Pure]
		private List<Trigger> GetUnorderedTriggersInSection()
		{
			var unordered = new List<Trigger>();
			
			if (!_modules.Data.CheckTableTracker.GetCurrentSection().IsSome(out var section))
			{
				return unordered;
			}

			return section
				.Where(action => action.Unordered)
				.SelectMany(action => AllTrackedActions.First(ta => ta.ID == action.RuntimeId).Triggers)
				.GroupBy(a => a.ID) // No actions with the same Trigger.ID
				.Select(g => g.First())
				.ToList();
		}

		/// <summary>
		/// Пытается переключиться на следующий/предыдущий шаг
		/// если все триггеры для перехода были выполнены
		/// <para>Если forward = true то переходит к следующему шагу, если forward = false то к предыдущему</para>
		/// </summary>
		private void ChangeStep(bool forward)
		{
			// Going back from the first action is ignored.
			if (!forward && _modules.Data.CheckTableTracker.FirstAction)
			{
				return;
			}

			_modules.Speaker.StopSpeaking();
			
			// последнее действие
			if (forward && _modules.Data.CheckTableTracker.LastAction)
			{
				// On the last action the tracker is not advanced; triggers are re-armed on the
				// same step before the session is closed.
				TriggerProcessor.SetNextTriggers(GetCurrentTrigger());
				
				if (_modules.Data.CheckTableTracker.AlternativeAction.IsSome() && _modules.Data.CaseMode == CaseMode.Free)
				{
					_modules.Announcer.PlayHint().Forget();
				}
				else
				{
					_modules.Announcer.ShowHint(string.Empty);
				}
				_modules.PatientController.SetSkipDialogModeEnabled(false);
				
				// Заканчиваем обследование
				_modules.CommunicationController.CloseAction(true);
			}
			else // если есть куда переходить дальше
			{
				if (forward)
				{
					_modules.Data.CheckTableTracker.Next();
				}
				else
				{
					_modules.Data.CheckTableTracker.Prev();
				}
				
				var (currentAction, _, unordered) = GetCurrentTrigger();

				if (forward)
				{
					// Иногда очень страшная ошибка, которую мы не можем увидеть с помощью доступных нам средств.
					// Например у нас стадия движения 3 в ней 3 этапа оба нужно выполнить, но при выполнении второго стадия считается завершенной
					// и триггер от первого этапа не успевает выполниться.
					// Поэтому делаем рекурсию в таком случае.
					foreach (var trigger in currentAction.Triggers)
					{
						// The just-entered step counts as already satisfied only if every
						// occurrence of this trigger ID in the scenario has been completed, so a
						// trigger shared by several steps does not let later steps be skipped
						// early.
						if (TriggerProcessor.CompletedTriggerIDs.Contains(trigger.ID) && CountOfSelectedTriggerInScenario(trigger.ID) <= TriggerProcessor.CountOfSelectedIDInCompletedTriggers(trigger.ID))
						{
							ChangeStep(true);
							return;
						}
					}
				}
				
				// Steps marked with a skip trigger are passed over in the current direction,
				// recursing until a real step is found.
				if (currentAction.Triggers.Any(t => t.ID == "skip")) 
				{
					ChangeStep(forward);
				}
				// Переходим если все триггеры из неупорядоченной секции выполнены
				else if (unordered != null && currentAction.Triggers.All(x => unordered.Any(ua => ua.ID == x.ID) && x.IsDone))
				{
					ChangeStep(forward);
				}
				else if(currentAction.Triggers.Any(t => t.ID == "PatientInClothes") && !_modules.PatientController.IsNaked)
				{
					// With no physical examination among the check-ups, the clothed-patient step
					// is marked correct and passed automatically.
					if(!_modules.Data.ScenarioRuntimeData.CheckUps.Any(x => Config.PhysicalExamIDs.Contains(x.Id)))
					{
						currentAction.Triggers.First().SetCorrect(true);
						currentAction.Triggers.First().SetDone();
						currentAction.IsDoneInOrder = true;
						ChangeStep(forward);
						return;
					}

					// Otherwise the clothed state is reported as a trigger invocation because the
					// patient is already dressed.
					TriggerProcessor.RegisterTriggerInvoke("PatientInClothes", true, false, true);
				}
				// Переходим если все триггеры выполнены
				else if (currentAction.Triggers.All(x => x.IsDone) && !forward)
				{
					ChangeStep(false);
				}
				else // Иначе ставим на слежку все триггеры и подсказку
				{
					TriggerProcessor.SetNextTriggers(GetCurrentTrigger());
					if (_modules.Data.CaseMode == CaseMode.Free)
					{
						_modules.Announcer.PlayHint().Forget();
					}
				}
			}
		}

		private int CountOfSelectedTriggerInScenario(string triggerID)
		{
			return AllTrackedActions.SelectMany(a => a.Triggers).Count(t => t.ID == triggerID);
		}

		/// <summary>
		/// Меняет триггер.
		/// </summary>
		private void SwitchTrigger(string id, bool changeStep = true, bool isCorrect = true)
		{
			var actionRuntimeId = "";
			
			// Если не сбросить IsDone для другого альтернативного действия, то остальные триггеры будут считаться выполненными
			var allPossibleActions = new List<(string runtimeId, int actionRank)>();
			foreach (var action in AllTrackedActions)
			{
				foreach (var trigger in action.Triggers)
				{
					if (trigger.ID == id)
					{
						trigger.SetDone();
						trigger.SetCorrect(isCorrect);
						// Сбрасываем состояние чтобы этот триггр мог быть еще раз выполнен
						action.IsDoneInOrder = false;
						
						if (action.Triggers.All(x => x.IsDone))
						{
							// Only actions whose triggers are now all done become candidates; if
							// none qualify, actionRuntimeId stays empty and the method returns
							// without moving the step. The rank is the tracker's, so it is compared
							// with the current step's rank below.
							allPossibleActions.Add((action.ID, _modules.Data.CheckTableTracker.GetActionRank(action.ID)));
						}
					}
				}
			}

			if(allPossibleActions.Count > 0)
			{
				var currentAction = _modules.Data.CheckTableTracker.GetCurrentAction();
				var currentActionRank = _modules.Data.CheckTableTracker.GetActionRank(currentAction.RuntimeId);
				// The first candidate seeds the search; the loop below then keeps the closest
				// candidate to the current step, and the "<=" lets a later candidate win ties,
				// e.g. ranks 2 and 6 around current rank 4 resolve to 6.
				var distanceToCurrentAct = System.Math.Abs(allPossibleActions[0].actionRank - currentActionRank);
				actionRuntimeId = allPossibleActions[0].runtimeId;
				foreach (var possibleAction in allPossibleActions)
				{
					// A candidate matching the saved alternative action wins outright over any
					// distance comparison.
					if(_modules.Data.CheckTableTracker.AlternativeAction.IsSomeAnd(a => a.RuntimeId == possibleAction.runtimeId))
					{
						actionRuntimeId = possibleAction.runtimeId;
						break;
					}
					
					var currentDistance = System.Math.Abs(possibleAction.actionRank - currentActionRank);
					if(currentDistance <= distanceToCurrentAct )
					{
						distanceToCurrentAct = currentDistance;
						actionRuntimeId = possibleAction.runtimeId;
					}
				}
			}
			
			if(string.IsNullOrEmpty(actionRuntimeId))
			{
				return;
			}
			
			if (_modules.Data.CheckTableTracker.FindActionByRuntimeId(actionRuntimeId).IsSome(out var foundAction))
			{
				// Сохраняем альтернативное действие
				if (_modules.Data.CheckTableTracker.AlternativeAction.IsNone())
				{
					// The current step is saved as the alternative before jumping, so the trainee
					// can return to it; an existing alternative is never overwritten.
					_modules.Data.CheckTableTracker.SetAlternativeActionToBeCurrent();
				}
				
				_modules.Data.CheckTableTracker.SetCurrentAction(foundAction.Item1, foundAction.Item2);
				
				// Landing on the saved alternative itself means it has been reached, so it is
				// cleared.
				if(_modules.Data.CheckTableTracker.AlternativeAction.IsSomeAnd(a => a.RuntimeId == actionRuntimeId))
				{
					_modules.Data.CheckTableTracker.ClearAlternativeAction();
				}
				
				if (changeStep)
				{
					ChangeStep(true);
				}
			}
		}

		public bool SkipReport()
		{
			// Если ни один из триггеров не был выполнен, то пропускаем отчет
			if(AllTrackedActions == null)
			{
				// Если нельзя просчитать триггеры то возвращаем true
				return true;
			}
			
			// The report is skipped when no trigger at all has been completed.
			if (!AllTrackedActions.SelectMany(a => a.Triggers).Any(t => t.IsDone))
			{
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// Рассчитать вес 1-го действия, относительно других действии, в рамках одного случая
		/// </summary>
		public float CalculateCoefficientOfGrade()
		{
			float result = 0f;

			try
			{
				if(AllTrackedActions != null)
				{
					foreach (var action in _modules.Data.CheckTableTracker.CheckTable.Actions
						.Where(act => act != null)
						.Where(act => act.Level != ActionLevel.None))
					{
						var actWithsTrigger = AllTrackedActions.FirstOrDefault(a => a.ID == action.RuntimeId);
						if(actWithsTrigger != null)
						{
							// Triggers before the first skip are counted, so an action whose first
							// trigger is skip adds no grade.
							if(actWithsTrigger.Triggers.TakeWhile(valAct => valAct.ID != "skip").Any())
							{
								result += action.Grade.OrElse(0);
							}
						}
					}
				}
				else
				{
					Debug.LogError("[REPORT] Can't recalculate coefficientOfGrade. All trigger is null or empty! Check CurrentScenarioModel object...");
				}
			}
			catch (System.Exception ex)
			{
				Debug.LogError("[REPORT] Unexpected exception when recalculate coefficient of grade. Please, check input data." + ex);
			}

			// A zero total becomes 100 to avoid division by zero, giving a weight of 1; otherwise,
			// for example, grades summing to 50 give 100 / 50 = 2.
			if (result == 0)
			{
				result = 100f;
			}

			result = 100f / result;

			return result;
		}
	}
}
