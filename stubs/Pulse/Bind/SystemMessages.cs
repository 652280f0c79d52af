// Stands in for the remaining messages of namespace pulse.cdm.bind that the program's bind folder
// uses but doesn't hold (formatting, averages, curves, compartments, substance quantities, system
// and equipment settings); a plain stand-in written from this program's callers, which use them
// whole. Field numbers are the stand-in's own; other wire fields are kept as unknown fields.
using System.Collections.Generic;

namespace pulse.cdm.bind
{
    public sealed class DecimalFormatData : StandInMessage<DecimalFormatData>
    {
        public int Precision { get => Get<int>(1); set => Set(1, value); }
        public string Notation { get => Get(2, ""); set => Set(2, value); }
        protected override void DeclareFields(List<BindField> fields)
        {
            fields.Add(BindField.Int32(1, "Precision"));
            fields.Add(BindField.String(2, "Notation"));
        }
    }

    public sealed class RunningAverageData : StandInMessage<RunningAverageData>
    {
        public double Sum { get => Get<double>(1); set => Set(1, value); }
        public int NumSamples { get => Get<int>(2); set => Set(2, value); }
        protected override void DeclareFields(List<BindField> fields)
        {
            fields.Add(BindField.Double(1, "Sum"));
            fields.Add(BindField.Int32(2, "NumSamples"));
        }
    }

    /// <summary>Messages known by name only: one name field (1).</summary>
    public abstract class StandInNamed<T> : StandInMessage<T> where T : StandInNamed<T>, new()
    {
        public string Name { get => Get(1, ""); set => Set(1, value); }
        protected override void DeclareFields(List<BindField> fields) => fields.Add(BindField.String(1, "Name"));
    }

    public sealed class CurveData : StandInNamed<CurveData> { }
    public sealed class CompartmentData : StandInNamed<CompartmentData> { }
    public sealed class CompartmentLinkData : StandInNamed<CompartmentLinkData> { }
    public sealed class SubstanceQuantityData : StandInNamed<SubstanceQuantityData> { }
    public sealed class BloodChemistrySystemData : StandInNamed<BloodChemistrySystemData> { }
    public sealed class ECMOSettingsData : StandInNamed<ECMOSettingsData> { }
}
