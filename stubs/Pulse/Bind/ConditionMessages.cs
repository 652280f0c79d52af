// Stands in for the messages of the program's condition descriptors (pulse/cdm/bind/Conditions.proto
// and PatientConditions.proto) that the program's bind folder names but doesn't hold; a plain
// stand-in written from this program's callers. Fields as those descriptors list them.
using Google.Protobuf.Collections;

namespace pulse.cdm.bind
{
    public sealed class ConditionData : StandInMessage<ConditionData>
    {
        [Field(1)] public string Comment { get => Get<string>(); set => Set(value); }
    }

    public sealed class PatientConditionData : StandInMessage<PatientConditionData>
    {
        [Field(1)] public ConditionData Condition { get => Get<ConditionData>(); set => Set(value); }
    }

    public sealed class AcuteRespiratoryDistressSyndromeData : StandInMessage<AcuteRespiratoryDistressSyndromeData>
    {
        [Field(1)] public PatientConditionData PatientCondition { get => Get<PatientConditionData>(); set => Set(value); }
        [Field(2)] public RepeatedField<LungImpairmentData> Severity => List<LungImpairmentData>();
    }

    public sealed class ChronicAnemiaData : StandInMessage<ChronicAnemiaData>
    {
        [Field(1)] public PatientConditionData PatientCondition { get => Get<PatientConditionData>(); set => Set(value); }
        [Field(2)] public Scalar0To1Data ReductionFactor { get => Get<Scalar0To1Data>(); set => Set(value); }
    }

    public sealed class ChronicVentricularSystolicDysfunctionData : StandInMessage<ChronicVentricularSystolicDysfunctionData>
    {
        [Field(1)] public PatientConditionData PatientCondition { get => Get<PatientConditionData>(); set => Set(value); }
    }

    public sealed class ChronicObstructivePulmonaryDiseaseData : StandInMessage<ChronicObstructivePulmonaryDiseaseData>
    {
        [Field(1)] public PatientConditionData PatientCondition { get => Get<PatientConditionData>(); set => Set(value); }
        [Field(2)] public Scalar0To1Data BronchitisSeverity { get => Get<Scalar0To1Data>(); set => Set(value); }
        [Field(3)] public RepeatedField<LungImpairmentData> EmphysemaSeverity => List<LungImpairmentData>();
    }

    public sealed class ChronicPericardialEffusionData : StandInMessage<ChronicPericardialEffusionData>
    {
        [Field(1)] public PatientConditionData PatientCondition { get => Get<PatientConditionData>(); set => Set(value); }
        [Field(2)] public ScalarVolumeData AccumulatedVolume { get => Get<ScalarVolumeData>(); set => Set(value); }
    }

    public sealed class ChronicRenalStenosisData : StandInMessage<ChronicRenalStenosisData>
    {
        [Field(1)] public PatientConditionData PatientCondition { get => Get<PatientConditionData>(); set => Set(value); }
        [Field(2)] public Scalar0To1Data LeftKidneySeverity { get => Get<Scalar0To1Data>(); set => Set(value); }
        [Field(3)] public Scalar0To1Data RightKidneySeverity { get => Get<Scalar0To1Data>(); set => Set(value); }
    }

    public sealed class ConsumeMealData : StandInMessage<ConsumeMealData>
    {
        [Field(1)] public PatientConditionData PatientCondition { get => Get<PatientConditionData>(); set => Set(value); }
        [Field(2, Oneof = "Option")] public MealData Meal { get => Get<MealData>(); set => Set(value); }
        [Field(3, Oneof = "Option")] public string MealFile { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// OptionCase gives a plain int read from OneofCase here, unlike protoc's C# messages,
        /// which give a nested OptionOneofCase enum.
        /// </summary>
        public int OptionCase => OneofCase("Option");
        public void ClearOption() => ClearOneof("Option");
    }

    public sealed class DehydrationData : StandInMessage<DehydrationData>
    {
        [Field(1)] public PatientConditionData PatientCondition { get => Get<PatientConditionData>(); set => Set(value); }
        [Field(2)] public Scalar0To1Data Severity { get => Get<Scalar0To1Data>(); set => Set(value); }
    }

    public sealed class ImpairedAlveolarExchangeData : StandInMessage<ImpairedAlveolarExchangeData>
    {
        [Field(1)] public PatientConditionData PatientCondition { get => Get<PatientConditionData>(); set => Set(value); }
        [Field(2, Oneof = "Value")] public ScalarAreaData ImpairedSurfaceArea { get => Get<ScalarAreaData>(); set => Set(value); }
        [Field(3, Oneof = "Value")] public Scalar0To1Data ImpairedFraction { get => Get<Scalar0To1Data>(); set => Set(value); }
        [Field(4, Oneof = "Value")] public Scalar0To1Data Severity { get => Get<Scalar0To1Data>(); set => Set(value); }
        /// <summary>
        /// ValueCase is likewise a plain int in this stub, where a protoc-generated message gives a
        /// ValueOneofCase enum.
        /// </summary>
        public int ValueCase => OneofCase("Value");
        public void ClearValue() => ClearOneof("Value");
    }

    public sealed class PneumoniaData : StandInMessage<PneumoniaData>
    {
        [Field(1)] public PatientConditionData PatientCondition { get => Get<PatientConditionData>(); set => Set(value); }
        [Field(2)] public RepeatedField<LungImpairmentData> Severity => List<LungImpairmentData>();
    }

    public sealed class PulmonaryFibrosisData : StandInMessage<PulmonaryFibrosisData>
    {
        [Field(1)] public PatientConditionData PatientCondition { get => Get<PatientConditionData>(); set => Set(value); }
        [Field(2)] public Scalar0To1Data Severity { get => Get<Scalar0To1Data>(); set => Set(value); }
    }

    public sealed class PulmonaryShuntData : StandInMessage<PulmonaryShuntData>
    {
        [Field(1)] public PatientConditionData PatientCondition { get => Get<PatientConditionData>(); set => Set(value); }
        [Field(2)] public Scalar0To1Data Severity { get => Get<Scalar0To1Data>(); set => Set(value); }
    }

    public sealed class SepsisData : StandInMessage<SepsisData>
    {
        [Field(1)] public PatientConditionData PatientCondition { get => Get<PatientConditionData>(); set => Set(value); }
        [Field(2)] public Scalar0To1Data Severity { get => Get<Scalar0To1Data>(); set => Set(value); }
    }
}
