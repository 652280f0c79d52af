// Stands in for the scalar messages of namespace pulse.cdm.bind (ScalarData and the Scalar*Data
// family) that the program's bind folder uses but doesn't hold; a plain stand-in written from this
// program's callers. Each is a value (field 1) and a unit symbol (field 2).
using System.Collections.Generic;

namespace pulse.cdm.bind
{
    public abstract class StandInScalar<T> : StandInMessage<T> where T : StandInScalar<T>, new()
    {
        public double Value { get => Get<double>(1); set => Set(1, value); }
        public string Unit { get => Get(2, ""); set => Set(2, value); }

        protected override void DeclareFields(List<BindField> fields)
        {
            fields.Add(BindField.Double(1, "Value"));
            fields.Add(BindField.String(2, "Unit"));
        }
    }

    public sealed class ScalarData : StandInScalar<ScalarData> { }
    public sealed class Scalar0To1Data : StandInScalar<Scalar0To1Data> { }
    public sealed class ScalarAmountPerTimeData : StandInScalar<ScalarAmountPerTimeData> { }
    public sealed class ScalarElectricChargeData : StandInScalar<ScalarElectricChargeData> { }
    public sealed class ScalarElectricCurrentData : StandInScalar<ScalarElectricCurrentData> { }
    public sealed class ScalarElectricPotentialData : StandInScalar<ScalarElectricPotentialData> { }
    public sealed class ScalarForceData : StandInScalar<ScalarForceData> { }
    public sealed class ScalarFrequencyData : StandInScalar<ScalarFrequencyData> { }
    public sealed class ScalarLengthData : StandInScalar<ScalarLengthData> { }
    public sealed class ScalarPowerData : StandInScalar<ScalarPowerData> { }
    public sealed class ScalarPressureData : StandInScalar<ScalarPressureData> { }
    public sealed class ScalarPressureTimePerVolumeData : StandInScalar<ScalarPressureTimePerVolumeData> { }
    public sealed class ScalarTemperatureData : StandInScalar<ScalarTemperatureData> { }
    public sealed class ScalarTimeData : StandInScalar<ScalarTimeData> { }
    public sealed class ScalarVolumeData : StandInScalar<ScalarVolumeData> { }
}
