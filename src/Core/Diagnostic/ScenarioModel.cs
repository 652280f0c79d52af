/*
 * Builds a walkable form of the current check table once, at construction. Level-0 actions only
 * start sections. Every other action goes into the current section and gets a tracked entry
 * holding its expected triggers, and all their trigger ids are handed to the check-table
 * controller. Callers then move SectionIndex and ActionIndex themselves. They can ask for the
 * required action, the skipped alternative, the section's unordered triggers, or how often a
 * trigger is asked for.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Books.V2.Source;
using Core.Common;
using Core.Diagnostic.Data.CheckTable;
using UnityEngine;

namespace Core.Diagnostic
{
    /// <summary>
    /// The check table of the running case as the scenario walks it: actions split into sections
    /// (every level-0 action opens one), the position inside them, and one tracked action with
    /// its expected triggers per check-table action.
    /// </summary>
    public class ScenarioModel
    {
        /// <summary>
        /// After construction the keys run 0..n-1 with no gaps and every list is non-empty, so the
        /// next section is always SectionIndex + 1.
        /// </summary>
        public readonly Dictionary<int, List<CheckTableAction>> ActionsBySection = new();
        /// <summary>
        /// Kept in check-table order; each action stored in a section has exactly one entry here,
        /// matched by runtime id.
        /// </summary>
        public readonly List<TrackedCheckTableAction> AllTrackedActions = new();

        /// <summary>
        /// Both are set by the caller; GetRequiredAction indexes with them directly, so they must
        /// point inside ActionsBySection.
        /// </summary>
        public int SectionIndex;
        public int ActionIndex;
        /// <summary>
        /// The action the trainee skipped over by completing a later one out of order.
        /// </summary>
        public CheckTableAction AlternativeAction;
        public string LastHint = string.Empty;

        private readonly DiagnosticController _diagnosticController;

        public ScenarioModel(DiagnosticController diagnosticController)
        {
            _diagnosticController = diagnosticController;
            var checkTable = diagnosticController.checkTableController.CurrentStatusCheckTable;

            // Starts at -1 so that the first level-0 action opens section 0.
            var sectionIndex = -1;
            foreach (var action in checkTable.Actions)
            {
                // Level-0 actions are headers: they open a section but are neither stored in it
                // nor tracked.
                if (action.Level == 0)
                {
                    ActionsBySection.Add(++sectionIndex, new List<CheckTableAction>());
                    continue;
                }

                // Actions that come before any level-0 header fall into a section 0 opened here on
                // demand.
                if (sectionIndex < 0)
                {
                    ActionsBySection.Add(++sectionIndex, new List<CheckTableAction>());
                }

                var tracked = TrackAction(action);
                // An action whose tracked id is already present is logged and left out of both its
                // section and the tracked list.
                if (AllTrackedActions.Any(a => a.ID == tracked.ID))
                {
                    Debug.LogError($"[ScenarioModel] Duplicate trigger with id: {action.RuntimeId}");
                    continue;
                }

                ActionsBySection[sectionIndex].Add(action);
                AllTrackedActions.Add(tracked);
            }

            // Empty sections would break the index walk.
            foreach (var empty in ActionsBySection.Where(s => s.Value.Count == 0).Select(s => s.Key).ToList())
            {
                ActionsBySection.Remove(empty);
            }

            // Renumbers the remaining sections in key order; for example, keys 0 (empty), 1, 2
            // (empty), 3 become 0 and 1.
            var renumbered = ActionsBySection.OrderBy(s => s.Key).Select(s => s.Value).ToList();
            ActionsBySection.Clear();
            for (var i = 0; i < renumbered.Count; i++)
            {
                ActionsBySection.Add(i, renumbered[i]);
            }

            // Ids are passed without removing repeats, so an id that several actions ask for
            // appears several times.
            diagnosticController.checkTableController.SetTriggers(
                AllTrackedActions.SelectMany(a => a.Triggers).Select(t => t.ID).ToList());
        }

        private TrackedCheckTableAction TrackAction(CheckTableAction action)
        {
            var tracked = new TrackedCheckTableAction(action.RuntimeId);
            // Trigger sources exclude each other and are checked in this order: explicit action
            // triggers, checkup ids, a dialog button name, and otherwise the generic continue
            // trigger.
            if (action.ActionTriggers.IsSome(out var actionTriggers))
            {
                foreach (var actionTrigger in actionTriggers)
                {
                    if (!tracked.AddTrigger(TriggerOfAction(actionTrigger, action)))
                        Debug.LogError($"[ScenarioModel] Duplicate action trigger: {actionTrigger}");
                }
            }
            else if (action.CheckupIdTriggers.IsSome(out var checkupIdTriggers))
            {
                foreach (var checkupId in checkupIdTriggers.Select(id => id.ToString()))
                {
                    // A checkup of the running case wins over a database entry with the same id;
                    // if neither has it, the trigger is built from the bare id and the action's
                    // name.
                    var checkUp = _diagnosticController.RuntimeData.CheckUpsById.TryGetValue(checkupId, out var caseCheckUp)
                        ? caseCheckUp
                        : _diagnosticController.DbRef.CheckUpsRef.CheckUpsById.GetValueOrDefault(checkupId);
                    tracked.AddTrigger(checkUp != null ? new Trigger(checkUp) : new Trigger(checkupId, action.Name));
                }
            }
            else if (action.ButtonName.IsSome(out var buttonName))
            {
                // Dialog buttons register "dialog_" plus the action's runtime id.
                tracked.AddTrigger(new Trigger("dialog_" + action.RuntimeId, buttonName));
            }
            else
            {
                tracked.AddTrigger(new Trigger(Config.ContinueTriggerId, action.Name));
            }

            return tracked;
        }

        /// <summary>
        /// Selection triggers carry the answers their section expects; a selection the case has
        /// no data for becomes "skip".
        /// </summary>
        private Trigger TriggerOfAction(string actionTrigger, CheckTableAction action)
        {
            var d = _diagnosticController;
            var trigger = actionTrigger switch
            {
                Config.SelectComplaintTriggerId => d.complaintSelectorController.GetCorrectTrigger(),
                Config.SelectAnamDiseaseTriggerId => d.anamnesisDiseaseSelectorController.GetCorrectTrigger(),
                Config.SelectAnamLifeTriggerId => d.anamnesisLifeSelectorController.GetCorrectTrigger(),
                Config.SelectLabTriggerId => d.labSelectorController.GetCorrectTrigger(),
                Config.SelectInstrumentalTriggerId => d.instrumentalSelectorController.GetCorrectTrigger(),
                Config.SelectDiagnosisTriggerId => d.diagnosisSelectorController.GetCorrectTrigger(),
                Config.SelectTreatmentTriggerId => d.treatmentSelectorController.GetCorrectTrigger(),
                _ => Opt<Trigger>.Some(new Trigger(actionTrigger, action.Name))
            };

            // When a selector has no correct answer, the skip trigger stands in; ids that match no
            // selector become a plain trigger named after the action.
            return trigger.IsSome(out var result) ? result : new Trigger(Config.SkipTriggerId);
        }

        public TrackedCheckTableAction GetRequiredAction()
        {
            // Throws if SectionIndex is not a key or ActionIndex is past the section's end; First
            // always finds a match, because each stored action was tracked at the moment it was
            // stored.
            var action = ActionsBySection[SectionIndex][ActionIndex];
            return AllTrackedActions.First(a => a.ID == action.RuntimeId);
        }

        public TrackedCheckTableAction GetAlternativeAction()
        {
            // Returns null both when nothing was skipped and when the skipped action has no
            // tracked entry.
            return AlternativeAction == null
                ? null
                : AllTrackedActions.FirstOrDefault(a => a.ID == AlternativeAction.RuntimeId);
        }

        /// <summary>
        /// The triggers of the current section's unordered actions, which may be done in any
        /// order (one per id).
        /// </summary>
        public List<Trigger> GetUnorderedTriggersInSection()
        {
            // A SectionIndex past the last section yields an empty list instead of throwing.
            if (!ActionsBySection.TryGetValue(SectionIndex, out var section))
                return new List<Trigger>();

            // When two unordered actions share a trigger id, only the trigger of the first one in
            // section order is kept.
            return section
                .Where(action => action.Unordered)
                .SelectMany(action => AllTrackedActions.First(a => a.ID == action.RuntimeId).Triggers)
                .GroupBy(t => t.ID)
                .Select(g => g.First())
                .ToList();
        }

        /// <summary>
        /// How many times the scenario asks for this trigger across all its actions.
        /// </summary>
        public int CountOfSelectedTriggerInScenario(string triggerId)
        {
            // Counts every occurrence in every tracked action, the same repeats that were sent to
            // SetTriggers.
            return AllTrackedActions.SelectMany(a => a.Triggers).Count(t => t.ID == triggerId);
        }
    }
}
