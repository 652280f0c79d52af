/*
 * Fills the disease history panel with a common-info block (optional briefing, patient name and
 * age) and with complaint groups keyed by title, which are created on first use and updated by id
 * afterwards.
 */
using Core.UI.DiseaseHistoryTablet;
using Core.Books.V2;

namespace Core.Communication
{
    public class CommunicationDiseaseHistoryPanelViewController : DiseaseHistoryPanelViewController
    {
        public void ShowCommonInfo(ScenarioSelectorData selectorData, ScenarioRuntimeData runtimeData)
        {
            if (selectorData.Briefing.IsSome(out string briefing))
            {
                AddContent("<b>" + Books.TextData.Get(449) + "</b>");
                AddContent(briefing);
            }

            AddContent("<b>" + Books.TextData.Get(69) + "</b>");
            AddContent(Books.TextData.Get(70) + ": " + runtimeData.Patient.FullName);
            AddContent(Books.TextData.Get(71) + ": " + runtimeData.Patient.Age + " " + Books.TextData.Get(62));
        }

        public void UpdateComplaint(string title, string id, string text)
        {

            // Reusing the entry stored under the title keeps repeated updates for one complaint in
            // a single group instead of adding a new group on each call.
            if (!MovingGroups.TryGetValue(title, out var entry))
            {
                entry = AddMovingGroupEntry();
                entry.SetTitle(title);
                MovingGroups.Add(title, entry);
            }
            entry.SetText(id, text);
        }
    }
}
