/*
 * Scenario steps from Begin to Ending, with implicit values numbered from zero.
 */
using Core.Books;

namespace Core.Diagnostic.ScenarioUI.Components.PanelScenarioSteps
{
    public enum ScenarioStep
    {
        Begin,
        DialogMain,
        Asepsis,
        Commands,
        LabResearch,
        InstrumentalResearch,
        Diagnosis,
        Treatment,
        Ending
    }   
}
