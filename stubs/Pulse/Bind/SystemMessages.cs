// Stands in for the remaining messages of namespace pulse.cdm.bind that the program's bind folder
// uses but doesn't hold (formatting, averages, functions, curves, compartments, substances, meals,
// lung impairments, system and equipment settings); a plain stand-in written from this program's
// callers, which use them whole. Field numbers are the stand-in's own; other wire fields are kept
// as unknown fields.
using Google.Protobuf.Collections;

namespace pulse.cdm.bind
{
    public sealed class DecimalFormatData : StandInMessage<DecimalFormatData>
    {
        [Field(1)] public int Precision { get => Get<int>(); set => Set(value); }
        [Field(2)] public string Notation { get => Get<string>(); set => Set(value); }
    }

    public sealed class RunningAverageData : StandInMessage<RunningAverageData>
    {
        [Field(1)] public double Sum { get => Get<double>(); set => Set(value); }
        [Field(2)] public int NumSamples { get => Get<int>(); set => Set(value); }
    }

    /// <summary>A function as pairs of dependent and independent values.</summary>
    public sealed class FunctionData : StandInMessage<FunctionData>
    {
        [Field(1)] public RepeatedField<double> Dependent => List<double>();
        [Field(2)] public string DependentUnit { get => Get<string>(); set => Set(value); }
        [Field(3)] public RepeatedField<double> Independent => List<double>();
        [Field(4)] public string IndependentUnit { get => Get<string>(); set => Set(value); }
    }

    /// <summary>Messages known by name only: one name field (1).</summary>
    public abstract class StandInNamed<T> : StandInMessage<T> where T : StandInNamed<T>, new()
    {
        [Field(1)] public string Name { get => Get<string>(); set => Set(value); }
    }

    public sealed class CurveData : StandInNamed<CurveData> { }
    public sealed class CompartmentData : StandInNamed<CompartmentData> { }
    public sealed class CompartmentLinkData : StandInNamed<CompartmentLinkData> { }
    public sealed class SubstanceQuantityData : StandInNamed<SubstanceQuantityData> { }
    public sealed class BloodChemistrySystemData : StandInNamed<BloodChemistrySystemData> { }
    public sealed class ECMOSettingsData : StandInNamed<ECMOSettingsData> { }
    public sealed class MealData : StandInNamed<MealData> { }

    /// <summary>A name (a substance, a compartment) and an amount.</summary>
    public abstract class StandInNamedAmount<T, TS> : StandInMessage<T> where T : StandInNamedAmount<T, TS>, new() where TS : Google.Protobuf.IMessage, new()
    {
        [Field(1)] public string Name { get => Get<string>(); set => Set(value); }
        [Field(2)] public TS Amount { get => Get<TS>(); set => Set(value); }
    }

    public sealed class SubstanceFractionData : StandInNamedAmount<SubstanceFractionData, Scalar0To1Data> { }
    public sealed class SubstanceConcentrationData : StandInNamedAmount<SubstanceConcentrationData, ScalarData> { }
    /// <summary>An impaired lung compartment (by name) and how severely.</summary>
    public sealed class LungImpairmentData : StandInNamedAmount<LungImpairmentData, Scalar0To1Data> { }
}
