// Stands in for the action and condition messages of namespace pulse.cdm.bind that the program's
// bind folder uses but doesn't hold; a plain stand-in written from this program's callers, which
// use them whole (parse, merge, clone, write). Field numbers are the stand-in's own: an action
// carries its PatientActionData (1) and a severity (2); a condition a comment (1) and a severity (2).
// Anything else on the wire is kept as unknown fields.
using System.Collections.Generic;

namespace pulse.cdm.bind
{
    public sealed class PatientActionData : StandInMessage<PatientActionData>
    {
        public string Comment { get => Get(1, ""); set => Set(1, value); }
        protected override void DeclareFields(List<BindField> fields) => fields.Add(BindField.String(1, "Comment"));
    }

    public sealed class EquipmentActionData : StandInMessage<EquipmentActionData>
    {
        public string Comment { get => Get(1, ""); set => Set(1, value); }
        protected override void DeclareFields(List<BindField> fields) => fields.Add(BindField.String(1, "Comment"));
    }

    public abstract class StandInPatientAction<T> : StandInMessage<T> where T : StandInPatientAction<T>, new()
    {
        public PatientActionData PatientAction { get => Get<PatientActionData>(1); set => Set(1, value); }
        public Scalar0To1Data Severity { get => Get<Scalar0To1Data>(2); set => Set(2, value); }

        protected override void DeclareFields(List<BindField> fields)
        {
            fields.Add(BindField.Message<PatientActionData>(1, "PatientAction"));
            fields.Add(BindField.Message<Scalar0To1Data>(2, "Severity"));
        }
    }

    /// <summary>The actions set on one side (side 3, state 4).</summary>
    public abstract class StandInSideAction<T> : StandInPatientAction<T> where T : StandInSideAction<T>, new()
    {
        public eSide Side { get => Get<eSide>(3); set => Set(3, value); }
        public eSwitch State { get => Get<eSwitch>(4); set => Set(4, value); }

        protected override void DeclareFields(List<BindField> fields)
        {
            base.DeclareFields(fields);
            fields.Add(BindField.Enum<eSide>(3, "Side"));
            fields.Add(BindField.Enum<eSwitch>(4, "State"));
        }
    }

    public abstract class StandInCondition<T> : StandInMessage<T> where T : StandInCondition<T>, new()
    {
        public string Comment { get => Get(1, ""); set => Set(1, value); }
        public Scalar0To1Data Severity { get => Get<Scalar0To1Data>(2); set => Set(2, value); }

        protected override void DeclareFields(List<BindField> fields)
        {
            fields.Add(BindField.String(1, "Comment"));
            fields.Add(BindField.Message<Scalar0To1Data>(2, "Severity"));
        }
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

    public sealed class AcuteRespiratoryDistressSyndromeData : StandInCondition<AcuteRespiratoryDistressSyndromeData> { }
    public sealed class ChronicAnemiaData : StandInCondition<ChronicAnemiaData> { }
    public sealed class ChronicObstructivePulmonaryDiseaseData : StandInCondition<ChronicObstructivePulmonaryDiseaseData> { }
    public sealed class ChronicPericardialEffusionData : StandInCondition<ChronicPericardialEffusionData> { }
    public sealed class ChronicRenalStenosisData : StandInCondition<ChronicRenalStenosisData> { }
    public sealed class ChronicVentricularSystolicDysfunctionData : StandInCondition<ChronicVentricularSystolicDysfunctionData> { }
    public sealed class ConsumeMealData : StandInCondition<ConsumeMealData> { }
    public sealed class DehydrationData : StandInCondition<DehydrationData> { }
    public sealed class ImpairedAlveolarExchangeData : StandInCondition<ImpairedAlveolarExchangeData> { }
    public sealed class PneumoniaData : StandInCondition<PneumoniaData> { }
    public sealed class PulmonaryFibrosisData : StandInCondition<PulmonaryFibrosisData> { }
    public sealed class PulmonaryShuntData : StandInCondition<PulmonaryShuntData> { }
    public sealed class SepsisData : StandInCondition<SepsisData> { }
}
