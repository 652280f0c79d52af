/*
 * Tracks which check-table triggers have fired within the current step and decides when the step
 * is complete. SetNextTriggers loads the step's required action, its optional alternative action
 * and its unordered triggers. RegisterTriggerInvoke then marks matching triggers done and shows
 * the correctness indicator outside Exam mode. When every required trigger is done, it waits for
 * the announcer and then invokes the step-change callback. Known triggers outside the step are
 * sent to the switch-trigger callback instead, and calls made before SetNextTriggers are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Core.Books.V2.Source;
using Core.Common;
using Core.Diagnostic.Data.CheckTable;
using UnityEngine;

namespace Core.Communication
{
    public class TriggerProcessor
    {
        private TrackedCheckTableAction _requiredAction;
        private TrackedCheckTableAction _alternativeAction;
        private List<Trigger> _unorderedActions;
        /// <summary>
        /// Every registered id in call order, duplicates included, even when a repeat is otherwise
        /// ignored; CountOfSelectedIDInCompletedTriggers counts from this list.
        /// </summary>
        public readonly List<string> CompletedTriggerIDs = new();

        /// <summary>
        /// The correctness recorded for each id. A true entry is final, except for service
        /// triggers.
        /// </summary>
        private readonly Dictionary<string, bool> _completedTriggers = new();
        /// <summary>
        /// All trigger ids from the check table, read once at construction and used to tell known
        /// ids from unknown ones.
        /// </summary>
        private readonly List<string> _allTriggerIds;
        private readonly Action<string, bool, bool> _switchTriggerAction;
        private readonly Action<bool> _changeStepAction;

        private readonly CommunicationModules _modules;

        public TriggerProcessor(
            CommunicationModules modules,
            Action<string, bool, bool> switchTriggerAction,
            Action<bool> changeStepAction
        )
        {
            _modules = modules;
            _allTriggerIds = modules.Data.CheckTableTracker.GetAllTriggerIds();
            _switchTriggerAction = switchTriggerAction;
            _changeStepAction = changeStepAction;
        }

        public void SetNextTriggers(
            (TrackedCheckTableAction, TrackedCheckTableAction, List<Trigger>) payload
        )
        {
            _requiredAction = payload.Item1;
            _alternativeAction = payload.Item2;
            _unorderedActions = payload.Item3;
        }

        public void RegisterTriggerInvoke(
            string id,
            bool isRight = true,
            bool activateRedGreenAnim = true,
            bool doctorSpeak = true
        )
        {
            if (!id.IsCorrect())
            {
                return;
            }

            if (_requiredAction == null)
            {
                return; // when scenario is not fully ready. For example, tutorial changed skin
            }

            // Any current speech and correctness indicator are stopped before the new trigger is
            // handled.
            _modules.Speaker.StopSpeaking();
            _modules.CorrectnessIndicator.Kill();

            CompletedTriggerIDs.Add(id);
            // Example: an id fired wrong (false) and then right ends with a true entry and
            // continues. An id fired right and then again returns here, unless it is a service
            // trigger.
            if (!_completedTriggers.TryAdd(id, isRight))
            {
                // NOTE: already played. First answer is the only one correct
                // But service triggers can be played multiple times for different diagnosis
                if (_completedTriggers[id] && !CheckTableAction.IsServiceTrigger(id))
                {
                    return;
                }

                _completedTriggers[id] = isRight;
            }

            // Required triggers are checked first; the step is complete only when every one of
            // them is done.
            Trigger targetAction = _requiredAction.Triggers.FirstOrDefault(t => t.ID == id);

            if (targetAction != null)
            {
                targetAction.SetDone();
                targetAction.SetCorrect(isRight);

                // NOTE: check required actions
                // If all required actions are IS_DONE - swipe to next step
                bool isAllRequiredActionsDone = _requiredAction.Triggers.All(x => x.IsDone);
                if (isAllRequiredActionsDone)
                {
                    _requiredAction.IsDoneInOrder = true;
                }

                // In Trainer mode, hitting a required trigger stops speech and clears the hint.
                if (_modules.Data.CaseMode is CaseMode.Trainer)
                {
                    ClearHintsPanel();
                }
            }
            else
            {
                // NOTE: all required actions is NOT DONE, try mark alternative actions as IS_DONE
                if (_unorderedActions.All(a => a.ID != id))
                {
                    // The id is neither required nor unordered. It is handled only if some known
                    // trigger id contains it as a substring; otherwise nothing is marked and
                    // control falls through to the completion check.
                    if (_allTriggerIds.Any(trigger => trigger.Contains(id)))
                    {
                        // The alternative action is optional, so the lookup is null-conditional.
                        Trigger alternativeTargetAction = _alternativeAction
                            ?.Triggers.FirstOrDefault(t => t.ID == id);

                        if (alternativeTargetAction != null)
                        {
                            alternativeTargetAction.SetDone();
                            alternativeTargetAction.SetCorrect(isRight);

                            // NOTE: check alternative action
                            if (activateRedGreenAnim)
                            {
                                bool isAllAlternativeActionsDone = _alternativeAction.Triggers.All(x => x.IsDone);
                                if (isAllAlternativeActionsDone)
                                {
                                    // Green shows only once every alternative trigger is done; a
                                    // partly done alternative shows nothing.
                                    ShowRedGreenBlackout(isAllAlternativeActionsDone);
                                }
                            }

                            if (_modules.Data.CaseMode is CaseMode.Trainer)
                            {
                                ClearHintsPanel();
                            }
                        }
                        else
                        {
                            // A known trigger that does not belong to the current step is shown
                            // red, and in Trainer mode the announcer plays a hint.
                            if (activateRedGreenAnim)
                            {
                                ShowRedGreenBlackout(false);
                            }

                            if (_modules.Data.CaseMode is CaseMode.Trainer)
                            {
                                _modules.Announcer.PlayHint().Forget();
                            }
                        }

                        // Any trigger outside the step order resets the in-order flag and reports
                        // (id, true, isRight) to the switch callback. It then returns before the
                        // completion check.
                        _requiredAction.IsDoneInOrder = false;
                        _switchTriggerAction(id, true, isRight);
                        return;
                    }
                }
                else if (_unorderedActions.Any(a => a.ID == id))
                {
                    // Unordered triggers are always marked correct, whatever isRight says.
                    Trigger unorderedTarget = _unorderedActions.First(a => a.ID == id);
                    unorderedTarget.SetDone();
                    unorderedTarget.SetCorrect(true);
                    if (activateRedGreenAnim)
                    {
                        ShowRedGreenBlackout(true);
                    }
                }
            }

            // NOTE: all required actions is IS_DONE
            if (_requiredAction.Triggers.Count > 0 && _requiredAction.IsDoneInOrder)
            {
                // NOTE: support legacy scenarios
                // which don't have alternative triggers (all are required)
                if (activateRedGreenAnim)
                {
                    // Reached when the required action is complete in order. This also happens
                    // after an unordered or unmatched id if IsDoneInOrder was already set. An
                    // action with no triggers never completes here.
                    ShowRedGreenBlackout(true);
                }

                // The step-change callback runs only after the announcer's action announcement
                // finishes; doctorSpeak is passed through to the announcer.
                WaitChangeStep(doctorSpeak).Forget();
            }

            List<Trigger> toPrint = _requiredAction.Triggers.ToList();
            Debug.Log($"Required actions ({toPrint.Count}): {string.Join(", ", toPrint.Select(a => $"{a.ID}: {a.ActionName}"))}");
        }

        private async UniTask WaitChangeStep(bool doctorSpeak)
        {
            await _modules.Announcer.AnnounceAction(doctorSpeak);
            _changeStepAction(true);
        }

        private void ClearHintsPanel()
        {
            _modules.Speaker.StopSpeaking();
            _modules.Announcer.ShowHint(string.Empty);
        }

        private void ShowRedGreenBlackout(bool isGreen)
        {
            // Exam mode never shows correctness feedback.
            if (_modules.Data.CaseMode == CaseMode.Exam)
            {
                return;
            }
            _modules.CorrectnessIndicator.Show(isGreen).Forget();
        }

        /// <summary>
        /// Counts every registration of the id, including repeats that the first-answer rule
        /// ignored.
        /// </summary>
        public int CountOfSelectedIDInCompletedTriggers(string triggerID)
        {
            return CompletedTriggerIDs.Count(trigger => trigger == triggerID);
        }
    }
}
