// Stands in for the messages of the program's mechanical ventilator descriptor
// (pulse/cdm/bind/MechanicalVentilator.proto) that the program's bind folder names but doesn't
// hold; a plain stand-in written from this program's callers. Fields as that descriptor lists them;
// those whose message type the program itself holds are typed IMessage here (this library can't
// name the program's types) and made of that type, found at run time.
using Google.Protobuf;
using Google.Protobuf.Collections;

namespace pulse.cdm.bind
{
    public sealed class MechanicalVentilatorSettingsData : StandInMessage<MechanicalVentilatorSettingsData>
    {
        [Field(1)] public eSwitch Connection { get => Get<eSwitch>(); set => Set(value); }
        [Field(2)] public ScalarVolumeData ConnectionVolume { get => Get<ScalarVolumeData>(); set => Set(value); }
        /// <summary>
        /// Protoc-generated code types this property as the message class, but this stub lets the
        /// compiler accept any IMessage here, and a caller must cast what the getter returns.
        /// </summary>
        [Field(3, MessageType = "ScalarVolumePerPressureData")] public IMessage Compliance { get => Get<IMessage>(); set => Set(value); }
        [Field(4)] public ScalarFrequencyData DriverDampingParameter { get => Get<ScalarFrequencyData>(); set => Set(value); }
        [Field(5, Oneof = "ExpiratoryBaseline")] public ScalarPressureData PositiveEndExpiratoryPressure { get => Get<ScalarPressureData>(); set => Set(value); }
        [Field(6, Oneof = "ExpiratoryBaseline")] public ScalarPressureData FunctionalResidualCapacity { get => Get<ScalarPressureData>(); set => Set(value); }
        [Field(7, Oneof = "ExpirationCycle", MessageType = "ScalarVolumePerTimeData")] public IMessage ExpirationCycleFlow { get => Get<IMessage>(); set => Set(value); }
        [Field(8, Oneof = "ExpirationCycle")] public ScalarPressureData ExpirationCyclePressure { get => Get<ScalarPressureData>(); set => Set(value); }
        [Field(9, Oneof = "ExpirationCycle")] public ScalarTimeData ExpirationCycleTime { get => Get<ScalarTimeData>(); set => Set(value); }
        [Field(10, Oneof = "ExpirationCycle")] public ScalarVolumeData ExpirationCycleVolume { get => Get<ScalarVolumeData>(); set => Set(value); }
        [Field(11, Oneof = "ExpirationCycle")] public eSwitch ExpirationCycleRespiratoryModel { get => Get<eSwitch>(); set => Set(value); }
        [Field(12)] public ScalarVolumeData ExpirationLimbVolume { get => Get<ScalarVolumeData>(); set => Set(value); }
        [Field(13)] public ScalarPressureTimePerVolumeData ExpirationTubeResistance { get => Get<ScalarPressureTimePerVolumeData>(); set => Set(value); }
        [Field(14)] public ScalarPressureTimePerVolumeData ExpirationValveResistance { get => Get<ScalarPressureTimePerVolumeData>(); set => Set(value); }
        [Field(15)] public ScalarVolumeData ExpirationValveVolume { get => Get<ScalarVolumeData>(); set => Set(value); }
        [Field(16)] public eDriverWaveform ExpirationWaveform { get => Get<eDriverWaveform>(); set => Set(value); }
        [Field(17)] public ScalarTimeData ExpirationWaveformPeriod { get => Get<ScalarTimeData>(); set => Set(value); }
        [Field(18, Oneof = "InspirationLimit", MessageType = "ScalarVolumePerTimeData")] public IMessage InspirationLimitFlow { get => Get<IMessage>(); set => Set(value); }
        [Field(19, Oneof = "InspirationLimit")] public ScalarPressureData InspirationLimitPressure { get => Get<ScalarPressureData>(); set => Set(value); }
        [Field(20, Oneof = "InspirationLimit")] public ScalarVolumeData InspirationLimitVolume { get => Get<ScalarVolumeData>(); set => Set(value); }
        [Field(21)] public ScalarTimeData InspirationPauseTime { get => Get<ScalarTimeData>(); set => Set(value); }
        [Field(22, Oneof = "InspiratoryTarget", MessageType = "ScalarVolumePerTimeData")] public IMessage InspirationTargetFlow { get => Get<IMessage>(); set => Set(value); }
        [Field(23, Oneof = "InspiratoryTarget")] public ScalarPressureData PeakInspiratoryPressure { get => Get<ScalarPressureData>(); set => Set(value); }
        [Field(24, Oneof = "InspirationMachineTrigger")] public ScalarTimeData InspirationMachineTriggerTime { get => Get<ScalarTimeData>(); set => Set(value); }
        [Field(25, Oneof = "InspirationPatientTrigger", MessageType = "ScalarVolumePerTimeData")] public IMessage InspirationPatientTriggerFlow { get => Get<IMessage>(); set => Set(value); }
        [Field(26, Oneof = "InspirationPatientTrigger")] public ScalarPressureData InspirationPatientTriggerPressure { get => Get<ScalarPressureData>(); set => Set(value); }
        [Field(27, Oneof = "InspirationPatientTrigger")] public eSwitch InspirationPatientTriggerRespiratoryModel { get => Get<eSwitch>(); set => Set(value); }
        [Field(28)] public ScalarVolumeData InspirationLimbVolume { get => Get<ScalarVolumeData>(); set => Set(value); }
        [Field(29)] public ScalarPressureTimePerVolumeData InspirationTubeResistance { get => Get<ScalarPressureTimePerVolumeData>(); set => Set(value); }
        [Field(30)] public ScalarPressureTimePerVolumeData InspirationValveResistance { get => Get<ScalarPressureTimePerVolumeData>(); set => Set(value); }
        [Field(31)] public ScalarVolumeData InspirationValveVolume { get => Get<ScalarVolumeData>(); set => Set(value); }
        [Field(32)] public eDriverWaveform InspirationWaveform { get => Get<eDriverWaveform>(); set => Set(value); }
        [Field(33)] public ScalarTimeData InspirationWaveformPeriod { get => Get<ScalarTimeData>(); set => Set(value); }
        [Field(34)] public ScalarPressureData ReliefValveThreshold { get => Get<ScalarPressureData>(); set => Set(value); }
        [Field(35)] public ScalarVolumeData YPieceVolume { get => Get<ScalarVolumeData>(); set => Set(value); }
        [Field(36)] public RepeatedField<SubstanceFractionData> FractionInspiredGas => List<SubstanceFractionData>();
        [Field(37)] public RepeatedField<SubstanceConcentrationData> ConcentrationInspiredAerosol => List<SubstanceConcentrationData>();
        /// <summary>
        /// This stub gives the case as the set member's field number in an int, 0 when no member is
        /// set, while protoc-generated code gives a nested ExpiratoryBaselineOneofCase enum whose
        /// members carry those same numbers; the other Case properties below differ in the same
        /// way.
        /// </summary>
        public int ExpiratoryBaselineCase => OneofCase("ExpiratoryBaseline");
        public void ClearExpiratoryBaseline() => ClearOneof("ExpiratoryBaseline");
        public int ExpirationCycleCase => OneofCase("ExpirationCycle");
        public void ClearExpirationCycle() => ClearOneof("ExpirationCycle");
        public int InspirationLimitCase => OneofCase("InspirationLimit");
        public void ClearInspirationLimit() => ClearOneof("InspirationLimit");
        public int InspiratoryTargetCase => OneofCase("InspiratoryTarget");
        public void ClearInspiratoryTarget() => ClearOneof("InspiratoryTarget");
        public int InspirationMachineTriggerCase => OneofCase("InspirationMachineTrigger");
        public void ClearInspirationMachineTrigger() => ClearOneof("InspirationMachineTrigger");
        public int InspirationPatientTriggerCase => OneofCase("InspirationPatientTrigger");
        public void ClearInspirationPatientTrigger() => ClearOneof("InspirationPatientTrigger");
    }

    public sealed class MechanicalVentilatorData : StandInMessage<MechanicalVentilatorData>
    {
        [Field(1)] public ScalarPressureData AirwayPressure { get => Get<ScalarPressureData>(); set => Set(value); }
        [Field(2)] public eBreathState BreathState { get => Get<eBreathState>(); set => Set(value); }
        [Field(3, MessageType = "ScalarVolumePerPressureData")] public IMessage DynamicRespiratoryCompliance { get => Get<IMessage>(); set => Set(value); }
        [Field(4)] public Scalar0To1Data EndTidalCarbonDioxideFraction { get => Get<Scalar0To1Data>(); set => Set(value); }
        [Field(5)] public ScalarPressureData EndTidalCarbonDioxidePressure { get => Get<ScalarPressureData>(); set => Set(value); }
        [Field(6)] public Scalar0To1Data EndTidalOxygenFraction { get => Get<Scalar0To1Data>(); set => Set(value); }
        [Field(7)] public ScalarPressureData EndTidalOxygenPressure { get => Get<ScalarPressureData>(); set => Set(value); }
        [Field(8, MessageType = "ScalarVolumePerTimeData")] public IMessage ExpiratoryFlow { get => Get<IMessage>(); set => Set(value); }
        [Field(9)] public ScalarPressureTimePerVolumeData ExpiratoryResistance { get => Get<ScalarPressureTimePerVolumeData>(); set => Set(value); }
        [Field(10)] public ScalarVolumeData ExpiratoryTidalVolume { get => Get<ScalarVolumeData>(); set => Set(value); }
        [Field(11)] public ScalarPressureData ExtrinsicPositiveEndExpiratoryPressure { get => Get<ScalarPressureData>(); set => Set(value); }
        [Field(12)] public ScalarData InspiratoryExpiratoryRatio { get => Get<ScalarData>(); set => Set(value); }
        [Field(13, MessageType = "ScalarVolumePerTimeData")] public IMessage InspiratoryFlow { get => Get<IMessage>(); set => Set(value); }
        [Field(14)] public ScalarPressureTimePerVolumeData InspiratoryResistance { get => Get<ScalarPressureTimePerVolumeData>(); set => Set(value); }
        [Field(15)] public ScalarVolumeData InspiratoryTidalVolume { get => Get<ScalarVolumeData>(); set => Set(value); }
        [Field(16)] public ScalarPressureData IntrinsicPositiveEndExpiratoryPressure { get => Get<ScalarPressureData>(); set => Set(value); }
        [Field(17)] public Scalar0To1Data LeakFraction { get => Get<Scalar0To1Data>(); set => Set(value); }
        [Field(18)] public ScalarPressureData MeanAirwayPressure { get => Get<ScalarPressureData>(); set => Set(value); }
        [Field(19, MessageType = "ScalarVolumePerTimeData")] public IMessage PeakExpiratoryFlow { get => Get<IMessage>(); set => Set(value); }
        [Field(20, MessageType = "ScalarVolumePerTimeData")] public IMessage PeakInspiratoryFlow { get => Get<IMessage>(); set => Set(value); }
        [Field(21)] public ScalarPressureData PeakInspiratoryPressure { get => Get<ScalarPressureData>(); set => Set(value); }
        [Field(22)] public ScalarPressureData PlateauPressure { get => Get<ScalarPressureData>(); set => Set(value); }
        [Field(23)] public ScalarFrequencyData RespirationRate { get => Get<ScalarFrequencyData>(); set => Set(value); }
        [Field(24, MessageType = "ScalarVolumePerPressureData")] public IMessage StaticRespiratoryCompliance { get => Get<IMessage>(); set => Set(value); }
        [Field(25)] public ScalarVolumeData TidalVolume { get => Get<ScalarVolumeData>(); set => Set(value); }
        [Field(26)] public ScalarVolumeData TotalLungVolume { get => Get<ScalarVolumeData>(); set => Set(value); }
        [Field(27)] public ScalarPressureData TotalPositiveEndExpiratoryPressure { get => Get<ScalarPressureData>(); set => Set(value); }
        [Field(28, MessageType = "ScalarVolumePerTimeData")] public IMessage TotalPulmonaryVentilation { get => Get<IMessage>(); set => Set(value); }
        [Field(29)] public MechanicalVentilatorSettingsData Settings { get => Get<MechanicalVentilatorSettingsData>(); set => Set(value); }
    }
}
