// Stands in for the messages of the program's hydrocephalus study descriptor
// (pulse/study/bind/Hydrocephalus.proto) that the program's bind folder names but doesn't hold; a
// plain stand-in written from this program's callers. Fields as that descriptor lists them.
using Google.Protobuf.Collections;
using pulse.cdm.bind;

namespace pulse.study.bind.hydrocephalus
{
    public sealed class SimulationData : StandInMessage<SimulationData>
    {
        [Field(1)] public uint ID { get => Get<uint>(); set => Set(value); }
        /// <summary>
        /// Setting a null name clears the field in this stub, and the field then reads back as an
        /// empty string, while protoc-generated code throws ArgumentNullException on a null string.
        /// </summary>
        [Field(2)] public string Name { get => Get<string>(); set => Set(value); }
        [Field(3)] public double IntracranialSpaceVolumeBaselineML { get => Get<double>(); set => Set(value); }
        [Field(4)] public double IntracranialSpaceComplianceMLPerMmHg { get => Get<double>(); set => Set(value); }
        [Field(5)] public double CerebrospinalFluidAbsorptionRateMLPerMin { get => Get<double>(); set => Set(value); }
        [Field(6)] public double CerebrospinalFluidProductionRateMLPerMin { get => Get<double>(); set => Set(value); }
        [Field(7)] public double BrainVolumeML { get => Get<double>(); set => Set(value); }
        [Field(8)] public double IntracranialSpaceVolumeML { get => Get<double>(); set => Set(value); }
        [Field(9)] public double MeanBrainPressureMmHg { get => Get<double>(); set => Set(value); }
        [Field(10)] public double MeanBrainVasculatureInFlowMLPerS { get => Get<double>(); set => Set(value); }
        [Field(11)] public double MeanBrainVasculatureOutFlowMLPerS { get => Get<double>(); set => Set(value); }
        [Field(12)] public double MeanBrainCarbonDioxidePartialPressureMmHg { get => Get<double>(); set => Set(value); }
        [Field(13)] public double MeanBrainOxygenPartialPressureMmHg { get => Get<double>(); set => Set(value); }
        [Field(14)] public double MeanIntracranialSpacePressureMmHg { get => Get<double>(); set => Set(value); }
        [Field(15)] public double CardiacOutputMLPerMin { get => Get<double>(); set => Set(value); }
        [Field(16)] public double CerebralBloodFlowMLPerMin { get => Get<double>(); set => Set(value); }
        [Field(17)] public double CerebralPerfusionPressureMmHg { get => Get<double>(); set => Set(value); }
        [Field(18)] public double DiastolicArterialPressureMmHg { get => Get<double>(); set => Set(value); }
        [Field(19)] public double HeartEjectionFraction { get => Get<double>(); set => Set(value); }
        [Field(20)] public double HeartRateBpm { get => Get<double>(); set => Set(value); }
        [Field(21)] public double HeartStrokeVolumeML { get => Get<double>(); set => Set(value); }
        [Field(22)] public double IntracranialPressureMmHg { get => Get<double>(); set => Set(value); }
        [Field(23)] public double MeanArterialPressureMmHg { get => Get<double>(); set => Set(value); }
        [Field(24)] public double MeanCentralVenousPressureMmHg { get => Get<double>(); set => Set(value); }
        [Field(25)] public double PulmonaryDiastolicArterialPressureMmHg { get => Get<double>(); set => Set(value); }
        [Field(26)] public double PulmonaryMeanArterialPressureMmHg { get => Get<double>(); set => Set(value); }
        [Field(27)] public double PulmonaryMeanCapillaryFlowMLPerS { get => Get<double>(); set => Set(value); }
        [Field(28)] public double PulmonarySystolicArterialPressureMmHg { get => Get<double>(); set => Set(value); }
        [Field(29)] public double SystolicArterialPressureMmHg { get => Get<double>(); set => Set(value); }
        [Field(30)] public double SystemicVascularResistanceMmHgSPerL { get => Get<double>(); set => Set(value); }
        [Field(31)] public bool AchievedStabilization { get => Get<bool>(); set => Set(value); }
        [Field(32)] public double StabilizationTimeS { get => Get<double>(); set => Set(value); }
        [Field(33)] public double TotalSimulationTimeS { get => Get<double>(); set => Set(value); }
    }

    public sealed class SimulationListData : StandInMessage<SimulationListData>
    {
        /// <summary>
        /// Like Name, this field takes null in this stub without throwing.
        /// </summary>
        [Field(1)] public string OutputRootDir { get => Get<string>(); set => Set(value); }
        [Field(2)] public RepeatedField<SimulationData> Simulation => List<SimulationData>();
    }
}
