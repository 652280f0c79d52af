// Stands in for the scalar and array messages of namespace pulse.cdm.bind (ScalarData, the
// Scalar*Data family, ArrayElectricPotentialData) that the program's bind folder uses but doesn't
// hold; a plain stand-in written from this program's callers. A scalar is a value (field 1) and a
// unit symbol (field 2); an array, values (1) and a unit (2).
using Google.Protobuf.Collections;

namespace pulse.cdm.bind
{
    public abstract class StandInScalar<T> : StandInMessage<T> where T : StandInScalar<T>, new()
    {
        [Field(1)] public double Value { get => Get<double>(); set => Set(value); }
        [Field(2)] public string Unit { get => Get<string>(); set => Set(value); }
    }

    public sealed class ScalarData : StandInScalar<ScalarData> { }
    public sealed class Scalar0To1Data : StandInScalar<Scalar0To1Data> { }
    public sealed class ScalarAmountPerTimeData : StandInScalar<ScalarAmountPerTimeData> { }
    public sealed class ScalarAreaData : StandInScalar<ScalarAreaData> { }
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

    public sealed class ArrayElectricPotentialData : StandInMessage<ArrayElectricPotentialData>
    {
        [Field(1)] public RepeatedField<double> Value => List<double>();
        [Field(2)] public string Unit { get => Get<string>(); set => Set(value); }
    }
}
