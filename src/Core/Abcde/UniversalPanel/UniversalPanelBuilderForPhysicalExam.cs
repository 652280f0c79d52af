/*
 * Builds the physical exam panel for one check up. It clears the route, then opens the panel with
 * the check up's name as its title and a footer button that navigates to "back_to_group", which
 * runs onBackToGroup. Inline content for each point-less check up is awaited in turn, then one
 * button is added per point check up, and the panel is closed with ShowEnd.
 */
using System.Collections.Generic;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.UI;
using Cysharp.Threading.Tasks;

namespace Core.Abcde.UniversalPanel
{
    public static class UniversalPanelBuilderForPhysicalExam
    {
        public static async UniTask BuildPhysicalExam(this UniversalPanelViewController vc, CheckUpRef checkUp, 
            List<CheckUpRef> noPoints, List<CheckUpRef> points, System.Action<string> onPointSelected, 
            System.Action onBackToGroup, System.Action onExternalClose, CaseMode caseMode)
        {
            vc.NavigateTo(null);
            vc.ShowBegin(titleText: checkUp.Name,
                footerLeftButtonConfig: new TextButtonConfig(TextData.Get(219),
                    () => vc.NavigateTo("back_to_group")),
                onPanelExternalClose: onExternalClose,
                onPanelNavigation: new Dictionary<string, System.Action>
                {
                    { "back_to_group", onBackToGroup },
                });
            
            // Point-less check ups are shown inline above the point buttons, and their
            // single-answer choices navigate back to the group.
            foreach (var point in noPoints)
            {
                // Each call is awaited in order, so the contents appear in list order. A check up
                // with no children and no contact point names throws, which stops the build before
                // ShowEnd.
                await vc.BuildCheckUpContent(point, caseMode, backNavigationRoute: "back_to_group");
            }
            
            // point checkups
            foreach (var point in points)
            {
                var button = vc.InstantiateInContent(vc.textButtonPrefab);
                button.tmp.text = point.Name;
                // Both colours are set explicitly, so a reused button never keeps a stale visited
                // mark.
                button.btn.targetGraphic.color = vc.VisitedCheckUps.Contains(point.Id) ?
                    Colors.Visited : Colors.DefaultOpaque;
                button.btn.onClick.AddListener(delegate
                {
                    // Only the id is passed on, and the null-conditional turns a missing handler
                    // into a no-op.
                    onPointSelected?.Invoke(point.Id);
                });
            }
            
            // This runs only after every awaited inline content and every point button is placed.
            vc.ShowEnd();
        }
    }
}
