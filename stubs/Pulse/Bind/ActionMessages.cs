// Stands in for the patient action messages of namespace pulse.cdm.bind that the program's bind
// folder uses but doesn't hold; a plain stand-in written from this program's callers, which use
// them whole (parse, merge, clone, write). Field numbers are the stand-in's own: an action carries
// its PatientActionData (1) and a severity (2). Anything else on the wire is kept as unknown fields.

namespace pulse.cdm.bind
{
    public sealed class PatientActionData : StandInMessage<PatientActionData>
    {
        /// <summary>
        /// Comment sits directly at field 1 here, while Pulse's PatientActionData holds an
        /// ActionData at field 1 and the comment lives inside that.
        /// </summary>
        [Field(1)] public string Comment { get => Get<string>(); set => Set(value); }
    }

    /// <summary>
    /// Every action below gets PatientAction and Severity from this base, so SubstanceBolusData has
    /// a Severity here though Pulse gives a bolus no severity.
    /// </summary>
    public abstract class StandInPatientAction<T> : StandInMessage<T> where T : StandInPatientAction<T>, new()
    {
        [Field(1)] public PatientActionData PatientAction { get => Get<PatientActionData>(); set => Set(value); }
        [Field(2)] public Scalar0To1Data Severity { get => Get<Scalar0To1Data>(); set => Set(value); }
    }

    /// <summary>The actions set on one side (side 3, state 4).</summary>
    public abstract class StandInSideAction<T> : StandInPatientAction<T> where T : StandInSideAction<T>, new()
    {
        [Field(3)] public eSide Side { get => Get<eSide>(); set => Set(value); }
        [Field(4)] public eSwitch State { get => Get<eSwitch>(); set => Set(value); }
    }


    public sealed class AcuteRespiratoryDistressSyndromeExacerbationData : StandInPatientAction<AcuteRespiratoryDistressSyndromeExacerbationData> { }
    public sealed class AcuteStressData : StandInPatientAction<AcuteStressData> { }
    public sealed class AirwayObstructionData : StandInPatientAction<AirwayObstructionData> { }
    public sealed class ArrhythmiaData : StandInPatientAction<ArrhythmiaData> { }
    public sealed class AsthmaAttackData : StandInPatientAction<AsthmaAttackData> { }
    public sealed class BrainInjuryData : StandInPatientAction<BrainInjuryData> { }
    public sealed class BronchoconstrictionData : StandInPatientAction<BronchoconstrictionData> { }
    public sealed class CardiovascularMechanicsModificationData : StandInPatientAction<CardiovascularMechanicsModificationData> { }
    public sealed class ChestCompressionInstantaneousData : StandInPatientAction<ChestCompressionInstantaneousData> { }
    public sealed class ChestOcclusiveDressingData : StandInSideAction<ChestOcclusiveDressingData> { }
    public sealed class ChronicObstructivePulmonaryDiseaseExacerbationData : StandInPatientAction<ChronicObstructivePulmonaryDiseaseExacerbationData> { }
    public sealed class ConsciousRespirationData : StandInPatientAction<ConsciousRespirationData> { }
    public sealed class ConsumeNutrientsData : StandInPatientAction<ConsumeNutrientsData> { }
    public sealed class DyspneaData : StandInPatientAction<DyspneaData> { }
    public sealed class ExerciseData : StandInPatientAction<ExerciseData> { }
    public sealed class HemorrhageData : StandInPatientAction<HemorrhageData> { }
    public sealed class HemothoraxData : StandInSideAction<HemothoraxData> { }
    public sealed class ImpairedAlveolarExchangeExacerbationData : StandInPatientAction<ImpairedAlveolarExchangeExacerbationData> { }
    public sealed class IntubationData : StandInPatientAction<IntubationData> { }
    public sealed class MechanicalVentilationData : StandInPatientAction<MechanicalVentilationData> { }
    public sealed class NeedleDecompressionData : StandInSideAction<NeedleDecompressionData> { }
    public sealed class PatientAssessmentRequestData : StandInPatientAction<PatientAssessmentRequestData> { }
    public sealed class PericardialEffusionData : StandInPatientAction<PericardialEffusionData> { }
    public sealed class PneumoniaExacerbationData : StandInPatientAction<PneumoniaExacerbationData> { }
    public sealed class PulmonaryShuntExacerbationData : StandInPatientAction<PulmonaryShuntExacerbationData> { }
    public sealed class RespiratoryFatigueData : StandInPatientAction<RespiratoryFatigueData> { }
    public sealed class RespiratoryMechanicsConfigurationData : StandInPatientAction<RespiratoryMechanicsConfigurationData> { }
    public sealed class RespiratoryMechanicsModificationData : StandInPatientAction<RespiratoryMechanicsModificationData> { }
    public sealed class SubstanceBolusData : StandInPatientAction<SubstanceBolusData> { }
    public sealed class SubstanceCompoundInfusionData : StandInPatientAction<SubstanceCompoundInfusionData> { }
}
