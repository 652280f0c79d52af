/*
 * Holds one dialog side's actions from the check table (the beginning side or the ending side) and
 * shows them as a selectable list in the universal panel. Build adds one toggle button per action,
 * and the two footer buttons run whichever button is active, with silent mode off or on. Execute
 * records the action as done, drives the patient through it, then calls Build again. Build falls
 * back to ReopenDialogs once nothing is left. Answers registered elsewhere reach the same
 * completed-id list through TrySyncUiWithRegisteredAnswer, so both paths share one count of what
 * remains.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Books;
using Core.Books.V2.Source;
using Core.Common;
using Core.UI;

using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.Communication
{
    public class DialogSide
    {
        /// <summary>
        /// Actions of this side only, fixed at construction; availability is judged by comparing
        /// their count with the count of recorded completed RuntimeIds.
        /// </summary>
        private readonly List<CheckTableAction> _allActions;
        private readonly List<string> _completeActionIds = new List<string>();
        private readonly CommunicationModules _modules;
        private readonly int _headerTextDataKey;

        /// <summary>
        /// One source shared by every Execute call, so Cancel reaches any patient state launch or
        /// dialog that is still awaiting.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();

        public readonly bool Present;

        public DialogSide(CommunicationModules modules, bool beginning)
        {
            _modules = modules;
            // Only actions whose Menu is set and equals 1 (beginning side) or 2 (ending side) are
            // kept; actions with no Menu belong to neither side.
            _allActions = modules.Data.CheckTableTracker.CheckTable.Actions
                .Where(action => action.Menu.IsSomeAnd(menu => menu == (beginning ? 1 : 2))).ToList();
            // False when no action matched, and the dialog list then leaves out this side's
            // button.
            Present = _allActions.Count > 0;

            _headerTextDataKey = beginning ? 360 : 366;
        }

        public bool SomeActionsAvailable()
        {
            // True while fewer ids are recorded than actions exist; with 3 actions and 3 recorded
            // ids it is false.
            return _allActions.Count != _completeActionIds.Count;
        }

        public void Build(UniversalPanelDialogBuilderPayload p)
        {
            // When everything is done there is nothing to choose, so control goes back to the
            // dialog list instead of showing an empty panel.
            if (!SomeActionsAvailable())
            {
                p.ReopenDialogs();
                return;
            }

            // Made fresh on each Build and captured by the footer callbacks, so they only ever
            // search the buttons of the current build.
            var buttonsToActions = new Dictionary<ToggleTextButton, CheckTableAction>();

            p.Vc.CleanContent();
            p.Vc.ShowBegin(
                Books.TextData.Get(_headerTextDataKey),
                onBackButtonPressed: () => p.Vc.NavigateTo("back"),
                footerLeftButtonConfig: new TextButtonConfig(Books.TextData.Get(358), () =>
                {
                    // The left footer runs the active action with silent off and the right one
                    // with silent on; with no active button nothing happens.
                    var showedButton = buttonsToActions.Keys.FirstOrDefault(b => b.Active);
                    if (showedButton != null)
                        Execute(buttonsToActions[showedButton], false, p).Forget();
                }),
                footerRightButtonConfig: new TextButtonConfig(Books.TextData.Get(359), () =>
                {
                    var showedButton = buttonsToActions.Keys.FirstOrDefault(b => b.Active);
                    if (showedButton != null)
                        Execute(buttonsToActions[showedButton], true, p).Forget();
                }),
                onPanelHide: p.OnPanelHide,
                onPanelNavigation: new Dictionary<string, System.Action>
                {
                    { "back", p.ReopenDialogs }
                }
            );

            foreach (var action in _allActions)
            {
                var button = p.Vc.InstantiateInContent(p.Vc.toggleTextButtonPrefab);
                button.defaultColorIsTransparent = false;

                buttonsToActions.Add(button, action);
                button.SetText(action.ButtonName.OrElse(action.Name));
                button.AssignActions(
                    onActivate: () =>
                    {
                        // Activating one button deactivates all the others, so at most one is
                        // Active when a footer button looks for it.
                        buttonsToActions.Keys.Where(b => b != button).ForEach(b => b.Deactivate(false));
                        p.Vc.SetFooterButtonsInteractable(true);
                    },
                    onDeactivate: () => { p.Vc.SetFooterButtonsInteractable(false); }
                );
                // Completed actions stay in the list but cannot be picked again.
                button.SetInteractable(!_completeActionIds.Contains(action.RuntimeId));
            }

            // Footer buttons start disabled and turn on only once a button is activated.
            p.Vc.SetFooterButtonsInteractable(false);
            p.Vc.ShowEnd(this);
        }

        private async UniTask Execute(CheckTableAction action, bool silent, UniversalPanelDialogBuilderPayload p)
        {
            // Recorded before the patient acts, so a TrySyncUiWithRegisteredAnswer for the same id
            // during the await does not add it a second time.
            _completeActionIds.Add(action.RuntimeId);

            p.Vc.ExternalClose();
            _modules.CommunicationView.LockUI();
            _modules.MessageHintController.SkipCurrentAction();
            // Skip mode follows the silent flag for this run and is set back to off below, after
            // the patient finishes.
            _modules.PatientController.SetSkipDialogModeEnabled(silent);

            if (silent)
                _modules.CorrectnessIndicator.Kill();

            // A PatientSit trigger takes priority over any speech or answer; an action with
            // neither is only logged, but it still counts as done.
            if (action.ActionTriggers.IsSomeAnd(actionTriggers => actionTriggers.Any(trigger => trigger.Equals("PatientSit"))))
                await _modules.PatientController.LaunchPatientStateById(3, doctorSpeak: false, withRegister: true, token: _cts.Token);
            else if (action.Speech.IsSome() || action.Answer.IsSome())
                await _modules.PatientController.StartDialogAsync(action.RuntimeId, action.Speech.OrElse(null), action.Answer.OrElse(null), true, _cts.Token);
            else
                Debug.LogError("[DialogSide] Finded unknown replica id: " + action.RuntimeId + " | " + action.Name);

            _modules.CommunicationView.UnlockUI();
            _modules.PatientController.SetSkipDialogModeEnabled(false);

            // Rebuilding shows the updated list, or returns to the dialog list when this was the
            // last action.
            Build(p);
        }

        public void Cancel()
        {
            _cts.Cancel();
            _cts.Dispose();
        }

        public void TrySyncUiWithRegisteredAnswer(string actionId)
        {
            // Only ids that belong to this side and are not yet recorded get added, so an id meant
            // for the other side is ignored and repeated calls change nothing.
            if (_allActions.Any(a => a.RuntimeId == actionId) && _completeActionIds.All(id => id != actionId))
            {
                var action = _allActions.First(a => a.RuntimeId == actionId);
                Debug.Log("[DialogSide] TrySyncUiWithRegisteredAnswer called: " + action.Name);
                _completeActionIds.Add(actionId);
            }
        }
    }
}
