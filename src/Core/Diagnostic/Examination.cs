/*
 * Mutable record of one examination: an ID, a selected system ID, an instrument type and an
 * optional ScenarioInstrument object. All four properties have public setters, so callers can fill
 * or replace any of them after construction.
 */
using Core.Diagnostic.ScenarioUI.Components.PanelInstruments;

namespace Core.Diagnostic
{
    public class Examination
    {
        public string ID { get; set; }

        public string SelectedSystemID { get; set; }

        public InstrumentType CurrentInstrumentType { get; set; }

        public Actions.ScenarioInstrument ScenarioInstrumentInstance { get; set; }

        /// <summary>
        /// Leaves SelectedSystemID as an empty string and the instrument instance null, so code
        /// reading an examination built this way must handle both.
        /// </summary>
        public Examination(string id, InstrumentType instrumentType)
        {
            ID = id;
            CurrentInstrumentType = instrumentType;
            SelectedSystemID = string.Empty;
            ScenarioInstrumentInstance = null;
        }

        public Examination(string id, string selectedSystemID, InstrumentType instrumentType,
            Actions.ScenarioInstrument instrumentInstance)
        {
            ID = id;
            SelectedSystemID = selectedSystemID;
            CurrentInstrumentType = instrumentType;
            ScenarioInstrumentInstance = instrumentInstance;
        }
    }
}
