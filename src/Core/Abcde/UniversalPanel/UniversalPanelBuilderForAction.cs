/*
 * Draws one action's choices into a UniversalPanelViewController, keeping the action and the path
 * of chosen option ids in a UniversalPanelStateForAction stored on the controller. BuildAction
 * sends the "Gloves" action, when it has no selections, straight to the request callback. Any
 * other action with no selections gets a single confirm button. Otherwise one level of the
 * selection tree is drawn. A click on an option either sends the updated action and closes the
 * panel, or adds the option id to the path and redraws one level deeper. The step-back button
 * drops the last id and redraws; each redraw clears the content first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Abcde.Models.ActionModels;
using Core.Books;
using Core.Common;
using Core.UI;
using OneOf;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Core.Abcde.UniversalPanel {
    public static class UniversalPanelBuilderForAction {
        /// <summary>
        /// An existing action state is reused, so its SelectedOptionsIds path survives when a new
        /// action is passed in; only the stored action is replaced.
        /// </summary>
        public static void BuildAction(this UniversalPanelViewController vc,
                                       ActionModel action,
                                       OnActionRequest onActionRequest,
                                       Action onPanelHide,
                                       Action onBack = null,
                                       Action onPanelExternalClose = null) {
            // Setup state of panel
            if (vc.State is UniversalPanelStateForAction actionState) {
                actionState.Action = action;
            } else {
                // A controller showing some other kind of state gets a fresh action state with an
                // empty option path.
                var state = new UniversalPanelStateForAction(action);
                vc.State = state;
            }

            if (action.Selections.IsNullOrEmpty()) {
                // This action skips the panel entirely: the request goes out with the unchanged
                // action and null, the external-close callback runs, then the panel closes.
                if (action.Id == "Gloves") {
                    onActionRequest?.Invoke(action, null);
                    onPanelExternalClose?.Invoke();
                    vc.ExternalClose();
                    return;
                }

                vc.BuildActionWithoutRootSelection(action, onActionRequest, onPanelHide, onBack, onPanelExternalClose);
            } else {
                vc.BuildActionWithRootSelection(onActionRequest, onPanelHide, onBack, onPanelExternalClose);
            }
        }

        private static void BuildActionWithRootSelection(this UniversalPanelViewController vc,
                                                         OnActionRequest onActionRequest,
                                                         Action onPanelHide,
                                                         Action onBack = null,
                                                         Action onPanelExternalClose = null) {
            // The recursive calls below take no action argument and rely on the state set by
            // BuildAction; without it nothing is drawn.
            var state = vc.State as UniversalPanelStateForAction;
            if (state == null) {
                Debug.LogError("Universal panel state is not UniversalPanelStateForAction");
                return;
            }

            // Selection are tree structure: Selection -> Option -> Selection -> Option -> ...

            // First we need to find actual selection that we need potentially nested into updated action
            SelectionLinearModel selectionWithOptions = ActionLinearModel.FromActionModel(state.Action).Trace(state.SelectedOptionsIds);

            // We need the actual selection to get its name
            if (!state.Action.FindParameterStructured(selectionWithOptions.Id).IsSome(out var selection)) {
                Debug.LogError("Selection not found");
                return;
            }

            // The title joins the action name and the current selection name. The back button
            // appears only when onBack is given; its NavigateTo("back") reaches onBack through the
            // dictionary passed last. The step-back button is null while the path is empty.
            vc.ShowBegin(
                state.Action.Name + ":\n" + selection.Name,
                null,
                onBack != null ? () => vc.NavigateTo("back") : null,
                null,
                state.SelectedOptionsIds.IsNullOrEmpty()
                    ? null
                    : new TextButtonConfig(TextData.Get(76),
                                           () => {
                                               // The button exists only when the path is non-empty,
                                               // so RemoveAt never runs on an empty list. The
                                               // stored action keeps the options already chosen;
                                               // only the path gets shorter.
                                               state.SelectedOptionsIds.RemoveAt(state.SelectedOptionsIds.Count - 1);
                                               vc.CleanContent();
                                               vc.BuildActionWithRootSelection(onActionRequest, onPanelHide, onBack, onPanelExternalClose);
                                           }),
                onPanelHide,
                onPanelExternalClose,
                new Dictionary<string, Action>() { { "back", onBack } });

            // The options are absent if we found final selection
            if (!selectionWithOptions.Options.IsSome(out var options)) {
                // This throws after ShowBegin has already run, so the panel is left started but
                // without any option buttons.
                throw new Exception("Can't build panel for selection without options");
            }

            foreach (var optionLinear in options) {
                // Find option model in selection model
                var optionModel = selection.Options.First(o => o.Id == optionLinear.Id);

                var button = vc.InstantiateInContent(vc.actionParameterOptionButtonPrefab);

                // Ids are joined with "-". With action "A", path ["x"] and option "y" this gives
                // "A-x-y"; with an empty path it gives "A-y".
                var optionVisitedId = state.Action.Id + "-" + string.Join("-", state.SelectedOptionsIds.Concat(new List<string> { optionModel.Id }));
                // The prefix match marks an option as visited when it, or any option reached
                // through it such as "A-x-y-z", was clicked before.
                if (vc.VisitedPhysiologyActionsAndParameters.Any(item => item.StartsWith(optionVisitedId))) {
                    button.btn.targetGraphic.color = Colors.Visited;
                }

                button.Init(optionModel.Name,
                    () => {
                        // make the option as visited (by id)
                        vc.VisitedPhysiologyActionsAndParameters.Add(optionVisitedId);

                        // On error, updatedAction is not a usable result, so the click stops here.
                        if (state.Action.CopyWithChangedOption(selection.Id, optionModel.Id).IsErr(out var error, out var updatedAction)) {
                            Debug.LogError($"[ABCDE] Failed to select option: {error}");
                            return;
                        }

                        // A leaf option ends the flow: the updated action is sent and the panel
                        // closes, leaving the state's path unchanged.
                        if (optionModel.Selections.IsNullOrEmpty()) {
                            onActionRequest?.Invoke(updatedAction, null);
                            vc.ExternalClose();
                        } else {
                            state.SelectedOptionsIds.Add(optionModel.Id);
                            // The updated action replaces the stored one before the redraw, so the
                            // next level is traced from the action with this option applied.
                            state.Action = updatedAction;
                            vc.CleanContent();
                            vc.BuildActionWithRootSelection(onActionRequest, onPanelHide, onBack, onPanelExternalClose);
                        }
                    });
            }

            // Buttons must be added between ShowBegin and ShowEnd; this closes the drawing of this
            // level.
            vc.ShowEnd();
        }

        private static void BuildActionWithoutRootSelection(this UniversalPanelViewController vc,
                                                            ActionModel action,
                                                            OnActionRequest onActionRequest,
                                                            Action onPanelHide,
                                                            Action onBack = null,
                                                            Action onPanelExternalClose = null) {
            // An error is logged, yet a panel is still shown. Its confirm button sends the action
            // unchanged and closes the panel.
            Debug.LogError("Action without root selection");
            vc.ShowBegin(
                action.Name ?? "",
                null,
                onBack != null ? () => vc.NavigateTo("back") : null,
                new TextButtonConfig(TextData.Get(12),
                                     () => {
                                         onActionRequest?.Invoke(action, null);
                                         vc.ExternalClose();
                                     }),
                null,
                onPanelHide,
                onPanelExternalClose,
                new Dictionary<string, Action>() { { "back", onBack } });
            vc.ShowEnd();
        }
    }
}
