/*
 * Grades a physiology scenario in two ways. First, diagnostic groups form a tree of items, and
 * each level's completion is the mean of its children; leaf items score 1 only when the user's
 * check-up matches the required one. Second, ReportUserAction pairs an expected action
 * (ActionGrade) with what the user actually did, and classifies it as done, error, not in time or
 * not done. PhysiologyReportDataCooker creates one slot per grading model. Each registered action
 * fills or improves the best-matching slot, or else is recorded as an ungraded entry. The cooker
 * also dispatches ActionStartedSignal naming the next incomplete action, and computes totals from
 * the slot list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Abcde.Diagnostic;
using Core.Abcde.Models.ActionModels;
using Core.Abcde.Models.Grades;
using Core.Common;
using Core.Physiology;
using Core.Physiology.Internal.Models.DataRequest;
using Core.Physiology.Internal.Models.Questions;
using Core.Physiology.Internal.Models.Report;
using Core.Physiology.Internal.Report;
using Pulse.Unity;
using UnityEngine;

namespace Core.Abcde.Grading
{
    public class ReportDiagnosticGroup
    {
        public readonly List<ReportDiagnosticGroupItem> Items;
        public readonly string Name;
        public readonly int Index;
        public readonly Opt<int[]> CheckupIdTriggers;

        public ReportDiagnosticGroup(List<ReportDiagnosticGroupItem> items, string name, int index,
            Opt<int[]> checkupIdTriggers)
        {
            Items = items;
            Name = name;
            Index = index;
            CheckupIdTriggers = checkupIdTriggers;
        }

        /// <summary>
        /// This is the mean of the item fractions scaled to percent. For example, items at 1 and
        /// 0.5 give 75. With no items, the double division 0/0 gives NaN, so Complete is false.
        /// </summary>
        public double Percentage => Items.Sum(i => i.GetPercentage()) / Items.Count * 100;

        /// <summary>
        /// The tolerance is Mathf.Epsilon, so the percentage must be effectively exactly 100.
        /// </summary>
        public bool Complete => Math.Abs(Percentage - 100) < Mathf.Epsilon;
    }

    public abstract class ReportDiagnosticGroupItem
    {
        public readonly string Name;
        public readonly int[] SubIndex;
        public readonly Opt<string> Trigger;

        protected ReportDiagnosticGroupItem(string name, int[] subIndex, Opt<string> trigger)
        {
            Name = name;
            SubIndex = subIndex;
            Trigger = trigger;
        }

        public abstract double GetPercentage();

        /// <summary>
        /// Combines Name and each SubIndex entry in order; a null SubIndex hashes only the name.
        /// System.HashCode is seeded per process, so values differ between runs and must not be
        /// persisted.
        /// </summary>
        public int GenerateHash()
        {
            var hash = new HashCode();
            hash.Add(Name);
            if (SubIndex != null)
            {
                foreach (var s in SubIndex)
                {
                    hash.Add(s);
                }
            }

            return hash.ToHashCode();
        }
    }

    public class ReportDiagnosticSubGroup : ReportDiagnosticGroupItem
    {
        public readonly List<ReportDiagnosticGroupItem> Items;

        public ReportDiagnosticSubGroup(string name, int[] subIndex, List<ReportDiagnosticGroupItem> items,
            Opt<string> trigger) : base(name, subIndex, trigger)
        {
            Items = items;
        }

        /// <summary>
        /// Averages the children, which may themselves be subgroups. For example, items [1,
        /// subgroup(1, 0)] give (1 + 0.5) / 2 = 0.75. An empty Items list gives NaN.
        /// </summary>
        public override double GetPercentage()
        {
            double percentage = 0;
            foreach (var item in Items)
            {
                percentage += item.GetPercentage();
            }

            return percentage / Items.Count;
        }
    }

    public class ReportDiagnosticSubGroupForExam : ReportDiagnosticSubGroup
    {
        public bool Visited = false;
        public readonly string TargetCheckUpId;
        public Opt<string> CriticalError = Opt<string>.None();

        public ReportDiagnosticSubGroupForExam(string name, int[] subIndex, List<ReportDiagnosticGroupItem> items,
            string targetCheckUpId, Opt<string> trigger) : base(name, subIndex, items, trigger)
        {
            TargetCheckUpId = targetCheckUpId;
        }

        /// <summary>
        /// Marks the item visited only when the id matches. Nothing in this class sets Visited back
        /// to false.
        /// </summary>
        public bool TrySetVisited(string targetCheckUpId)
        {
            if (TargetCheckUpId != targetCheckUpId)
            {
                return false;
            }

            Visited = true;
            return true;
        }
    }

    public class ReportDiagnosticEndItem : ReportDiagnosticGroupItem
    {
        public readonly string TargetCheckUpId;
        public readonly string RequiredCheckUpId;
        public readonly double Grade;
        /// <summary>
        /// Null means the user has not answered yet. Icon, IsSkipped and GetPercentage all depend
        /// on this.
        /// </summary>
        private string _actualCheckUpId = null;
        private readonly Opt<string> _customHint;
        public Opt<string> CriticalError = Opt<string>.None();

        /// <summary>
        /// Grey when nothing has been answered, red when the answer differs from RequiredCheckUpId,
        /// and green when it matches.
        /// </summary>
        public ReportAttributeLineViewController.DetailIconType Icon
        {
            get
            {
                if (_actualCheckUpId is null)
                {
                    return ReportAttributeLineViewController.DetailIconType.Grey;
                }

                if (_actualCheckUpId != RequiredCheckUpId)
                {
                    return ReportAttributeLineViewController.DetailIconType.Red;
                }

                return ReportAttributeLineViewController.DetailIconType.Green;
            }
        }

        /// <summary>
        /// The full Grade is awarded only for a matching answer; any other answer scores 0.
        /// </summary>
        public double ActualGrade => RequiredCheckUpId == _actualCheckUpId ? Grade : 0;

        public bool IsDone => _actualCheckUpId == RequiredCheckUpId;

        public bool IsSkipped => _actualCheckUpId is null;

        public bool IsError => !IsDone && !IsSkipped;

        /// <summary>
        /// Falls back to the item's Name when no custom hint was given.
        /// </summary>
        public string Hint => _customHint.IsSome(out var customHint) ? customHint : Name;

        public ReportDiagnosticEndItem(Opt<string> trigger, double grade, string name, int[] subIndex,
            string targetCheckUpId, string requiredCheckUpId, Opt<string> customHint) : base(name, subIndex, trigger)
        {
            Grade = grade;
            TargetCheckUpId = targetCheckUpId;
            RequiredCheckUpId = requiredCheckUpId;
            _customHint = customHint;
        }

        /// <summary>
        /// Each call replaces the previous answer. The return value says whether the new answer
        /// matches the required one.
        /// </summary>
        public bool SetActualCheckUpId(string id)
        {
            _actualCheckUpId = id;
            return _actualCheckUpId == RequiredCheckUpId;
        }

        /// <summary>
        /// Scores a leaf as 1 or 0 through Icon, so only a green (matching) answer counts.
        /// </summary>
        public override double GetPercentage()
        {
            return Icon == ReportAttributeLineViewController.DetailIconType.Green ? 1 : 0;
        }
    }

    public interface ICorrectableAction
    {
        bool Gradable();

        bool Error();

        Opt<string> Hint();
    }

    public class SimpleCorrectableAction : ICorrectableAction
    {
        private readonly bool _gradable;
        private readonly bool _error;
        private readonly Opt<string> _hint;

        public bool Gradable() => _gradable;

        public bool Error() => _error;

        public Opt<string> Hint() => _hint;

        private SimpleCorrectableAction(bool gradable, bool error, Opt<string> hint)
        {
            _gradable = gradable;
            _error = error;
            _hint = hint;
        }

        /// <summary>
        /// Both factories produce gradable actions whose error flag is the inverse of the
        /// validation result.
        /// </summary>
        public static SimpleCorrectableAction FromCheckUpValidationResult(bool result)
        {
            return new SimpleCorrectableAction(true, !result, Opt<string>.None());
        }

        public static SimpleCorrectableAction FromAnswerValidation(bool correct)
        {
            return new SimpleCorrectableAction(true, !correct, Opt<string>.None());
        }
    }

    /// <summary>
    /// A gradable instance holds a GradingModel, which is the expected action. An ungraded instance
    /// records something the user did that fills no slot. For a gradable slot, exactly one of
    /// NotDone, Error, Done and NotInTime holds: no snapshot; wrong id or parameters; correct and
    /// in time; correct but late or early.
    /// </summary>
    public class ReportUserAction : ICorrectableAction
    {
        public DataSnapshot DataSnapshot;
        public ActionModel ActionSnapshot;
        public double Time;
        public ActionGrade GradingModel;
        public Opt<string> CriticalError = Opt<string>.None();

        /// <summary>
        /// Exposed as a property; the ICorrectableAction method of the same name is implemented
        /// explicitly below so both can coexist.
        /// </summary>
        public bool Gradable => GradingModel is not null;

        public bool Done()
        {
            if (!Gradable)
            {
                return false;
            }

            if (ActionSnapshot is null)
            {
                return false;
            }

            if (!SelfTimeInRange())
            {
                return false;
            }

            return AreParametersCorrect();
        }

        public bool NotDone()
        {
            if (!Gradable)
            {
                return false;
            }

            return ActionSnapshot is null;
        }

        bool ICorrectableAction.Gradable()
        {
            return Gradable;
        }

        /// <summary>
        /// Only the action id and parameters decide this; timing is handled by NotInTime.
        /// </summary>
        public bool Error()
        {
            if (!Gradable)
            {
                return false;
            }

            if (ActionSnapshot is null)
            {
                return false;
            }

            return !AreParametersCorrect();
        }

        public Opt<string> Hint()
        {
            if (GradingModel == null)
            {
                return Opt<string>.None();
            }

            if (GradingModel.Hint.IsNullOrEmpty())
            {
                return Opt<string>.None();
            }

            return GradingModel.Hint;
        }

        public bool NotInTime()
        {
            if (!Gradable)
            {
                return false;
            }

            if (ActionSnapshot is null)
            {
                return false;
            }

            if (!AreParametersCorrect())
            {
                return false;
            }

            return !SelfTimeInRange();
        }

        /// <summary>
        /// An ungraded action the user performed contributes a penalty of -0.05. Otherwise the
        /// score is floored at 0, so an unperformed slot (score -2) adds 0.
        /// </summary>
        public double GetCompletePercentageFloorZero()
        {
            if (!Gradable && ActionSnapshot is not null)
            {
                return -0.05;
            }

            return Math.Max(GetCompleteScore(GradingModel, ActionSnapshot, Time), 0);
        }

        public double GetCompleteScore()
        {
            return GetCompleteScore(GradingModel, ActionSnapshot, Time);
        }

        /// <summary>
        /// Returns 0 when there is no grading model and -2 when the action was not performed;
        /// otherwise the grading model computes the score.
        /// </summary>
        public static double GetCompleteScore(ActionGrade gradingModel, ActionModel actionModel, double time)
        {
            if (gradingModel is null)
            {
                return 0.0;
            }

            if (actionModel is null)
            {
                return -2;
            }

            return gradingModel.CalculateScore(actionModel, time);
        }

        /// <summary>
        /// Dereferences both GradingModel and ActionSnapshot, so callers check Gradable and the
        /// snapshot first.
        /// </summary>
        private bool AreParametersCorrect()
        {
            return GradingModel.ActionId == ActionSnapshot.Id && GradingModel.Matches(ActionSnapshot);
        }

        public bool SelfTimeInRange()
        {
            return this.CheckTime(Time);
        }

        public bool CheckTime(double time)
        {
            return CheckTime(GradingModel, time);
        }

        /// <summary>
        /// The window is inclusive at both ends. For example, with Time 60 and EndTime 120, the
        /// times 60 and 120 pass and 121 fails.
        /// </summary>
        public static bool CheckTime(ActionGrade gradingModel, double time)
        {
            return gradingModel.Time <= time && time <= gradingModel.EndTime;
        }

        public string TimePretty()
        {
            var ts = TimeSpan.FromSeconds(Time);
            return $"{ts:hh\\:mm\\:ss}";
        }

        /// <summary>
        /// Hashes the snapshot and its time, so the same action moved to a different slot or time
        /// gets a different key in CompletedByUsers.
        /// </summary>
        public int GenerateHash()
        {
            var hash = new HashCode();
            hash.Add(ActionSnapshot);
            hash.Add(Time);
            return hash.ToHashCode();
        }

        /// <summary>
        /// Clears the critical error once the slot is done. Otherwise it uses the grading model's
        /// omission error, which may be None.
        /// </summary>
        public void UpdateOmissionCriticalError()
        {
            if (!Gradable)
            {
                return;
            }

            if (Done())
            {
                CriticalError = Opt<string>.None();
                return;
            }

            CriticalError = GradingModel.CriticalError;
        }

        /// <summary>
        /// Uses the first listed commission error whose action id and parameters match. This
        /// dereferences ActionSnapshot, so it needs a performed action.
        /// </summary>
        public void UpdateCommissionCriticalError(List<CommissionCriticalError> allCommissionErrors)
        {
            var commissionCriticalError = allCommissionErrors.FirstOrDefault(error =>
                error.ActionId == ActionSnapshot.Id && error.Matches(ActionSnapshot));

            if (commissionCriticalError != null)
            {
                CriticalError = commissionCriticalError.CriticalError;
                return;
            }

            CriticalError = Opt<string>.None();
        }
    }

    public class PhysiologyReportDataCooker
    {
        public readonly List<ReportUserAction> ReportActions;
        /// <summary>
        /// Keyed by ReportUserAction.GenerateHash, each value is the set of sender names that
        /// performed that action.
        /// </summary>
        private readonly Dictionary<int, HashSet<string>> _completedByUsers;
        public IReadOnlyDictionary<int, HashSet<string>> CompletedByUsers => _completedByUsers;
        private readonly List<CommissionCriticalError> _commissionCriticalActions;

        /// <summary>
        /// Each slot starts with Time set to its EndTime and carries the model's critical error. An
        /// unperformed slot therefore reports its omission error until it is filled.
        /// </summary>
        public PhysiologyReportDataCooker(List<ActionGrade> gradingModels,
            List<CommissionCriticalError> commissionCriticalActions)
        {
            _commissionCriticalActions = commissionCriticalActions;
            ReportActions =
                new List<ReportUserAction>(gradingModels.Select(model => new ReportUserAction
                    { GradingModel = model, Time = model.EndTime, CriticalError = model.CriticalError }));
            _completedByUsers = new Dictionary<int, HashSet<string>>();
        }

        public Res<ReportUserAction> RegisterUserPulseAction(
            ActionModel action,
            PulseData data,
            double time,
            IEnumerable<DataRequestModel> activeDataRequests,
            string senderName)
        {
            // If the data snapshot fails, the error is returned and nothing is recorded.
            if (DataSnapshot.Create(data, activeDataRequests).IsErr(out var e, out var dataSnapshot))
            {
                return e;
            }

            // Picks the slot with the same action id where the new action improves most on the
            // current score. For example, slot A at -2 that would score 5 gives -7, and slot B at
            // 4 that would score 5 gives -1, so A is chosen. OrderBy is stable, so ties keep list
            // order.
            var gradableAction = ReportActions
                .Where(a => a.Gradable && a.GradingModel.ActionId == action.Id)
                .OrderBy(a => a.GetCompleteScore() - ReportUserAction.GetCompleteScore(a.GradingModel, action, time))
                .FirstOrDefault();

            // If the chosen drug or substance compound differs from what the slot expects, the
            // slot is rejected and the action is recorded as ungraded below.
            if (gradableAction is not null && !SubstanceActionDrugError(action, gradableAction.GradingModel.Matchers))
            {
                if (gradableAction.ActionSnapshot is null)
                {
                    gradableAction.ActionSnapshot = action;
                    gradableAction.Time = time;
                    gradableAction.DataSnapshot = dataSnapshot;
                    gradableAction.UpdateOmissionCriticalError();
                    AddCompletedByUser(gradableAction, senderName);
                    // Announces the next incomplete action id, or "AllActionModelsCompleted" when
                    // every gradable slot is done or only late. This signal is sent only when an
                    // empty slot is filled.
                    if (GetFirstIncompleteGradingModel().IsSome(out var triggerGradingModel))
                    {
                        Supyrb.Signals.Get<AbcdeSignals.ActionStartedSignal>()
                            .Dispatch(triggerGradingModel.ActionId, nameof(RegisterUserPulseAction));
                    }
                    else
                    {
                        Supyrb.Signals.Get<AbcdeSignals.ActionStartedSignal>()
                            .Dispatch("AllActionModelsCompleted", nameof(RegisterUserPulseAction));
                    }

                    return gradableAction;
                }

                var currentScore = gradableAction.GetCompleteScore();
                var newScore = ReportUserAction.GetCompleteScore(gradableAction.GradingModel, action, time);
                // On a higher score, the slot's previous attempt is kept as an ungraded entry with
                // no critical error, and the slot takes the new action. If the score is not
                // higher, control falls through and the new action itself is recorded as ungraded.
                if (currentScore < newScore)
                {
                    var newAction = new ReportUserAction
                    {
                        ActionSnapshot = gradableAction.ActionSnapshot,
                        Time = gradableAction.Time,
                        DataSnapshot = gradableAction.DataSnapshot,
                        CriticalError = Opt<string>.None()
                    };
                    ReportActions.Add(newAction);
                    gradableAction.ActionSnapshot = action;
                    gradableAction.Time = time;
                    gradableAction.DataSnapshot = dataSnapshot;
                    gradableAction.UpdateOmissionCriticalError();
                    AddCompletedByUser(gradableAction, senderName);
                    return gradableAction;
                }
            }

            var notGradableAction = new ReportUserAction
            {
                ActionSnapshot = action, DataSnapshot = dataSnapshot, Time = time
            };
            // Ungraded entries can carry a commission critical error when they match one of the
            // configured commission errors.
            notGradableAction.UpdateCommissionCriticalError(_commissionCriticalActions);
            ReportActions.Add(notGradableAction);
            AddCompletedByUser(notGradableAction, senderName);
            return notGradableAction;
        }

        public Opt<ActionGrade> GetFirstIncompleteGradingModel()
        {
            var gradables = ReportActions.Where(ra => ra.Gradable).ToList();
            if (!gradables.Any())
            {
                return Opt<ActionGrade>.None();
            }

            // Returns the first gradable slot in list order that is wrong or not yet performed. A
            // slot that is correct but outside its time window does not count as incomplete here.
            var firstIncompleted = gradables.FirstOrDefault(ra => ra.Error() || ra.NotDone());
            return firstIncompleted is null ? Opt<ActionGrade>.None() : firstIncompleted.GradingModel;
        }

        public List<string> GetAllHints()
        {
            // Hints are taken as stored, so null or empty hints are also included in the list.
            return ReportActions
                .Where(ra => ra.Gradable)
                .Select(ra => ra.GradingModel.Hint)
                .ToList();
        }

        public int SkippedActions()
        {
            return ReportActions.Count(ra => ra.NotDone());
        }

        public double CalculateTotalPercent()
        {
            double percent = 0;
            var totalCount = ReportActions.Count(a => a.Gradable);
            if (totalCount > 0)
            {
                // Sums every entry, including -0.05 penalties for ungraded actions, floors the sum
                // at 0 and divides by the number of gradable slots. For example, slot scores 1 and
                // 0 plus one ungraded action give (1 + 0 - 0.05) / 2 = 0.475.
                percent = Math.Max(ReportActions.Sum(a => a.GetCompletePercentageFloorZero()), 0) / totalCount;
            }

            return percent;
        }

        public int CompleteActions()
        {
            return ReportActions.Count(ra => ra.Done());
        }

        public int ErrorActions()
        {
            // Counts an entry once if it is wrong or has any critical error, including omission
            // errors on unperformed slots.
            return ReportActions.Count(ra => ra.Error() || ra.CriticalError.IsSome());
        }

        public int NotInTimeActions()
        {
            return ReportActions.Count(ra => ra.NotInTime());
        }

        /// <summary>
        /// For actions whose pulse actions include a substance bolus or infusion, walks the chain
        /// of selections leading to the drug or compound selection alongside the matching nested
        /// matchers. It returns true at the first selected option that differs from the matcher.
        /// First() throws if no matcher has the selection's id.
        /// </summary>
        private static bool SubstanceActionDrugError(ActionModel snapshot, List<ParameterMatcher> matchers)
        {
            var properties = new Dictionary<string, string>
            {
                { "SESubstanceBolus", "Drugs" },
                { "SESubstanceInfusion", "Drugs" },
                { "SESubstanceCompoundInfusion", "SubstanceCompound" }
            };

            foreach (var propKeyPulseAction in properties.Keys.Where(a => snapshot.PulseActions.Contains(a)))
            {
                var selectionTitleName = properties[propKeyPulseAction];
                if (FindSelectionChained(selectionTitleName, snapshot.Selections).IsSome(out var selections))
                {
                    var ms = matchers;
                    foreach (var selection in selections)
                    {
                        var matcher = ms.First(m => m.Id == selection.Id);
                        if (matcher.SelectedOptionId != selection.SelectedOrFirstOption.Id)
                        {
                            return true;
                        }

                        ms = matcher.SelectedOptionMatchers;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Searches depth-first, following only each selection's selected or first option. On
        /// success it returns the path from the top-level selection down to the one with the given
        /// id.
        /// </summary>
        private static Opt<List<SelectionModel>> FindSelectionChained(string selectionId,
            IReadOnlyCollection<SelectionModel> selections)
        {
            foreach (var selectionModel in selections)
            {
                if (selectionModel.Id == selectionId)
                {
                    return new List<SelectionModel>
                        {
                            selectionModel
                        }
                        .ToOpt();
                }

                if (selectionModel.SelectedOrFirstOption is { } option &&
                    FindSelectionChained(selectionId, option.Selections).IsSome(out var sels))
                {
                    return sels
                        .Prepend(selectionModel)
                        .ToList()
                        .ToOpt();
                }
            }

            return Opt<List<SelectionModel>>.None();
        }

        /// <summary>
        /// Skips null actions and null senders. An existing hash gains the sender, and TryAdd
        /// creates a new set only when the hash is not present yet.
        /// </summary>
        private void AddCompletedByUser(ReportUserAction action, string senderName)
        {
            if (action is null || senderName is null)
            {
                return;
            }

            var actionHash = action.GenerateHash();
            if (_completedByUsers.TryGetValue(actionHash, out var users))
            {
                users.Add(senderName);
            }

            _completedByUsers.TryAdd(actionHash, new() { senderName });
        }

        /// <summary>
        /// Returns the message of the first entry in list order that has one, which places slot
        /// errors ahead of later ungraded entries.
        /// </summary>
        public Opt<string> GetFirstCriticalErrorMessage()
        {
            foreach (var userAction in ReportActions)
            {
                if (userAction.CriticalError.IsSome(out var message))
                {
                    return message;
                }
            }

            return Opt<string>.None();
        }
    }
}
