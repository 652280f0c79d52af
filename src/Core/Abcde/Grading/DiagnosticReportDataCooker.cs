/*
 * Builds a numbered tree of report groups from the check-table actions and keeps it in step with
 * the diagnostic session. The constructor turns each level-0 action into a group, and each later
 * action into an end item, a dialog subgroup or a physical-exam subgroup, then subscribes to
 * check-up toggles. Each selected toggle is routed by check-up type to the matching end item or
 * exam subgroup, which records the chosen id and the users who completed it. A correct answer then
 * dispatches signals naming the next incomplete action, while score properties, hint lookups and
 * critical-error marking walk the same tree recursively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Abcde.Diagnostic;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Supyrb;
using static Core.Common.Extensions;
using static Core.Abcde.Grading.CheckTableActionType;
using Type = Core.Abcde.Grading.CheckTableActionType.Type;

namespace Core.Abcde.Grading
{
    public class DiagnosticReportDataCooker
    {
        /// <summary>
        /// Used only when GenerateReportGroupItems passes it to TriggerCheckUpType to resolve a
        /// check-up's type.
        /// </summary>
        private readonly DbRef _dbRef;
        private readonly DiagnosticData _diagnosticData;
        private readonly CheckTable _checkTable;
        /// <summary>
        /// Assigned once in the constructor; toggles later change state inside its items, not the
        /// list itself.
        /// </summary>
        public readonly List<ReportDiagnosticGroup> Groups;
        /// <summary>
        /// Keyed by an item's GenerateHash value, holding the sender names credited for it;
        /// AddCompletedByUser fills it both for a matched end item and for the top-level item that
        /// contains it.
        /// </summary>
        private readonly Dictionary<int, HashSet<string>> _completedByUsers;

        public IReadOnlyDictionary<int, HashSet<string>> CompletedByUsers => _completedByUsers;

        public int CompleteActions => AllEndItems.Count(i => i.IsDone);

        public int SkippedActions => AllEndItems.Count(i => i.IsSkipped);

        /// <summary>
        /// End items that failed or carry a critical error, plus exam subgroups with a critical
        /// error; SetCriticalErrors is what copies critical errors onto items here.
        /// </summary>
        public int ErrorActions => AllEndItems.Count(i => i.IsError || i.CriticalError.IsSome()) + AllSubGroupsForExam.Count(i => i.CriticalError.IsSome());

        public double TotalScore
        {
            get
            {
                // Materialised once so both sums walk one snapshot rather than re-running the
                // recursive flattening twice.
                var items = AllEndItems.ToList();
                var totalGrade = items.Sum(i => i.Grade);
                var totalActualGrade = items.Sum(i => i.ActualGrade);

                // Earned grade over possible grade, e.g. grades 2, 2 and 4 with actual grades 2, 0
                // and 4 give 6 over 8.
                return totalActualGrade / totalGrade;
            }
        }

        /// <summary>
        /// Flattens the tree depth first into end items, including those under exam subgroups,
        /// because an exam subgroup falls into the general subgroup case of ExtractEndItems.
        /// </summary>
        private IEnumerable<ReportDiagnosticEndItem> AllEndItems => Groups.SelectMany(g => g.Items).Select(ExtractEndItems).SelectMany<IEnumerable<ReportDiagnosticEndItem>, ReportDiagnosticEndItem>(i => i);
        
        /// <summary>
        /// Finds exam subgroups at any depth; the walk stops at an exam subgroup and does not look
        /// for others nested inside it.
        /// </summary>
        private IEnumerable<ReportDiagnosticSubGroupForExam> AllSubGroupsForExam => Groups.SelectMany(g => g.Items).Select(ExtractSubgroupsForExam).SelectMany<IEnumerable<ReportDiagnosticSubGroupForExam>, ReportDiagnosticSubGroupForExam>(i => i);

        private static IEnumerable<ReportDiagnosticEndItem> ExtractEndItems(ReportDiagnosticGroupItem item)
        {
            switch (item)
            {
                case ReportDiagnosticEndItem endItem:
                    return new[] { endItem };
                case ReportDiagnosticSubGroup subGroup:
                    return subGroup.Items.SelectMany(ExtractEndItems);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static IEnumerable<ReportDiagnosticSubGroupForExam> ExtractSubgroupsForExam(ReportDiagnosticGroupItem item)
        {
            switch (item)
            {
                case ReportDiagnosticEndItem:
                    return Array.Empty<ReportDiagnosticSubGroupForExam>();
                // Must precede the general subgroup case, since an exam subgroup is also a
                // subgroup.
                case ReportDiagnosticSubGroupForExam subGroupForExam:
                    return new[] { subGroupForExam };
                case ReportDiagnosticSubGroup subGroup:
                    return subGroup.Items.SelectMany(ExtractSubgroupsForExam);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        public DiagnosticReportDataCooker(CheckTable checkTable, DiagnosticData diagnosticData, DbRef dbRef)
        {
            _dbRef = dbRef;
            _diagnosticData = diagnosticData;
            _checkTable = checkTable;
            Groups = BuildGroups();
            _diagnosticData.OnCheckUpToggle += OnCheckUpToggle;
            _completedByUsers = new Dictionary<int, HashSet<string>>();
        }

        /// <summary>
        /// Walks actions in check-table order: a level-0 action opens a new group numbered from 1,
        /// and every later action joins the most recently opened group, so the table has to start
        /// with a level-0 action while groupItems is still null.
        /// </summary>
        private List<ReportDiagnosticGroup> BuildGroups()
        {
            var groups = new List<ReportDiagnosticGroup>();

            var groupCounter = 0;
            List<ReportDiagnosticGroupItem> groupItems = null;
            
            foreach (var action in _checkTable.Actions)
            {
                if (action.Level == 0)
                {
                    groupItems = new List<ReportDiagnosticGroupItem>();
                    groupCounter++;
                    var diagnosticGroup = new ReportDiagnosticGroup(groupItems, action.Name, groupCounter, action.CheckupIdTriggers);
                    groups.Add(diagnosticGroup);
                }
                else
                {
                    var reportGroupItem = GenerateReportGroupItems(action, groupItems, new List<int> { groupCounter });
                    // Actions without exactly one check-up trigger yield null and are left out of
                    // the report.
                    if (reportGroupItem != null)
                    {
                        groupItems.Add(reportGroupItem);
                    }
                }
            }

            return groups;
        }

        private ReportDiagnosticGroupItem GenerateReportGroupItems(CheckTableAction action, List<ReportDiagnosticGroupItem> currentGroupItems, List<int> prevIndices)
        {
            // Only actions with exactly one check-up trigger get a report item; the item's shape
            // then follows the type that TriggerCheckUpType resolves for that check-up.
            if (!action.CheckupIdTriggers.IsSome(out var checkupIdTriggers)) return null;
            if (checkupIdTriggers.Length != 1) return null;

            var checkupIdStr = checkupIdTriggers.First().ToString();
            // Appends the item's 1-based position in its group, so the third item of group 2 gets
            // indices [2, 3]; the list is extended in place before being passed down.
            prevIndices.Add(currentGroupItems.Count + 1);
            var checkup = _diagnosticData.ScenarioRuntimeData.CheckUpsById[checkupIdStr];

            if (!TriggerCheckUpType(checkup, _dbRef, _diagnosticData.Status).IsSome(out var actionType)) throw new Exception("Failed to GenerateReportGroupItems for checkup with id " + checkup.Id + ", cannot determine checkup type");
            switch (actionType)
            {
                case Type.Complaint:
                    return GenerateReportItemForDialog(action, checkup, prevIndices);
                case Type.PhysicalExamPoint:
                    return GenerateReportItemForPhysicalExam(action, checkup, prevIndices);
                case Type.Research:
                case Type.PupillaryPhotoreaction:
                    // Research and pupillary check-ups need at least one child.
                    var child = checkup.Children.FirstOrDefault();
                    if (child == null) throw new Exception("Failed to GenerateReportGroupItems for Research checkup with id " + checkup.Id + ", it must contain at least one child");

                    // With one child, an action named Blood test and a child named CBC give the
                    // label Blood test: CBC and wait for the child; with several children the
                    // label is just the action name and the research check-up itself is the
                    // required id.
                    var name = action.Name + ": " + child.Name;
                    var groupChildren = checkup.Children.Count > 1;
                    string requiredCheckUpId = child.Id;
                    if (groupChildren)
                    {
                        name = action.Name;
                        requiredCheckUpId = checkup.Id;
                    }

                    return new ReportDiagnosticEndItem(checkupIdStr, action.Grade.OrElse(0), name, prevIndices.ToArray(), checkup.Id, requiredCheckUpId, action.Name);
                case Type.ShowImageOnce:
                    var image = checkup.Children.FirstOrDefault();
                    // The first child is the image and its first child is the check-up to wait
                    // for; Validate routes toggles of that grandchild through its parent, which is
                    // the image id passed here.
                    if (image == null) throw new Exception("Failed to GenerateReportGroupItems for ShowImageOnce checkup with id " + checkup.Id + ", it must contain only one child");
                    var imageChild = image.Children.FirstOrDefault();
                    if (imageChild == null) throw new Exception("Failed to GenerateReportGroupItems for ShowImageOnce checkup with id " + checkup.Id + ", it must contain only one child and only one grand child");

                    return new ReportDiagnosticEndItem(checkupIdStr, action.Grade.OrElse(0), action.Name, prevIndices.ToArray(), image.Id, imageChild.Id, Opt<string>.None());
                case Type.Simple:
                    // A simple check-up is both matched and required by its own id.
                    return new ReportDiagnosticEndItem(checkupIdStr, action.Grade.OrElse(0), action.Name, prevIndices.ToArray(), checkup.Id, checkup.Id, Opt<string>.None());
                default:
                    throw new Exception("Failed to GenerateReportGroupItems for checkup with id " + checkup.Id + ", invalid  checkup type " + actionType);
            }
        }

        /// <summary>
        /// Recursively lays out a dialog: each sentence becomes an end item, and the subgroups of
        /// its continuations follow it as siblings in the same list rather than nested under it.
        /// </summary>
        private static ReportDiagnosticGroupItem GenerateReportItemForDialog(CheckTableAction action, CheckUpRef question, List<int> prevIndices)
        {
            var children = new List<ReportDiagnosticGroupItem>();
            var indexCounter = 1;
            foreach (var sentence in question.Children)
            {
                var indices = new List<int>(prevIndices) { indexCounter++};
                // Only sentences directly under the complaint root carry the action name as hint,
                // which is what hint lookups later match to check-table actions.
                var hint = question.Id == Status.ComplaintRootCheckUpId ? action.Name : string.Empty;
                children.Add(new ReportDiagnosticEndItem(sentence.Id, action.Grade.OrElse(0), sentence.Name, indices.ToArray(), sentence.Id, sentence.Id, hint));

                if (!sentence.Children.Any()) continue;

                var subChildren = new List<ReportDiagnosticGroupItem>();
                foreach (var continuation in sentence.Children)
                {
                    // Each continuation shifts the last index and bumps the counter, so with
                    // prevIndices [1, 2] sentence A is [1, 2, 1], its two continuations [1, 2, 2]
                    // and [1, 2, 3], and the next sentence [1, 2, 4]; the recursive call copies
                    // the list before use, so later increments leave built arrays intact.
                    indices[^1]++;
                    indexCounter++;

                    subChildren.Add(GenerateReportItemForDialog(action, continuation, indices));
                }
                    
                children.AddRange(subChildren);
            }

            return new ReportDiagnosticSubGroup(question.Name, prevIndices.ToArray(), children, question.Id);
        }

        /// <summary>
        /// Builds one exam subgroup for a status check-up, giving each status point an equal share
        /// of the action's grade.
        /// </summary>
        private static ReportDiagnosticGroupItem GenerateReportItemForPhysicalExam(CheckTableAction action, CheckUpRef statusCheckUp, List<int> prevIndices)
        {
            var statusItems = new List<ReportDiagnosticGroupItem>();
            var checkupType = new ReportDiagnosticSubGroupForExam(action.Name, prevIndices.ToArray(), statusItems, statusCheckUp.Id, statusCheckUp.Id);
            var childrenCount = statusCheckUp.Children.Count;
            // e.g. grade 6 over 3 status points gives each point 2.
            var statusGrade = (action.Grade.OrElse(0) / childrenCount);

            foreach (var item in statusCheckUp.Children)
            {
                var itemIndices = new List<int>(prevIndices) { statusItems.Count + 1 };

                switch (item.Children.Count)
                {
                    case 0:
                        // A point without children is its own end item; its label appends the
                        // details in parentheses, which stay empty when no details exist.
                        statusItems.Add(new ReportDiagnosticEndItem(Opt<string>.None(), statusGrade, item.Name + " (" + item.Details.OrElse(string.Empty) + ")", itemIndices.ToArray(), item.Id, item.Id, Opt<string>.None()));
                        break;
                    case 1:
                        var itemPointChild = item.Children.First();
                        // A single sub-point is wrapped in a subgroup whose only child gets index
                        // 1 and the point's full share.
                        var itemPointChildIndices = new List<int>(itemIndices) { 1 };
                        statusItems.Add(new ReportDiagnosticSubGroup(item.Name, itemIndices.ToArray(), new List<ReportDiagnosticGroupItem>
                        {
                            new ReportDiagnosticEndItem(Opt<string>.None(), statusGrade, itemPointChild.Name, itemPointChildIndices.ToArray(), item.Id, itemPointChild.Id, Opt<string>.None())
                        }, Opt<string>.None()));
                        break;
                    default:
                        var pointChildren = new List<ReportDiagnosticGroupItem>();

                        statusItems.Add(new ReportDiagnosticSubGroup(item.Name, itemIndices.ToArray(), pointChildren, Opt<string>.None()));

                        foreach (var pointChild in item.Children)
                        {
                            var pointChildIndices = new List<int>(itemIndices) { pointChildren.Count + 1 };

                            // Several sub-points split the point's share, e.g. a share of 2 over 4
                            // sub-points gives 0.5 each; every sub-point is matched through the
                            // point's id, as Validate routes level-5 toggles through their parent.
                            pointChildren.Add(new ReportDiagnosticEndItem(Opt<string>.None(), statusGrade / (double)item.Children.Count, pointChild.Name, pointChildIndices.ToArray(), item.Id, pointChild.Id, Opt<string>.None()));
                        }
                        break;
                }
            }

            return checkupType;
        }
        
        /// <summary>
        /// Collects end-item hints and exam-subgroup names in report order, descending into plain
        /// subgroups but not into exam subgroups; end-item hints are added as they are, empty or
        /// not.
        /// </summary>
        public List<string> GetAllHints()
        {
            var hints = new List<string>();
            foreach (var group in Groups)
            {
                foreach (var item in group.Items)
                {
                    switch (item)
                    {
                        case ReportDiagnosticEndItem endItem:
                            hints.Add(endItem.Hint);
                            break;
                        case ReportDiagnosticSubGroupForExam subGroupForExam:
                            hints.Add(subGroupForExam.Name);
                            break;
                        case ReportDiagnosticSubGroup subGroup:
                            hints.AddRange(GetAllHintsInSubGroup(subGroup));
                            break;
                    }
                }
            }

            return hints;
        }

        private static List<string> GetAllHintsInSubGroup(ReportDiagnosticSubGroup subGroup)
        {
            var hints = new List<string>();
            foreach (var item in subGroup.Items)
            {
                switch (item)
                {
                    case ReportDiagnosticEndItem endItem:
                        hints.Add(endItem.Hint);
                        break;
                    case ReportDiagnosticSubGroupForExam subGroupForExam:
                        hints.Add(subGroupForExam.Name);
                        break;
                    case ReportDiagnosticSubGroup innerSubGroup:
                        hints.AddRange(GetAllHintsInSubGroup(innerSubGroup));
                        break;
                }
            }

            return hints;
        }

        /// <summary>
        /// Returns the first incomplete entry in report order: a skipped end item that has a
        /// non-empty hint, or an unvisited exam subgroup's name.
        /// </summary>
        public Opt<string> GetFirstIncompleteCheckTableHint()
        {
            foreach (var group in Groups)
            {
                foreach (var item in group.Items)
                {
                    if (GetFirstIncompleteCheckTableHint(item).IsSome(out var name))
                    {
                        return name;
                    }
                }
            }

            return Opt.None;
        }

        private static Opt<string> GetFirstIncompleteCheckTableHint(ReportDiagnosticGroupItem item)
        {
            switch (item)
            {
                case ReportDiagnosticEndItem endItem:
                    // A skipped item without a hint gives None, so the search moves on instead of
                    // stopping there.
                    if (!endItem.IsSkipped) break;
                    return endItem.Hint.IsNullOrEmpty() ? Opt<string>.None() : endItem.Hint;
                case ReportDiagnosticSubGroupForExam subGroupForExam:
                    // A visited exam subgroup is passed over whole; its own items are not
                    // searched.
                    if (subGroupForExam.Visited) break;
                    return subGroupForExam.Name;
                case ReportDiagnosticSubGroup subGroup:
                    foreach (var subGroupItem in subGroup.Items)
                    {
                        if (GetFirstIncompleteCheckTableHint(subGroupItem).IsSome(out var name))
                        {
                            return name;
                        }
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return Opt.None;
        }

        /// <summary>
        /// Resolves the next id in two steps: the first incomplete hint is matched to a check-table
        /// action of the same name, returning its first check-up trigger or else its first action
        /// trigger; if that finds nothing, the report tree is searched directly.
        /// </summary>
        public Opt<string> GetFirstIncompleteCheckTableId()
        {
            // Check if first incomplete action has name with triggers
            var incompleteCheckTableHint = GetFirstIncompleteCheckTableHint();
            foreach (var action in _checkTable.Actions)
            {
                // The hint does not change between passes; with no hint this loop finds nothing
                // and control drops to the tree search.
                if (!incompleteCheckTableHint.IsSome(out var hint)) continue;
                if (hint != action.Name) continue;
                if (!action.HasAnyTriggers) continue;

                if (action.CheckupIdTriggers.IsSome(out var checkupTriggers))
                {
                    var checkup = checkupTriggers.First();
                    return checkup.ToString();
                }
                
                if (action.ActionTriggers.IsSome(out var actionTriggers))
                {
                    return actionTriggers.First();
                }
            }

            // Or grab first skipped check
            foreach (var group in Groups)
            {
                foreach (var item in group.Items)
                {
                    if (GetFirstIncompleteCheckTableId(item).IsSome(out var id))
                    {
                        return id;
                    }
                }
            }

            return Opt.None;
        }

        /// <summary>
        /// A skipped end item yields the id it is matched against; an unvisited exam subgroup
        /// yields its trigger, and one without a trigger is passed over.
        /// </summary>
        private static Opt<string> GetFirstIncompleteCheckTableId(ReportDiagnosticGroupItem item)
        {
            switch (item)
            {
                case ReportDiagnosticEndItem endItem:
                    if (!endItem.IsSkipped) break;
                    return endItem.TargetCheckUpId;
                case ReportDiagnosticSubGroupForExam subGroupForExam:
                    if (subGroupForExam.Visited || !subGroupForExam.Trigger.IsSome(out var triggerId)) break;
                    return triggerId;
                case ReportDiagnosticSubGroup subGroup:
                    foreach (var subGroupItem in subGroup.Items)
                    {
                        if (GetFirstIncompleteCheckTableId(subGroupItem).IsSome(out var id))
                        {
                            return id;
                        }
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return Opt.None;
        }

        private void OnCheckUpToggle(CheckUpTogglePayload payload)
        {
            // None means the toggle is ignored: a deselect, an untyped check-up, any physical-exam
            // point, or no matching item.
            if (!Validate(payload).IsSome(out var correct))
            {
                return;
            }

            // The hint signal reports wrong answers as well as right ones; only a correct answer
            // goes on to start the next action.
            if (payload.PlayNextHint)
            {
                SimpleCorrectableAction correctableAction = SimpleCorrectableAction.FromCheckUpValidationResult(correct);
                Supyrb.Signals.Get<AbcdeSignals.HintCorrectSignal>().Dispatch(correctableAction);
            }

            if (!correct) return;

            // When nothing is left incomplete, the fixed string AllCheckUpsCompleted is sent in
            // place of an id.
            if (!GetFirstIncompleteCheckTableId().IsSome(out var firstIncompleteActionOrCheckupId))
            {
                Supyrb.Signals.Get<AbcdeSignals.ActionStartedSignal>().Dispatch("AllCheckUpsCompleted");
                return;
            }

            Supyrb.Signals.Get<AbcdeSignals.ActionStartedSignal>().Dispatch(firstIncompleteActionOrCheckupId);
        }

        private Opt<bool> Validate(CheckUpTogglePayload payload)
        {
            if (!payload.Selected) return Opt.None;
            if (!payload.CheckUpType.IsSome(out var type)) return Opt.None;

            var checkUp = payload.CheckUp;
            var senderName = payload.SenderName;
            
            // The stored critical error for this check-up is cleared before routing, even if no
            // report item ends up matching.
            _diagnosticData.RemoveCriticalError(checkUp, type);

            switch (type)
            {
                case Type.Complaint:
                    return ProcessGroups(checkUp.Id, checkUp.Id, type, senderName);
                case Type.PhysicalExam:
                    // Physical-exam toggles count as correct whether or not an exam subgroup was
                    // marked visited.
                    ProcessGroups(checkUp.Id, checkUp.Id, type, senderName);
                    return true;
                case Type.PhysicalExamPoint:
                    // Level 4 is a status point matched by its own id, level 5 a sub-point matched
                    // through its parent; both return None so no hint or next-action signal
                    // follows, and any other level throws.
                    switch (checkUp.Level)
                    {
                        case 4:
                        case 5:
                            if (checkUp.Level == 5)
                            {
                                ProcessGroups(checkUp.ParentId.Unwrap(), checkUp.Id, type, senderName);
                            }
                            else
                            {
                                ProcessGroups(checkUp.Id, checkUp.Id, type, senderName);
                            }
                            return Opt.None;
                    
                        default: throw new ArgumentOutOfRangeException();
                    }
                case Type.Research:
                case Type.PupillaryPhotoreaction:
                    // With several children the report item was keyed on this check-up itself;
                    // otherwise the toggled check-up is the single child, matched through its
                    // parent research check-up.
                    if ((checkUp.Children?.Count ?? 0) > 1)
                    {
                        return ProcessGroups(checkUp.Id, checkUp.Id, type, senderName);
                    }
                    return ProcessGroups(checkUp.ParentId.Unwrap(), checkUp.Id, type, senderName);
                case Type.ShowImageOnce:
                    return ProcessGroups(checkUp.ParentId.Unwrap(), checkUp.Id, type, senderName);
                case Type.Simple:
                    return ProcessGroups(checkUp.Id, checkUp.Id, type, senderName);
                default: throw new ArgumentOutOfRangeException();
            }
        }
        
        /// <summary>
        /// Scans the top-level items of all groups in order and stops at the first that reports a
        /// result, crediting the sender on that top-level item; items reporting None, as
        /// physical-exam points always do, let the scan continue to the end.
        /// </summary>
        private Opt<bool> ProcessGroups(string targetCheckUpId, string actualCheckUpId, Type type, string senderName)
        {
            foreach (var group in Groups.SelectMany(group => group.Items))
            {
                if (!ProcessGroupItem(group, type, targetCheckUpId, actualCheckUpId, senderName).IsSome(out var isCorrectAnswer)) continue;

                AddCompletedByUser(group, senderName);
                return isCorrectAnswer;
            }

            return Opt.None;
        }

        private Opt<bool> ProcessGroupItem(ReportDiagnosticGroupItem item, Type type, string targetCheckUpId, string actualCheckUpId, string senderName)
        {
            switch (item)
            {
                // Only for PhysicalExam toggles is an exam subgroup first offered the target
                // through TrySetVisited; for other types it falls to the general subgroup case and
                // is searched like any container.
                case ReportDiagnosticSubGroupForExam subGroupForExam when type == Type.PhysicalExam:
                    if (subGroupForExam.TrySetVisited(targetCheckUpId)) return true;
                    return ProcessSubGroup(subGroupForExam, type, targetCheckUpId, actualCheckUpId, senderName);
                case ReportDiagnosticSubGroup subGroup:
                    return ProcessSubGroup(subGroup, type, targetCheckUpId, actualCheckUpId, senderName);
                case ReportDiagnosticEndItem endItem:
                    if (targetCheckUpId != endItem.TargetCheckUpId) break;
                    AddCompletedByUser(endItem, senderName);
                    var updated = endItem.SetActualCheckUpId(actualCheckUpId);
                    // Returning None for points keeps the walk going, so every end item sharing
                    // the same target also receives the selected id.
                    if (type == Type.PhysicalExamPoint) return Opt.None;

                    // For other types the result of SetActualCheckUpId becomes the answer's
                    // correctness.
                    return updated;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return Opt.None;
        }

        private Opt<bool> ProcessSubGroup(ReportDiagnosticSubGroup subGroup, Type type, string targetCheckUpId, string actualCheckUpId, string senderName)
        {
            foreach (var groupItem in subGroup.Items)
            {
                if (!ProcessGroupItem(groupItem, type, targetCheckUpId, actualCheckUpId, senderName).IsSome(out var correct)) continue;

                return correct;
            }

            return Opt.None;
        }

        private void AddCompletedByUser(ReportDiagnosticGroupItem item, string senderName)
        {
            // Toggles without a sender name credit no user.
            if (senderName == null) return;
            
            var hash = item.GenerateHash();
            if (_completedByUsers.TryGetValue(hash, out var set))
            {
                set.Add(senderName);
            }
            
            // TryAdd only inserts when the hash is new, so after both steps the set for the hash
            // holds the sender once either way.
            _completedByUsers.TryAdd(hash, new HashSet<string>{senderName});
        }

        public Opt<string> GetFirstCriticalErrorMessage()
        {
            return _diagnosticData.GetCriticalErrorMessage();
        }

        /// <summary>
        /// Copies critical errors from the diagnostic data onto matching items; items without an
        /// entry keep whatever CriticalError they already hold.
        /// </summary>
        public void SetCriticalErrors()
        {
            Groups.ForEach(g => {
                g.Items.ForEach(SetCriticalError);
            });
        }

        private void SetCriticalError(ReportDiagnosticGroupItem item)
        {
            switch (item)
            {
                case ReportDiagnosticSubGroupForExam subGroupForExam:
                    // Exam subgroups are looked up by the check-up they target, and their items
                    // are then visited one by one.
                    if (_diagnosticData.CriticalErrors.TryGetValue(subGroupForExam.TargetCheckUpId, out var examCriticalError))
                    {
                        subGroupForExam.CriticalError = examCriticalError;
                    }

                    subGroupForExam.Items.ForEach(SetCriticalError);
                    break;
                case ReportDiagnosticSubGroup subGroup:
                    subGroup.Items.ForEach(SetCriticalError);
                    break;
                case ReportDiagnosticEndItem endItem:
                    // End items are looked up by the id they require, not the id they are matched
                    // against.
                    if (_diagnosticData.CriticalErrors.TryGetValue(endItem.RequiredCheckUpId, out var criticalError))
                    {
                        endItem.CriticalError = criticalError;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
