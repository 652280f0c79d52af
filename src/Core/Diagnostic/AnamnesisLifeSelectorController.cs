using Core.Books;
using Core.Diagnostic.Actions;

namespace Core.Diagnostic
{
    /// <summary>
    /// The anamnesis of life (questions under "945"), asked through its dialog window.
    /// </summary>
    public class AnamnesisLifeSelectorController : AnamnesisSelectorControllerBase
    {
        protected override string RootId => Config.AnamnesisLifeParentId;
        protected override string TriggerId => Config.SelectAnamLifeTriggerId;

        public void Init(ScenarioStageDialogAnamnesisLife window)
        {
            InitWindow(window.GenerateCheckButton, window.GenerateTextIPad, window.TrySyncUiWithRegisteredAnswer);
        }
    }
}
