/*
 * Builds the research panel. It makes one toggle button for each research data request in the
 * scenario. Toggling a button on shows that request and reports the selection, toggling it off
 * hides the request, and a button starts out active if the request is already present. If the
 * runtime checkups contain id "10163", each of its children also gets a text button that opens the
 * research panel for that child.
 */
using System.Linq;
using Core.Physiology.Internal.Models.DataRequest;
using Core.UI;

namespace Core.Abcde.UniversalPanel
{
    public static class UniversalPanelBuilderForResearches
    {
        public static void BuildResearches(
            this UniversalPanelViewController vc,
            DataRequestViewController dataRequestViewController,
            ResearchPanelViewController researchPanelViewController,
            System.Action onPanelClose,
            System.Action onResearchSelected)
        {
            // Only the request names are kept. Names are what the data request view controller
            // shows, hides and looks up.
            var dataRequests = vc.ScenarioState.ScenarioData.ResearchDataRequests.Select(model => model.Name).ToList();
            
            vc.ShowBegin(onPanelExternalClose: onPanelClose);

            foreach (var requestName in dataRequests)
            {
                var buttonModel = vc.InstantiateInContent(vc.toggleAnswerButtonPrefab);
                buttonModel.SetText(requestName);
                
                buttonModel.AssignActions(
                    () =>
                    {
                        dataRequestViewController.Show(requestName);
                        onResearchSelected?.Invoke();
                    },
                    () =>
                    {
                        dataRequestViewController.Hide(requestName);
                    });

                if (dataRequestViewController.IsPresent(requestName))
                {
                    buttonModel.Activate(true);
                }
            }

            // When that checkup is missing, the panel ends with the data-request buttons only.
            if (vc.ScenarioState.DiagnosticData.ScenarioRuntimeData.CheckUpsById.TryGetValue("10163", out var researches) == false)
            {
                vc.ShowEnd();
                return;
            }

            foreach (var research in researches.Children)
            {
                var model = vc.InstantiateInContent(vc.textButtonPrefab);
                model.tmp.text = research.Name;
                // Each listener captures its own loop item, so every button opens the research it
                // is labelled with.
                model.btn.onClick.AddListener(() =>
                {
                    onResearchSelected?.Invoke();
                    researchPanelViewController.Show(research, vc.ScenarioState.CaseMode);
                });
            }

            vc.ShowEnd();
        }
    }
}
