using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Core.Common;
using Core.Physiology.Internal.Models.Action;
using Core.Physiology.Internal.Models.DataRequest;
using Core.Physiology.Internal.Models.Grading;
using Core.Physiology.Internal.Models.Questions;
using Core.Physiology.Internal.Models.Report;
using Newtonsoft.Json;
using Pulse.Unity;

namespace Core.Physiology.Internal.Grading
{
    /// <summary>
    /// Grades a physiology run: holds one report line per expected action (from the grading file),
    /// fills them with the user's actions as they come, and adds a line for every action that
    /// fills no expected slot. The questions are kept for the report.
    /// </summary>
    public class Grader
    {
        public readonly List<ReportUserAction> ReportActions;
        public readonly IReadOnlyList<QuestionModel> Questions;

        private Grader(List<ReportUserAction> reportActions, IReadOnlyList<QuestionModel> questions)
        {
            ReportActions = reportActions;
            Questions = questions;
        }

        /// <summary>
        /// Reads the grading models (a JSON list) and gives each the action it expects as its
        /// reference. A grading model naming an unknown action fails the whole load.
        /// </summary>
        public static Res<Grader> New(string gradingJson, IEnumerable<ComplexActionModel> actions, IEnumerable<QuestionModel> questions)
        {
            List<ComplexGradingModel> gradingModels;
            try
            {
                gradingModels = JsonConvert.DeserializeObject<List<ComplexGradingModel>>(gradingJson) ?? new List<ComplexGradingModel>();
            }
            catch (Exception e)
            {
                return e;
            }

            var actionList = actions.ToList();
            var reportActions = new List<ReportUserAction>();
            foreach (var gradingModel in gradingModels)
            {
                var action = actionList.FirstOrDefault(a => a.Id == gradingModel.ActionId);
                if (action == null)
                    return $"[Grader] Grading model refers to unknown action {gradingModel.ActionId}";

                if (action.ToImmut().IsErr(out var e, out var reference))
                    return e;

                gradingModel.SetReferenceActionModelAndCalculateWeightSum(reference);
                reportActions.Add(new ReportUserAction { GradingModel = gradingModel, Time = gradingModel.EndTime });
            }

            return new Grader(reportActions, (questions ?? Enumerable.Empty<QuestionModel>()).ToList());
        }

        /// <summary>
        /// Records a user action with a snapshot of the monitor. Among the expected slots for the
        /// same action id, the one this attempt improves most is chosen: an empty slot is filled,
        /// a better attempt replaces the slot's earlier one (which stays listed as ungraded), and
        /// anything else is listed as an ungraded action.
        /// </summary>
        public Res<ReportUserAction> RegisterUserAction(ImmutComplexActionModel action, PulseData data, double time, IEnumerable<DataRequestModel> activeDataRequests)
        {
            if (DataSnapshot.Create(data, activeDataRequests).IsErr(out var e, out var dataSnapshot))
                return e;

            var slot = ReportActions
                .Where(a => a.Gradable && a.GradingModel.ActionId == action.Id)
                .OrderBy(a => a.GetCompleteScore() - ReportUserAction.GetCompleteScore(a.GradingModel, action, time))
                .FirstOrDefault();

            if (slot != null)
            {
                if (slot.ActionModel == null)
                {
                    slot.ActionModel = action;
                    slot.Time = time;
                    slot.DataSnapshot = dataSnapshot;
                    return slot;
                }

                if (slot.GetCompleteScore() < ReportUserAction.GetCompleteScore(slot.GradingModel, action, time))
                {
                    ReportActions.Add(new ReportUserAction { ActionModel = slot.ActionModel, Time = slot.Time, DataSnapshot = slot.DataSnapshot });
                    slot.ActionModel = action;
                    slot.Time = time;
                    slot.DataSnapshot = dataSnapshot;
                    return slot;
                }
            }

            var ungraded = new ReportUserAction { ActionModel = action, Time = time, DataSnapshot = dataSnapshot };
            ReportActions.Add(ungraded);
            return ungraded;
        }

        /// <summary>
        /// The first expected action, in grading-file order, that is still missing or wrong.
        /// </summary>
        public Opt<ComplexGradingModel> GetFirstIncompleteGradingModel()
        {
            var first = ReportActions.FirstOrDefault(ra => ra.Gradable && (ra.Error() || ra.NotDone()));
            return first == null ? Opt<ComplexGradingModel>.None() : Opt<ComplexGradingModel>.Some(first.GradingModel);
        }

        /// <summary>
        /// Sum of the lines' floored scores (extras count through their penalty), floored at zero
        /// and divided by the number of expected actions; 0 when nothing is expected.
        /// </summary>
        public double CalculateTotalPercent()
        {
            var totalCount = ReportActions.Count(a => a.Gradable);
            if (totalCount == 0)
                return 0;

            return Math.Max(ReportActions.Sum(a => a.GetCompletePercentageFloorZero()), 0) / totalCount;
        }

        public string CalculateCompleteActions()
        {
            return ReportActions.Count(ra => ra.Done()).ToString(CultureInfo.InvariantCulture);
        }

        public string CalculateIncompleteActions()
        {
            return ReportActions.Count(ra => ra.NotDone()).ToString(CultureInfo.InvariantCulture);
        }

        public string CalculateErrorActions()
        {
            return ReportActions.Count(ra => ra.Error()).ToString(CultureInfo.InvariantCulture);
        }

        public string CalculateNotInTimeActions()
        {
            return ReportActions.Count(ra => ra.NotInTime()).ToString(CultureInfo.InvariantCulture);
        }
    }
}
