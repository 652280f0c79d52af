// Stands in for the physiology engine's data request (Pulse.CDM.SEDataRequest); a plain stand-in
// written from this program's callers. ToString gives the column name the program matches on,
// e.g. "HeartRate(1/min)", "ECG-Lead3ElectricPotential(mV)", "Carina-CarbonDioxide-PartialPressure(mmHg)".
namespace Pulse.CDM
{
    public enum eDataRequest_Category
    {
        Patient = 0, Physiology, Environment, Action, GasCompartment, LiquidCompartment, ThermalCompartment,
        TissueCompartment, Substance, ECG, AnesthesiaMachine, Inhaler, MechanicalVentilator,
    }

    public class SEDataRequest
    {
        public eDataRequest_Category Category { get; }
        public string CompartmentName { get; }
        public string SubstanceName { get; }
        public string PropertyName { get; }
        public Unit Unit { get; }

        public SEDataRequest(eDataRequest_Category category, string compartment, string substance, string property, Unit unit)
        {
            Category = category;
            CompartmentName = string.IsNullOrEmpty(compartment) ? null : compartment;
            SubstanceName = string.IsNullOrEmpty(substance) ? null : substance;
            PropertyName = property;
            Unit = unit;
        }

        public static SEDataRequest CreatePhysiologyDataRequest(string property, Unit unit = null)
            => new SEDataRequest(eDataRequest_Category.Physiology, null, null, property, unit);
        public static SEDataRequest CreateECGDataRequest(string property, Unit unit = null)
            => new SEDataRequest(eDataRequest_Category.ECG, null, null, property, unit);
        public static SEDataRequest CreateEnvironmentDataRequest(string property, Unit unit = null)
            => new SEDataRequest(eDataRequest_Category.Environment, null, null, property, unit);
        public static SEDataRequest CreateGasCompartmentDataRequest(string compartment, string substance, string property, Unit unit = null)
            => new SEDataRequest(eDataRequest_Category.GasCompartment, compartment, substance, property, unit);
        public static SEDataRequest CreateLiquidCompartmentDataRequest(string compartment, string property, Unit unit = null)
            => new SEDataRequest(eDataRequest_Category.LiquidCompartment, compartment, null, property, unit);
        public static SEDataRequest CreateThermalCompartmentDataRequest(string compartment, string property, Unit unit = null)
            => new SEDataRequest(eDataRequest_Category.ThermalCompartment, compartment, null, property, unit);
        public static SEDataRequest CreateTissueCompartmentDataRequest(string compartment, string property, Unit unit = null)
            => new SEDataRequest(eDataRequest_Category.TissueCompartment, compartment, null, property, unit);

        public override string ToString()
        {
            var name = PropertyName;
            if (SubstanceName != null) name = SubstanceName + "-" + name;
            if (CompartmentName != null) name = CompartmentName + "-" + name;
            if (Category == eDataRequest_Category.ECG) name = "ECG-" + name;
            return Unit == null ? name : name + "(" + Unit + ")";
        }
    }
}
