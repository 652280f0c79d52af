using Core.Books;
using Core.Diagnostic.Actions;

namespace Core.Diagnostic
{
    /// <summary>
    /// The anamnesis of the disease (questions under "946"), asked through its dialog window.
    /// </summary>
    public class AnamnesisDiseaseSelectorController : AnamnesisSelectorControllerBase
    {
        protected override string RootId => Config.AnamnesisDiseaseParentId;
        protected override string TriggerId => Config.SelectAnamDiseaseTriggerId;

        public void Init(ScenarioStageDialogAnamnesisDisease window)
        {
            InitWindow(window.GenerateCheckButton, window.GenerateTextIPad, window.TrySyncUiWithRegisteredAnswer);
        }
    }
}
