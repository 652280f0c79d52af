/*
 * Instruments and examination methods for the instruments panel; Unknow is last, so adding members
 * before it changes its value.
 */
namespace Core.Diagnostic.ScenarioUI.Components.PanelInstruments
{
    public enum InstrumentType
    {
        WeightScale,
        Tonometer,
        Temperaturereader,
        Pulseoximeter,
        Phonendoscope,
        Otoscope,
        Ophthalmoscope,
        Glucometer,
        VisualInspection, 
        Palpation,
        Auscultation,
        Percussion,
        Unknow
    }
}
