/*
 * Turns check-up toggles into disease-history signals and combines scenario grading into totals,
 * counts and hints. DiseaseHistoryWatcher subscribes to DiagnosticData.OnCheckUpToggle when it is
 * constructed. It climbs the check-up tree through DbRef parent ids to choose each signal's title
 * and target. GradingManager is built only through New, which checks the check table id and links
 * each grading model to its reference action before the two report cookers are created. Its
 * calculators then merge the cookers' results with the answers to scenario questions and diagnosis
 * questions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Abcde.Diagnostic;
using Core.Abcde.Models;
using Core.Abcde.Models.ActionModels;
using Core.Abcde.Models.Grades;
using Core.Abcde.Models.Questions;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.Physiology.Internal.Models.DataRequest;
using Pulse.Unity;
using DbRef = Core.Books.V2.DbRef;

namespace Core.Abcde.Grading
{
	public class DiseaseHistoryWatcher
	{
		readonly DbRef _dbRef;

		readonly ScenarioState _scenarioState;

		public DiseaseHistoryWatcher(ScenarioState scenarioState, DbRef dbRef, DiagnosticData diagnosticData)
		{
			_dbRef = dbRef;
			_scenarioState = scenarioState;

			// Only toggles raised after construction reach the listener.
			diagnosticData.OnCheckUpToggle += OnCheckUpToggleListener;
		}

		void OnCheckUpToggleListener(CheckUpTogglePayload payload)
		{
			// A toggle with no check-up type is logged and ignored.
			if (!payload.CheckUpType.IsSome(out var assumedActionType))
			{
				UnityEngine.Debug.Log("[T: DiseaseHistoryWatcher] CheckUp type not found");
				return;
			}

			switch (assumedActionType)
			{
				case CheckTableActionType.Type.Complaint: {
					if (!payload.Selected)
					{
						return;
					}

					string title = payload.CheckUp.Name;
					string body = "";

					// Follows only the first child at each level. For a complaint A with child B
					// whose first child is C, the body is "B\nC\n". A complaint with no children
					// gets an empty body.
					var currentCheckUp = payload.CheckUp.Children.FirstOrDefault();
					while (currentCheckUp != null)
					{
						body += currentCheckUp.Name + "\n";
						currentCheckUp = currentCheckUp.Children.FirstOrDefault();
					}

					Supyrb.Signals.Get<AbcdeSignals.DiseaseHistoryAddSingleActionSignal>().Dispatch(title, body);
					break;
				}
				case CheckTableActionType.Type.PhysicalExamPoint: {
					CheckUpRef physicalExamPoint = payload.CheckUp;
					// Climbs parents until it reaches a physical-exam root, so every point handled
					// here needs such an ancestor.
					while (!Status.PhysicalExamRootIds.Contains(physicalExamPoint.Id))
					{
						physicalExamPoint = _dbRef.CheckUpsRef.CheckUpsById[physicalExamPoint.ParentId.Unwrap()];
					}
					// Sent for both selection and deselection; Selected tells the receiver which
					// one it was.
					Supyrb.Signals.Get<AbcdeSignals.DiseaseHistoryModifyPhysicalExamPointSignal>().Dispatch(
						new AbcdeSignals.DiseaseHistoryModifyPhysicalExamPointSignal.Payload(
							physicalExamPoint.Id,
							payload.CheckUp,
							payload.Selected,
							payload.DhTypeOpt,
							_scenarioState)
					);
					break;
				}
				case CheckTableActionType.Type.Research: {
					CheckUpRef researchCheckUp = payload.CheckUp;
					string titleString = "";
					// Each pass sets the title from whether the current node descends from an
					// instrumental root, then moves to its parent. The title therefore comes from
					// the last node below where the climb stops. If leaf L's parent is in
					// DhResearchRootIds, one pass runs and the title reflects L. Starting at the
					// group root leaves the title empty.
					while (true)
					{
						if (researchCheckUp.Id == Status.GroupResearchesRootCheckUpId)
						{
							break;
						}

						var isInstrumental = researchCheckUp.IsDescendantOf(_scenarioState.DiagnosticData.Status
								.InstrumentalResearchRootCheckUpIds, _dbRef);
						titleString = TextData.Get(isInstrumental ? 108 : 109);
						researchCheckUp = _dbRef.CheckUpsRef.CheckUpsById[researchCheckUp.ParentId.Unwrap()];
						if (_scenarioState.DiagnosticData.Status.DhResearchRootIds.Contains(researchCheckUp.IdInt))
						{
							break;
						}
					}

					// A check-up with children is sent itself. A leaf is replaced by its parent,
					// taken from ScenarioRuntimeData rather than DbRef.
					if (payload.CheckUp.Children?.Any() ?? false)
					{
						Supyrb.Signals.Get<AbcdeSignals.DiseaseHistoryModifyResearchSignal>()
						.Dispatch(titleString, payload.CheckUp);
					}
					else
					{
						var checkUpItem = _scenarioState.DiagnosticData.ScenarioRuntimeData
						.CheckUpsById[payload.CheckUp.ParentId.Unwrap()];
						Supyrb.Signals.Get<AbcdeSignals.DiseaseHistoryModifyResearchSignal>()
						.Dispatch(titleString, checkUpItem);
					}
					break;
				}
				case CheckTableActionType.Type.ShowImageOnce: {
					if (!payload.Selected)
					{
						return;
					}

					// The title is the grandparent's name. For an item under a group under a
					// section, the signal carries the section name and the item name.
					var groupCheckUp = _dbRef.CheckUpsRef.CheckUpsById[payload.CheckUp.ParentId.Unwrap()];
					var title = _dbRef.CheckUpsRef.CheckUpsById[groupCheckUp.ParentId.Unwrap()].Name;
					var subtitle = payload.CheckUp.Name;
					Supyrb.Signals.Get<AbcdeSignals.DiseaseHistoryAddSingleActionSignal>()
						.Dispatch(title, subtitle);
					break;
				}
				case CheckTableActionType.Type.PupillaryPhotoreaction: {
					if (!payload.Selected)
					{
						return;
					}

					var groupCheckUp = _dbRef.CheckUpsRef.CheckUpsById[payload.CheckUp.ParentId.Unwrap()];
					Supyrb.Signals.Get<AbcdeSignals.DiseaseHistoryAddSingleActionSignal>()
						.Dispatch(groupCheckUp.Name, payload.CheckUp.Name);
					break;
				}
				// Sent on both selection and deselection. First() needs at least one child. The
				// body is the first grandchild's name, or "-" when the first child has none.
				case CheckTableActionType.Type.Simple:
					Supyrb.Signals.Get<AbcdeSignals.DiseaseHistoryAddSingleActionSignal>()
						.Dispatch(
							payload.CheckUp.Name,
							payload.CheckUp.Children.First().Children?.FirstOrDefault()?.Name ?? "-");
					break;
				// Any type without a case throws. PhysicalExam is deliberately ignored.
				default:
					throw new ArgumentOutOfRangeException();
				case CheckTableActionType.Type.PhysicalExam:
					// nothing to do
					break;
			}
		}
	}

	public class GradingManager
	{
		public readonly DiagnosticReportDataCooker DiagnosticReportDataCooker;
		public readonly PhysiologyReportDataCooker PhysiologyReportDataCooker;

		readonly IReadOnlyCollection<QuestionModel> _questions;
		readonly IReadOnlyCollection<QuestionModel> _diagnose;

		/// <summary>
		/// Private, so the grading-model preparation in New always happens first.
		/// </summary>
		GradingManager(
			Core.Books.V2.Source.CheckTable checkTable,
			DiagnosticData diagnosticData,
			ScenarioData scenarioData,
			DbRef dbRef,
			List<ActionGrade> physiologyGradingModels)
		{
			DiagnosticReportDataCooker = new DiagnosticReportDataCooker(checkTable, diagnosticData, dbRef);
			PhysiologyReportDataCooker = new PhysiologyReportDataCooker(physiologyGradingModels, scenarioData.CommissionCriticalActions);

			_questions = scenarioData.Questions;
			_diagnose = scenarioData.Diagnose;
		}

		/// <summary>
		/// Each failure returns a message string, which converts to the result type. Checks run in
		/// order: the id is present, the table exists, then every grading model's action id
		/// matches.
		/// </summary>
		public static Res<GradingManager> New(Opt<int> checkTableIdOpt, DiagnosticData diagnosticData, ScenarioData scenarioData, DbRef dbRef)
		{
			if (!checkTableIdOpt.IsSome(out var checkTableId))
			{
				return "[GradingManager] Scenario has no check table id!";
			}

			var checkTable = dbRef.SourceLoader.CheckTables.FirstOrDefault(checkTable => checkTable.Id == checkTableId);
			if (checkTable == null)
			{
				return $"[GradingManager] Could not find check table with id {checkTableId}";
			}

			var scenarioActions = scenarioData.Actions.ToSingleList();
			foreach (var gradingModel in scenarioData.Grade)
			{
				// The first unmatched model stops construction. Models handled before it have
				// already been given their reference action.
				var referenceAction = scenarioActions.FirstOrDefault(a => a.Id == gradingModel.ActionId);
				if (referenceAction == null)
				{
					return $"[GradingManager] Could not find reference action model for grading model of type {gradingModel.ActionId}";
				}
				gradingModel.SetReferenceActionModelAndCalculateWeightSum(referenceAction);
			}

			// Exceptions from either cooker's constructor come back as a failed result rather than
			// being thrown.
			try
			{
				return new GradingManager(checkTable, diagnosticData, scenarioData, dbRef, scenarioData.Grade);
			}
			catch (Exception ex)
			{
				return $"[GradingManager] Failed to construct: {ex}";
			}
		}

		public Res<ReportUserAction> RegisterUserPulseAction(
			ActionModel action,
			PulseData data,
			double time,
			IEnumerable<DataRequestModel> activeDataRequests,
			string userName)
		{
			return PhysiologyReportDataCooker.RegisterUserPulseAction(action, data, time, activeDataRequests, userName);
		}

		/// <summary>
		/// Any critical error forces the score to 0. Otherwise the weights are 45% diagnostics, 45%
		/// physiology, 5% questions and 5% diagnosis. An empty question list earns the full 5%.
		/// Example: TotalScore 0.8, physiology 0.6, 3 of 4 questions correct and no diagnosis
		/// questions gives 0.36 + 0.27 + 0.0375 + 0.05 = 0.7175.
		/// </summary>
		public double CalculateTotalPercent()
		{
			if (GetFirstCriticalErrorMessage().IsSome())
			{
				return 0;
			}

			var dhPercent = DiagnosticReportDataCooker.TotalScore * 0.45;
			var phisiologyPercent = PhysiologyReportDataCooker.CalculateTotalPercent() * 0.45;
			var questionsPercent = _questions.Count > 0 ? _questions.Count(q => q.IsCorrect) / (double)_questions.Count * 0.05 : 0.05;
			var diagnosePercent = _diagnose.Count > 0 ? _diagnose.Count(q => q.IsCorrect) / (double)_diagnose.Count * 0.05 : 0.05;

			return dhPercent + phisiologyPercent + questionsPercent + diagnosePercent;
		}

		/// <summary>
		/// Unanswered questions count as incomplete.
		/// </summary>
		public int CalculateIncompleteActions() => DiagnosticReportDataCooker.SkippedActions + PhysiologyReportDataCooker.SkippedActions() + _questions.Count(q => !q.Answered) + _diagnose.Count(q => !q.Answered);

		public int CalculateCompleteActions() => DiagnosticReportDataCooker.CompleteActions + PhysiologyReportDataCooker.CompleteActions() + _questions.Count(q => q.IsCorrect) + _diagnose.Count(q => q.IsCorrect);

		/// <summary>
		/// Only answered but wrong questions count as errors, so a question is counted once across
		/// these three calculators.
		/// </summary>
		public int CalculateErrorActions() => DiagnosticReportDataCooker.ErrorActions + PhysiologyReportDataCooker.ErrorActions() + _questions.Count(q => q.Answered && !q.IsCorrect) + _diagnose.Count(q => q.Answered && !q.IsCorrect);

		/// <summary>
		/// Only physiology contributes timing.
		/// </summary>
		public int CalculateNotInTimeActions() => PhysiologyReportDataCooker.NotInTimeActions();

		public List<string> GetAllHints()
		{
			var dhHints = DiagnosticReportDataCooker.GetAllHints();
			var physiologyHints = PhysiologyReportDataCooker.GetAllHints();
			var result = dhHints.Concat(physiologyHints).ToList();

			// These two fixed hints are the same texts that GetFirstIncompleteActionHint returns
			// for questions and diagnosis.
			result.Add(TextData.Get(614));
			result.Add(TextData.Get(615));

			return result;
		}

		/// <summary>
		/// Priority order is check table, then diagnosis, then physiology grading models, then
		/// questions. The first match wins.
		/// </summary>
		public Opt<string> GetFirstIncompleteActionHint()
		{
			string dhHint;
			if (DiagnosticReportDataCooker.GetFirstIncompleteCheckTableHint().IsSome(out dhHint))
			{
				return dhHint;
			}

			if (_diagnose.Any(q => !q.Answered))
			{
				return TextData.Get(615);
			}

			if (PhysiologyReportDataCooker.GetFirstIncompleteGradingModel().IsSome(out var incompleteGradingModelHint))
			{
				return incompleteGradingModelHint.Hint;
			}

			if (_questions.Any(q => !q.Answered))
			{
				return TextData.Get(614);
			}

			return Opt<string>.None();
		}

		public Opt<List<string>> GetOrderedTriggersForItemsInGroup(int groupTrigger)
		{
			// Takes the first group whose trigger list contains groupTrigger. Groups without
			// triggers are skipped.
			var group = DiagnosticReportDataCooker.Groups.FirstOrDefault(g => g.CheckupIdTriggers.IsSome(out var triggers) && triggers.Contains(groupTrigger));
			if (group == null)
			{
				return Opt<List<string>>.None();
			}

			var result = new List<string>();
			foreach (var item in group.Items)
			{
				// Triggers keep the group's item order. A single item without a trigger throws
				// instead of returning None.
				if (item.Trigger.IsSome(out var itemTrigger))
				{
					result.Add(itemTrigger);
				}
				else
				{
					throw new Exception("[GradingManager] Group item " + item.Name + " in group " + group.Name + " has no trigger!");
				}
			}
			return result;
		}

		/// <summary>
		/// Diagnostic critical errors take precedence over physiology ones.
		/// </summary>
		public Opt<string> GetFirstCriticalErrorMessage()
		{
			if (DiagnosticReportDataCooker.GetFirstCriticalErrorMessage().IsSome(out var dhMessage))
			{
				return dhMessage;
			}
			return PhysiologyReportDataCooker.GetFirstCriticalErrorMessage();
		}

		public void SetDiagnosticCriticalErrors()
		{
			DiagnosticReportDataCooker.SetCriticalErrors();
		}
	}
}
