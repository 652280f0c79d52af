/*
 * A Zenject-backed recycling list view whose rows are ScenarioPreview items.
 */
using Core.UI.RecyclingListView;

namespace Core.ScenarioSelector
{
    public class RecyclingListViewDiScenarioPreview : RecyclingListViewDi<ScenarioPreview.Factory, ScenarioPreview>
    {
    }
}
