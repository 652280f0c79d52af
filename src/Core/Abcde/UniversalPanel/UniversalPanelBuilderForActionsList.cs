/*
 * Shows a list panel of actions, ordered by name, and opens the chosen action's panel on click.
 * Actions with no selections that already appear in the report are dropped. When exactly one
 * action remains, its action panel is opened at once instead of the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Abcde.Grading;
using Core.Abcde.Models.ActionModels;
using Core.Books;
using Core.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Core.Abcde.UniversalPanel {
    public static class UniversalPanelBuilderForActionsList {
        public static void BuildActionsList(this UniversalPanelViewController vc,
                                            List<ReportUserAction> reportActions,
                                            List<ActionModel> actions,
                                            OnActionRequest onPulseActionRequest,
                                            Action onActionsListPanelCloseExternal,
                                            Action onActionPanelHide,
                                            Action onBackFromActionPanel,
                                            Action onActionPanelExternalClose) {
            // Filter actions that are not used by the user
            actions = actions
                .Where(a => a.Selections.Any() || reportActions.Count(ra => ra.ActionSnapshot?.Id == a.Id) == 0)
                .ToList();

            // The filter above keeps an action if it has selections or if no report entry's
            // snapshot has its id. For example, an action with no selections that was already
            // reported is hidden. With a single survivor, no back callback is passed, so that
            // action panel gets no back button.
            if (actions.Count == 1) {
                vc.BuildAction(actions.First(), onPulseActionRequest, onActionPanelHide, null, onActionPanelExternalClose);
                return;
            }

            vc.ShowBegin(onPanelExternalClose: onActionsListPanelCloseExternal);
            foreach (var actionModel in actions.OrderBy(a => a.Name)) {
                var btn = vc.InstantiateInContent(vc.textButtonPrefab);
                btn.tmp.text = actionModel.Name;
                // The click records the bare action id. BuildAction's option check looks for the
                // action id followed by "-", so this entry does not mark any option as visited.
                btn.btn.onClick.AddListener(() => {
                    vc.VisitedPhysiologyActionsAndParameters.Add(actionModel.Id);
                    vc.NavigateTo(null);
                    vc.BuildAction(actionModel, onPulseActionRequest, onActionPanelHide, onBackFromActionPanel, onActionPanelExternalClose);
                });

                // This is an exact match, so only ids added by clicks in this list colour an
                // action button.
                if (vc.VisitedPhysiologyActionsAndParameters.Contains(actionModel.Id))
                    btn.btn.targetGraphic.color = Colors.Visited;
            }

            vc.ShowEnd();
        }
    }
}
