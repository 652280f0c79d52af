/*
 * Turns an immutable complex action model into a list of Pulse CDM action objects. ToSeAction
 * walks the model's list of action type names in order and sends each name to a private builder
 * for that action type. Each builder creates a fresh action and fills it from the model's
 * parameters, which are looked up by keys of the form TypeName.Field as selections (text), plain
 * numbers, or number-and-unit pairs. Selections naming enum members go through ParseEnumValue, and
 * single severity fields go through SetSeverityFromModel. Failures come back as Res errors: a
 * missing parameter gives a message, exceptions from unit lookup are caught and returned, and the
 * first error anywhere ends the whole conversion.
 */
using Core.Common;
using System;
using System.Collections.Generic;
using Pulse.CDM;
using Res = Core.Common.Res;

namespace Core.Physiology.Internal.Models.Action;

/// <summary>
/// The class has no fields, so calls share no state, need no setup, and work only on the model
/// passed in.
/// </summary>
public static class ComplexActionModelConverter {
    /// <summary>
    /// Converts every name in model.SeActions, in list order, into one SEAction and returns the
    /// actions in that same order. An empty SeActions list yields an empty list. The first name
    /// that fails to convert, whether unknown or short of a parameter, stops the loop, and its
    /// error is returned instead of the list, so a caller gets either all actions or none. A name
    /// listed twice is built twice from the same parameters, giving two separate but identically
    /// filled actions.
    /// </summary>
    public static Res<List<SEAction>> ToSeAction(ImmutComplexActionModel model) {
        // Built actions collect here but are returned only when every name converts; on any error
        // this list is dropped.
        List<SEAction> result = [];

        foreach (string innerModelName in model.SeActions) {

            Res<SEAction> innerResult;

            // Dispatch is an exact, case-sensitive string match. Each case name is also the prefix
            // of the parameter keys its builder reads, so a case name and its keys have to change
            // together.
            switch (innerModelName) {
                case "SEInhalerConfiguration":
                    innerResult = ToSeInhalerConfiguration(model);
                    break;
                case "SEAcuteRespiratoryDistressSyndromeExacerbation":
                    innerResult = ToSeAcuteRespiratoryDistressSyndromeExacerbation(model);
                    break;
                case "SEAcuteStress":
                    innerResult = ToSeAcuteStress(model);
                    break;
                case "SEAirwayObstruction":
                    innerResult = ToSeAirwayObstruction(model);
                    break;
                case "SEArrhythmia":
                    innerResult = ToSeArrhythmia(model);
                    break;
                case "SEAsthmaAttack":
                    innerResult = ToSeAsthmaAttack(model);
                    break;
                case "SEBrainInjury":
                    innerResult = ToSeBrainInjury(model);
                    break;
                case "SEBronchoconstriction":
                    innerResult = ToSeBronchoconstriction(model);
                    break;
                case "SEChestCompression":
                    innerResult = ToSeChestCompression(model);
                    break;
                case "SEChestOcclusiveDressing":
                    innerResult = ToSeChestOcclusiveDressing(model);
                    break;
                case "SEChronicObstructivePulmonaryDiseaseExacerbation":
                    innerResult = ToSeChronicObstructivePulmonaryDiseaseExacerbation(model);
                    break;
                case "SEDyspnea":
                    innerResult = ToSeDyspnea(model);
                    break;
                case "SEExercise":
                    innerResult = ToSeExercise(model);
                    break;
                // Both hemorrhage names share one builder. The enum value passed sets the
                // hemorrhage type and, through the key prefix built inside, decides which
                // parameters are read.
                case "SEHemorrhageExternal":
                    innerResult = ToSeHemorrhage(model, eHemorrhage_Type.External);
                    break;
                case "SEHemorrhageInternal":
                    innerResult = ToSeHemorrhage(model, eHemorrhage_Type.Internal);
                    break;
                case "SEImpairedAlveolarExchangeExacerbation":
                    innerResult = ToSeImpairedAlveolarExchangeExacerbation(model);
                    break;
                case "SEIntubation":
                    innerResult = ToSeIntubation(model);
                    break;
                case "SENeedleDecompression":
                    innerResult = ToSeNeedleDecompression(model);
                    break;
                case "SEPericardialEffusion":
                    innerResult = ToSePericardialEffusion(model);
                    break;
                case "SEPulmonaryShuntExacerbation":
                    innerResult = ToSePulmonaryShuntExacerbation(model);
                    break;
                case "SERespiratoryFatigue":
                    innerResult = ToSeRespiratoryFatigue(model);
                    break;
                case "SESubstanceBolus":
                    innerResult = ToSeSubstanceBolus(model);
                    break;
                case "SESubstanceCompoundInfusion":
                    innerResult = ToSeSubstanceCompoundInfusion(model);
                    break;
                case "SESubstanceInfusion":
                    innerResult = ToSeSubstanceInfusion(model);
                    break;
                case "SESupplementalOxygen":
                    innerResult = ToSeSupplementalOxygen(model);
                    break;
                case "SETensionPneumothorax":
                    innerResult = ToSeTensionPneumothorax(model);
                    break;
                case "SEMechanicalVentilatorContinuousPositiveAirwayPressure":
                    innerResult = ToSeMechanicalVentilatorContinuousPositiveAirwayPressure(model);
                    break;
                case "SEMechanicalVentilatorHold":
                    innerResult = ToSeMechanicalVentilatorHold(model);
                    break;
                case "SEMechanicalVentilatorPressureControl":
                    innerResult = ToSeMechanicalVentilatorPressureControl(model);
                    break;
                case "SEMechanicalVentilatorVolumeControl":
                    innerResult = ToSeMechanicalVentilatorVolumeControl(model);
                    break;
                case "SEMechanicalVentilatorLeak":
                    innerResult = ToSeMechanicalVentilatorLeak(model);
                    break;
                // A name with no matching case becomes an error that carries the name, and the
                // check below then ends the whole conversion.
                default:
                    innerResult = Res<SEAction>.Err("[ComplexActionModelConverter] Failed to convert action model, unknown type: " + innerModelName);
                    break;
            }

            // IsErr splits the result. On failure, err holds the exception and is returned as the
            // error of the whole list. Otherwise innerAction holds the built action.
            if (innerResult.IsErr(out Exception? err, out SEAction? innerAction)) {
                return err;
            }

            // Reached only on success, so innerAction is set here.
            result.Add(innerAction);
        }

        return result;
    }

    /// <summary>
    /// Builds an inhaler configuration from four parameters, read in a fixed order: the State
    /// selection, the Substance selection, the MeteredDose amount with a mass unit, and the
    /// unitless NozzleLoss number. All values are written to the object returned by
    /// GetConfiguration rather than to the action itself. The first missing or unparsable parameter
    /// ends the method with an error, and the partly filled action is discarded.
    /// </summary>
    private static Res<SEAction> ToSeInhalerConfiguration(ImmutComplexActionModel model) {
        SEInhalerConfiguration seAction = new();

        // When the selection is missing, a plain message string is returned, and it becomes this
        // method's error result.
        if (!model.FindSeSelectionParameterValue("SEInhalerConfiguration.State")
            .IsSome(out string? state)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEInhalerConfiguration.State";
        }

        // The selection text must name a defined eSwitch member; ParseEnumValue describes what it
        // rejects.
        if (ParseEnumValue<eSwitch>(state).IsErr(out Exception? err, out eSwitch status)) {
            return err;
        }

        seAction.GetConfiguration().setState(status);

        if (!model.FindSeSelectionParameterValue("SEInhalerConfiguration.Substance")
            .IsSome(out string? substance)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEInhalerConfiguration.Substance";
        }

        // The substance name is passed through as text; nothing here checks it against known
        // substances.
        seAction.GetConfiguration().SetSubstance(substance);

        if (!model.FindSeUnitNumberParameterValue("SEInhalerConfiguration.MeteredDose")
            .IsSome(out (double Metered, string Unit) dose)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEInhalerConfiguration.MeteredDose";
        }

        // Unit lookup and value assignment share one try block. Any exception from resolving the
        // symbol as a MassUnit or from setting the value is returned as the error instead of
        // propagating.
        try {
            MassUnit unit = MassUnit.FromString(dose.Unit);
            seAction.GetConfiguration().GetMeteredDose().SetValue(dose.Metered, unit);
        }
        catch (Exception ex) {
            return ex;
        }

        // NozzleLoss is a plain number with no unit and is stored in the nozzle loss scalar
        // exactly as found.
        if (!model.FindSeNumberParameterValue("SEInhalerConfiguration.NozzleLoss")
            .IsSome(out double severity)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEInhalerConfiguration.NozzleLoss";
        }

        seAction.GetConfiguration().GetNozzleLoss().SetValue(severity);

        return seAction;
    }

    /// <summary>
    /// Builds an ARDS exacerbation for one lung compartment. The LungCompartment selection picks
    /// the compartment, and the shared Severity key supplies its value.
    /// </summary>
    private static Res<SEAction> ToSeAcuteRespiratoryDistressSyndromeExacerbation(ImmutComplexActionModel model) {
        SEAcuteRespiratoryDistressSyndromeExacerbation seAction = new();

        if (!model.FindSeSelectionParameterValue("SEAcuteRespiratoryDistressSyndromeExacerbation.LungCompartment")
            .IsSome(out string? lungCompartmentStr)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEAcuteRespiratoryDistressSyndromeExacerbation.LungCompartment";
        }

        // A fresh scalar is stored under the compartment only after the compartment text parses.
        // GetSeverity then looks up that same compartment and hands its scalar to
        // SetSeverityFromModel. For example, a selection naming compartment C with
        // SEAcuteRespiratoryDistressSyndromeExacerbation.Severity at 0.3 gives exactly one entry,
        // C, holding 0.3.
        if (ParseEnumValue<eLungCompartment>(lungCompartmentStr).IsErr(out Exception? err, out eLungCompartment lungCompartment)) {
            return err;
        }

        // Initilize the scaler
        seAction.GetSeverities()[lungCompartment] = new SEScalar0To1();

        // Grab our severity mapping
        if (SetSeverityFromModel(nameof(SEAcuteRespiratoryDistressSyndromeExacerbation), model, seAction.GetSeverity(lungCompartment))
            .IsErr(out Exception? err2)) {

            // A missing severity still fails the whole action, even though the compartment entry
            // was already created; that action is discarded with the error.
            return err2;
        }

        return seAction;
    }

    /// <summary>
    /// Acute stress needs only one parameter, its severity, which SetSeverityFromModel reads.
    /// </summary>
    private static Res<SEAction> ToSeAcuteStress(ImmutComplexActionModel model) {
        SEAcuteStress seAction = new();

        // nameof yields the exact class name, so the key looked up is SEAcuteStress.Severity;
        // renaming the CDM type would change the key as well.
        if (SetSeverityFromModel(nameof(SEAcuteStress), model, seAction.GetSeverity()).IsErr(out Exception? err)) {
            return err;
        }

        return seAction;
    }

    /// <summary>
    /// Airway obstruction carries only a severity, read from SEAirwayObstruction.Severity.
    /// </summary>
    private static Res<SEAction> ToSeAirwayObstruction(ImmutComplexActionModel model) {
        SEAirwayObstruction seAction = new();

        if (SetSeverityFromModel(nameof(SEAirwayObstruction), model, seAction.GetSeverity()).IsErr(out Exception? err)) {
            return err;
        }

        return seAction;
    }

    /// <summary>
    /// Arrhythmia takes a single selection, SEArrhythmia.Type, which must name a defined
    /// eHeartRhythm member; no numbers are read.
    /// </summary>
    private static Res<SEAction> ToSeArrhythmia(ImmutComplexActionModel model) {
        SEArrhythmia seAction = new();

        if (!model.FindSeSelectionParameterValue("SEArrhythmia.Type").IsSome(out string? type)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEArrhythmia.Type";
        }

        if (ParseEnumValue<eHeartRhythm>(type).IsErr(out Exception? err, out eHeartRhythm heartRhythm)) {
            return err;
        }

        // The parsed rhythm is the action's only setting.
        seAction.SetRhythm(heartRhythm);
        return seAction;
    }

    /// <summary>
    /// Asthma attack carries only a severity, read from SEAsthmaAttack.Severity.
    /// </summary>
    private static Res<SEAction> ToSeAsthmaAttack(ImmutComplexActionModel model) {
        SEAsthmaAttack seAction = new();

        if (SetSeverityFromModel(nameof(SEAsthmaAttack), model, seAction.GetSeverity()).IsErr(out Exception? err)) {
            return err;
        }

        return seAction;
    }

    /// <summary>
    /// Brain injury carries only a severity, read from SEBrainInjury.Severity.
    /// </summary>
    private static Res<SEAction> ToSeBrainInjury(ImmutComplexActionModel model) {
        SEBrainInjury seAction = new();

        if (SetSeverityFromModel(nameof(SEBrainInjury), model, seAction.GetSeverity()).IsErr(out Exception? err)) {
            return err;
        }

        return seAction;
    }

    /// <summary>
    /// Bronchoconstriction carries only a severity, read from SEBronchoconstriction.Severity.
    /// </summary>
    private static Res<SEAction> ToSeBronchoconstriction(ImmutComplexActionModel model) {
        SEBronchoconstriction seAction = new();

        if (SetSeverityFromModel(nameof(SEBronchoconstriction), model, seAction.GetSeverity())
            .IsErr(out Exception? err)) {
            return err;
        }

        return seAction;
    }

    /// <summary>
    /// Reads three number-and-unit pairs in order: Force, Depth and CompressionPeriod. Each pair is
    /// resolved with its own unit kind (force, length and time) inside its own try block, and any
    /// exception there is returned as the error. An earlier value that was already stored does not
    /// survive a later failure, because the whole action is dropped.
    /// </summary>
    private static Res<SEAction> ToSeChestCompression(ImmutComplexActionModel model) {
        SEChestCompression seAction = new();

        if (!model.FindSeUnitNumberParameterValue("SEChestCompression.Force")
            .IsSome(out (double Force, string Unit) force)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEChestCompression.Force";
        }

        try {
            ForceUnit unit = ForceUnit.FromString(force.Unit);
            seAction.GetForce().SetValue(force.Force, unit);
        }
        catch (Exception ex) {
            return ex;
        }

        // Depth is read only after the force has been stored; a missing depth still discards the
        // whole action.
        if (!model.FindSeUnitNumberParameterValue("SEChestCompression.Depth")
            .IsSome(out (double Force, string Unit) depth)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEChestCompression.Depth";
        }

        try {
            LengthUnit unit = LengthUnit.FromString(depth.Unit);
            seAction.GetDepth().SetValue(depth.Force, unit);
        }
        catch (Exception ex) {
            return ex;
        }

        // The compression period is a duration, so its symbol is resolved as a TimeUnit.
        if (!model.FindSeUnitNumberParameterValue("SEChestCompression.CompressionPeriod")
            .IsSome(out (double Force, string Unit) period)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEChestCompression.CompressionPeriod";
        }

        try {
            TimeUnit unit = TimeUnit.FromString(period.Unit);
            seAction.GetCompressionPeriod().SetValue(period.Force, unit);
        }
        catch (Exception ex) {
            return ex;
        }

        return seAction;
    }

    /// <summary>
    /// An occlusive dressing needs two enum selections: Side as eSide and State as eSwitch. Each
    /// one is parsed and stored before the next is read.
    /// </summary>
    private static Res<SEAction> ToSeChestOcclusiveDressing(ImmutComplexActionModel model) {
        SEChestOcclusiveDressing seAction = new();

        if (!model.FindSeSelectionParameterValue("SEChestOcclusiveDressing.Side")
            .IsSome(out string? sideStr)) {

            return "[ComplexActionModelConverter] Could not find parameter for SEChestOcclusiveDressing.Side";
        }

        if (ParseEnumValue<eSide>(sideStr).IsErr(out Exception? err, out eSide side)) {
            return err;
        }

        seAction.SetSide(side);

        if (!model.FindSeSelectionParameterValue("SEChestOcclusiveDressing.State")
            .IsSome(out string? stateStr)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEChestOcclusiveDressing.State";
        }

        // The name err2 is needed because the out variable err from the side check stays in scope
        // for the rest of the method.
        if (ParseEnumValue<eSwitch>(stateStr).IsErr(out Exception? err2, out eSwitch state)) {
            return err2;
        }

        seAction.SetState(state);

        return seAction;
    }

    /// <summary>
    /// Builds a COPD exacerbation from a compartment selection plus two unitless severities. The
    /// emphysema severity is stored per compartment, and the bronchitis severity is stored in a
    /// single scalar for the whole action.
    /// </summary>
    private static Res<SEAction> ToSeChronicObstructivePulmonaryDiseaseExacerbation(ImmutComplexActionModel model) {
        SEChronicObstructivePulmonaryDiseaseExacerbation seAction = new();

        if (!model.FindSeSelectionParameterValue("SEChronicObstructivePulmonaryDiseaseExacerbation.EmphysemaLungCompartment")
            .IsSome(out string? lungCompartmentStr)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEChronicObstructivePulmonaryDiseaseExacerbation.EmphysemaLungCompartment";
        }

        if (ParseEnumValue<eLungCompartment>(lungCompartmentStr).IsErr(out Exception? err, out eLungCompartment lungCompartment)) {
            return err;
        }

        // The emphysema severity is read before the compartment's scalar is created, so when it is
        // missing the severities map is never touched.
        if (!model.FindSeNumberParameterValue("SEChronicObstructivePulmonaryDiseaseExacerbation.EmphysemaSeverity").IsSome(out double emphysemaSeverity)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEChronicObstructivePulmonaryDiseaseExacerbation.EmphysemaSeverity";
        }

        // Initialize the scaler
        seAction.GetEmphysemaSeverities()[lungCompartment] = new SEScalar0To1();

        // The scalar just stored under this compartment is looked up again by the same compartment
        // and receives the value, so only that compartment is set.
        seAction.GetEmphysemaSeverity(lungCompartment).SetValue(emphysemaSeverity);

        if (!model.FindSeNumberParameterValue("SEChronicObstructivePulmonaryDiseaseExacerbation.BronchitisSeverity").IsSome(out double bronchitisSeverity)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEChronicObstructivePulmonaryDiseaseExacerbation.BronchitisSeverity";
        }

        // Bronchitis has one severity for the whole action, with no compartment.
        seAction.GetBronchitisSeverity().SetValue(bronchitisSeverity);

        return seAction;
    }

    /// <summary>
    /// Dyspnea has two unitless severities with their own key names rather than a single .Severity
    /// key, so SetSeverityFromModel is not used. Both must be present.
    /// </summary>
    private static Res<SEAction> ToSeDyspnea(ImmutComplexActionModel model) {
        SEDyspnea seAction = new();

        if (!model.FindSeNumberParameterValue("SEDyspnea.TidalVolumeSeverity").IsSome(out double tidalVolumeSeverity)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEDyspnea.TidalVolumeSeverity";
        }

        seAction.GetTidalVolumeSeverity().SetValue(tidalVolumeSeverity);

        if (!model.FindSeNumberParameterValue("SEDyspnea.RespirationRateSeverity").IsSome(out double respirationRateSeverity)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEDyspnea.RespirationRateSeverity";
        }

        seAction.GetRespirationRateSeverity().SetValue(respirationRateSeverity);

        return seAction;
    }

    /// <summary>
    /// Exercise needs only a unitless intensity, stored as given.
    /// </summary>
    private static Res<SEAction> ToSeExercise(ImmutComplexActionModel model) {
        SEExercise seAction = new();

        if (!model.FindSeNumberParameterValue("SEExercise.Intensity").IsSome(out double intensity)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEExercise.Intensity";
        }

        seAction.GetIntensity().SetValue(intensity);
        return seAction;
    }

    /// <summary>
    /// Shared builder for internal and external hemorrhages. The key prefix joins the class name to
    /// the enum member's name, so for eHemorrhage_Type.External the keys are
    /// SEHemorrhageExternal.Compartment and SEHemorrhageExternal.FlowRate. These prefixes match the
    /// names dispatched in ToSeAction. The type is set before any parameter is read, and then a
    /// compartment selection and a volume-per-time flow rate are both required.
    /// </summary>
    private static Res<SEAction> ToSeHemorrhage(ImmutComplexActionModel model, eHemorrhage_Type type) {
        // Adding an enum to a string uses the member's name, so "SEHemorrhage" plus Internal gives
        // "SEHemorrhageInternal".
        string prefix = nameof(SEHemorrhage) + type;

        SEHemorrhage seAction = new();

        seAction.SetType(type);

        if (!model.FindSeSelectionParameterValue($"{prefix}.Compartment")
            .IsSome(out string? compartmentStr)) {
            return $"[ComplexActionModelConverter] Could not find parameter for {prefix}.Compartment";
        }

        // The compartment text must be a defined eHemorrhage_Compartment member.
        if (ParseEnumValue<eHemorrhage_Compartment>(compartmentStr)
            .IsErr(out Exception? err, out eHemorrhage_Compartment compartment)) {
            return err;
        }

        seAction.SetCompartment(compartment);

        // The flow rate arrives as a number plus a symbol, and the symbol is resolved as a
        // VolumePerTimeUnit below.
        if (!model.FindSeUnitNumberParameterValue($"{prefix}.FlowRate")
            .IsSome(out (double Quantity, string Symbol) flowRate)) {
            return $"[ComplexActionModelConverter] Could not find parameter for {prefix}.FlowRate";
        }

        try {
            VolumePerTimeUnit unit = VolumePerTimeUnit.FromString(flowRate.Symbol);
            seAction.GetFlowRate().SetValue(flowRate.Quantity, unit);
        }
        catch (Exception ex) {
            return ex;
        }

        return seAction;
    }

    /// <summary>
    /// Impaired alveolar exchange carries only a severity, read from
    /// SEImpairedAlveolarExchangeExacerbation.Severity.
    /// </summary>
    private static Res<SEAction> ToSeImpairedAlveolarExchangeExacerbation(ImmutComplexActionModel model) {
        SEImpairedAlveolarExchangeExacerbation seAction = new();
        if (SetSeverityFromModel(nameof(SEImpairedAlveolarExchangeExacerbation), model, seAction.GetSeverity())
            .IsErr(out Exception? err)) {
            return err;
        }

        return seAction;
    }

    /// <summary>
    /// Intubation takes a single selection that must name a defined eIntubation_Type member.
    /// </summary>
    private static Res<SEAction> ToSeIntubation(ImmutComplexActionModel model) {
        SEIntubation seAction = new();
        if (!model.FindSeSelectionParameterValue("SEIntubation.Type").IsSome(out string? typeStr)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEIntubation.Type";
        }

        if (ParseEnumValue<eIntubation_Type>(typeStr).IsErr(out Exception? err, out eIntubation_Type type)) {
            return err;
        }

        seAction.SetType(type);
        return seAction;
    }

    /// <summary>
    /// Same shape as the occlusive dressing: a Side as eSide, then a State as eSwitch, each stored
    /// as soon as it parses.
    /// </summary>
    private static Res<SEAction> ToSeNeedleDecompression(ImmutComplexActionModel model) {
        SENeedleDecompression seAction = new();
        if (!model.FindSeSelectionParameterValue("SENeedleDecompression.Side")
            .IsSome(out string? sideStr)) {

            return "[ComplexActionModelConverter] Could not find parameter for SENeedleDecompression.Side";
        }

        if (ParseEnumValue<eSide>(sideStr).IsErr(out Exception? err, out eSide side)) {
            return err;
        }

        seAction.SetSide(side);

        if (!model.FindSeSelectionParameterValue("SENeedleDecompression.State")
            .IsSome(out string? stateStr)) {
            return "[ComplexActionModelConverter] Could not find parameter for SENeedleDecompression.State";
        }

        // err2 again avoids clashing with err, which is still in scope from the side check.
        if (ParseEnumValue<eSwitch>(stateStr).IsErr(out Exception? err2, out eSwitch state)) {
            return err2;
        }

        seAction.SetState(state);

        return seAction;
    }

    /// <summary>
    /// A pericardial effusion needs one effusion rate, given as a number with a volume-per-time
    /// symbol.
    /// </summary>
    private static Res<SEAction> ToSePericardialEffusion(ImmutComplexActionModel model) {
        SEPericardialEffusion seAction = new();
        if (!model.FindSeUnitNumberParameterValue("SEPericardialEffusion.EffusionRate").IsSome(out (double rate, string unit) rateWithUnit)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEPericardialEffusion.EffusionRate";
        }

        try {
            VolumePerTimeUnit unit = VolumePerTimeUnit.FromString(rateWithUnit.unit);
            seAction.GetEffusionRate().SetValue(rateWithUnit.rate, unit);
        }
        catch (Exception ex) {
            return ex;
        }

        return seAction;
    }

    /// <summary>
    /// Pulmonary shunt carries only a severity, read from SEPulmonaryShuntExacerbation.Severity.
    /// </summary>
    private static Res<SEAction> ToSePulmonaryShuntExacerbation(ImmutComplexActionModel model) {
        SEPulmonaryShuntExacerbation seAction = new();

        if (SetSeverityFromModel(nameof(SEPulmonaryShuntExacerbation), model, seAction.GetSeverity()).IsErr(out Exception? err)) {
            return err;
        }

        return seAction;
    }

    /// <summary>
    /// Respiratory fatigue carries only a severity, read from SERespiratoryFatigue.Severity.
    /// </summary>
    private static Res<SEAction> ToSeRespiratoryFatigue(ImmutComplexActionModel model) {
        SERespiratoryFatigue seAction = new();

        if (SetSeverityFromModel(nameof(SERespiratoryFatigue), model, seAction.GetSeverity()).IsErr(out Exception? err)) {
            return err;
        }

        return seAction;
    }

    /// <summary>
    /// Needs four parameters, in this order: the Drugs selection, used as the substance name
    /// exactly as written; the AdminRoute enum; a Dose given as a volume; and a Concentration given
    /// as mass per volume. Any missing one discards the action.
    /// </summary>
    private static Res<SEAction> ToSeSubstanceBolus(ImmutComplexActionModel model) {
        SESubstanceBolus seAction = new();

        if (!model.FindSeSelectionParameterValue("SESubstanceBolus.Drugs").IsSome(out string? drug)) {
            return "[ComplexActionModelConverter] Could not find parameter for SESubstanceBolus.Drugs";
        }

        // The drug text is not parsed or checked here; it goes straight to the action as the
        // substance.
        seAction.SetSubstance(drug);

        if (!model.FindSeSelectionParameterValue("SESubstanceBolus.AdminRoute")
            .IsSome(out string? adminRouteStr)) {
            return "[ComplexActionModelConverter] Could not find parameter for SESubstanceBolus.AdminRoute";
        }

        // The route must be a defined eSubstanceAdministration_Route member.
        if (ParseEnumValue<eSubstanceAdministration_Route>(adminRouteStr).IsErr(out Exception? err, out eSubstanceAdministration_Route adminRoute)) {
            return err;
        }

        seAction.SetAdminRoute(adminRoute);

        if (!model.FindSeUnitNumberParameterValue("SESubstanceBolus.Dose")
            .IsSome(out (double Quantity, string Symbol) dose)) {
            return "[ComplexActionModelConverter] Could not find parameter for SESubstanceBolus.Dose";
        }

        try {
            // The dose is a volume rather than a mass, so its symbol must resolve as a VolumeUnit.
            VolumeUnit volumeUnit = VolumeUnit.FromString(dose.Symbol);
            seAction.GetDose().SetValue(dose.Quantity, volumeUnit);
        }
        catch (Exception ex) {
            return ex;
        }

        if (!model.FindSeUnitNumberParameterValue("SESubstanceBolus.Concentration")
            .IsSome(out (double Quantity, string Symbol) concentration)) {
            return "[ComplexActionModelConverter] Could not find parameter for SESubstanceBolus.Concentration";
        }

        try {
            // The concentration symbol is resolved as a MassPerVolumeUnit, and any exception is
            // returned as the error.
            MassPerVolumeUnit unit = MassPerVolumeUnit.FromString(concentration.Symbol);
            seAction.GetConcentration().SetValue(concentration.Quantity, unit);
        }
        catch (Exception ex) {
            return ex;
        }

        return seAction;
    }

    /// <summary>
    /// A compound infusion needs the compound name as text, a bag volume with a volume unit, and an
    /// infusion rate with a volume-per-time unit, read in that order.
    /// </summary>
    private static Res<SEAction> ToSeSubstanceCompoundInfusion(ImmutComplexActionModel model) {
        SESubstanceCompoundInfusion seAction = new();

        if (!model.FindSeSelectionParameterValue("SESubstanceCompoundInfusion.SubstanceCompound")
            .IsSome(out string? substanceCompound)) {
            return "[ComplexActionModelConverter] Could not find parameter for SESubstanceCompoundInfusion.SubstanceCompound";
        }

        // The compound name is passed through unchecked.
        seAction.SetSubstanceCompound(substanceCompound);

        if (!model.FindSeUnitNumberParameterValue("SESubstanceCompoundInfusion.BagVolume")
            .IsSome(out (double Quantity, string Symbol) bagVolume)) {
            return "[ComplexActionModelConverter] Could not find parameter for SESubstanceCompoundInfusion.BagVolume";
        }

        try {
            VolumeUnit unit = VolumeUnit.FromString(bagVolume.Symbol);
            seAction.GetBagVolume().SetValue(bagVolume.Quantity, unit);
        }
        catch (Exception ex) {
            return ex;
        }

        if (!model.FindSeUnitNumberParameterValue("SESubstanceCompoundInfusion.Rate")
            .IsSome(out (double Quantity, string Symbol) rate)) {
            return "[ComplexActionModelConverter] Could not find parameter for SESubstanceCompoundInfusion.Rate";
        }

        try {
            VolumePerTimeUnit unit = VolumePerTimeUnit.FromString(rate.Symbol);
            seAction.GetRate().SetValue(rate.Quantity, unit);
        }
        catch (Exception ex) {
            return ex;
        }

        return seAction;
    }

    /// <summary>
    /// A substance infusion needs the substance name as text, a volume-per-time rate, and a
    /// mass-per-volume concentration, read in that order.
    /// </summary>
    private static Res<SEAction> ToSeSubstanceInfusion(ImmutComplexActionModel model) {
        SESubstanceInfusion seAction = new();

        if (!model.FindSeSelectionParameterValue("SESubstanceInfusion.Substance")
            .IsSome(out string? substance)) {
            return "[ComplexActionModelConverter] Could not find parameter for SESubstanceInfusion.Substance";
        }

        seAction.SetSubstance(substance);

        if (!model.FindSeUnitNumberParameterValue("SESubstanceInfusion.Rate")
            .IsSome(out (double Quantity, string Symbol) rate)) {
            return "[ComplexActionModelConverter] Could not find parameter for SESubstanceInfusion.Rate";
        }

        try {
            VolumePerTimeUnit unit = VolumePerTimeUnit.FromString(rate.Symbol);
            seAction.GetRate().SetValue(rate.Quantity, unit);
        }
        catch (Exception ex) {
            return ex;
        }

        if (!model.FindSeUnitNumberParameterValue("SESubstanceInfusion.Concentration")
            .IsSome(out (double Quantity, string Symbol) concentration)) {
            return "[ComplexActionModelConverter] Could not find parameter for SESubstanceInfusion.Concentration";
        }

        try {
            MassPerVolumeUnit unit = MassPerVolumeUnit.FromString(concentration.Symbol);
            seAction.GetConcentration().SetValue(concentration.Quantity, unit);
        }
        catch (Exception ex) {
            return ex;
        }

        return seAction;
    }

    /// <summary>
    /// Supplemental oxygen reads a device selection and a volume-per-time flow from the model. Its
    /// volume is not read from the model but set to a fixed value further down.
    /// </summary>
    private static Res<SEAction> ToSeSupplementalOxygen(ImmutComplexActionModel model) {
        SESupplementalOxygen seAction = new();

        if (!model.FindSeSelectionParameterValue("SESupplementalOxygen.Device").IsSome(out string? deviceStr)) {
            return "[ComplexActionModelConverter] Could not find parameter for SESupplementalOxygen.Device";
        }

        // The device text must be a defined eSupplementalOxygen_Device member.
        if (ParseEnumValue<eSupplementalOxygen_Device>(deviceStr).IsErr(out Exception? err, out eSupplementalOxygen_Device device)) {
            return err;
        }

        seAction.SetDevice(device);

        if (!model.FindSeUnitNumberParameterValue("SESupplementalOxygen.Flow")
            .IsSome(out (double Quantity, string Symbol) flow)) {
            return "[ComplexActionModelConverter] Could not find parameter for SESupplementalOxygen.Flow";
        }

        try {
            VolumePerTimeUnit unit = VolumePerTimeUnit.FromString(flow.Symbol);
            seAction.GetFlow().SetValue(flow.Quantity, unit);
        }
        catch (Exception ex) {
            return ex;
        }

        (double Quantity, string Symbol) skipBolusVolume = (1e+9, "L");
        // The volume comes from the fixed pair above, 1e+9 in litres, for every supplemental
        // oxygen action, whatever the model holds. The try matches the other unit blocks and
        // returns any exception from resolving "L" or from setting the value.
        try {
            VolumeUnit unit = VolumeUnit.FromString(skipBolusVolume.Symbol);
            seAction.GetVolume().SetValue(skipBolusVolume.Quantity, unit);
        }
        catch (Exception ex) {
            return ex;
        }

        return seAction;
    }

    /// <summary>
    /// A tension pneumothorax needs three things in order: a Side as eSide, a Type parsed as eGate,
    /// and the shared severity. Each step can end the method with an error.
    /// </summary>
    private static Res<SEAction> ToSeTensionPneumothorax(ImmutComplexActionModel model) {
        SETensionPneumothorax seAction = new();
        if (!model.FindSeSelectionParameterValue("SETensionPneumothorax.Side").IsSome(out string? sideStr)) {
            return "[ComplexActionModelConverter] Could not find parameter for SETensionPneumothorax.Side";
        }

        if (ParseEnumValue<eSide>(sideStr).IsErr(out Exception? err, out eSide side)) {
            return err;
        }

        seAction.SetSide(side);

        if (!model.FindSeSelectionParameterValue("SETensionPneumothorax.Type").IsSome(out string? typeStr)) {
            return "[ComplexActionModelConverter] Could not find parameter for SETensionPneumothorax.Type";
        }

        // The Type selection is parsed as an eGate value, so its text must name a member of that
        // enum.
        if (ParseEnumValue<eGate>(typeStr).IsErr(out Exception? err2, out eGate type)) {
            return err2;
        }

        seAction.SetType(type);

        // The severity comes last, under the key SETensionPneumothorax.Severity.
        if (SetSeverityFromModel(nameof(SETensionPneumothorax), model, seAction.GetSeverity()).IsErr(out Exception? err3)) {
            return err3;
        }

        return seAction;
    }

    /// <summary>
    /// Reads the State selection into the ventilator connection, then FiO2 as a unitless fraction,
    /// then three number-and-unit pairs under the keys PEEP, VT and Flow. Each symbol is resolved
    /// with the unit type of the field that receives it. The VT value is stored as delta pressure
    /// support and must carry a pressure symbol, and the Flow value is stored as the slope and must
    /// carry a time symbol.
    /// </summary>
    private static Res<SEAction> ToSeMechanicalVentilatorContinuousPositiveAirwayPressure(ImmutComplexActionModel model) {
        SEMechanicalVentilatorContinuousPositiveAirwayPressure seAction = new();

        if (!model.FindSeSelectionParameterValue("SEMechanicalVentilatorContinuousPositiveAirwayPressure.State")
            .IsSome(out string? state)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEMechanicalVentilatorContinuousPositiveAirwayPressure.State";
        }

        if (ParseEnumValue<eSwitch>(state).IsErr(out Exception? err, out eSwitch status)) {
            return err;
        }

        // The State selection drives SetConnection here, as it does in the pressure and volume
        // control builders.
        seAction.SetConnection(status);

        if (!model.FindSeNumberParameterValue("SEMechanicalVentilatorContinuousPositiveAirwayPressure.FiO2")
            .IsSome(out double fio2)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEMechanicalVentilatorContinuousPositiveAirwayPressure.FiO2";
        }

        // FiO2 is a plain number stored directly as the fraction of inspired oxygen.
        seAction.GetFractionInspiredOxygen().SetValue(fio2);

        if (!model.FindSeUnitNumberParameterValue("SEMechanicalVentilatorContinuousPositiveAirwayPressure.PEEP")
            .IsSome(out (double peep, string peepUnit) rate)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEMechanicalVentilatorContinuousPositiveAirwayPressure.PEEP";
        }

        try {
            PressureUnit unit = PressureUnit.FromString(rate.peepUnit);
            // PEEP is resolved as a PressureUnit before it is stored.
            seAction.GetPositiveEndExpiratoryPressure().SetValue(rate.peep, unit);
        }
        catch (Exception ex) {
            return ex;
        }

        if (!model.FindSeUnitNumberParameterValue("SEMechanicalVentilatorContinuousPositiveAirwayPressure.VT")
            .IsSome(out (double concentration, string concentrationUnit) concentration)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEMechanicalVentilatorContinuousPositiveAirwayPressure.VT";
        }

        try {
            PressureUnit unit = PressureUnit.FromString(concentration.concentrationUnit);
            seAction.GetDeltaPressureSupport().SetValue(concentration.concentration, unit);
        }
        catch (Exception ex) {
            return ex;
        }

        if (!model.FindSeUnitNumberParameterValue("SEMechanicalVentilatorContinuousPositiveAirwayPressure.Flow")
            .IsSome(out (double slope, string slopeUnit) slope)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEMechanicalVentilatorContinuousPositiveAirwayPressure.Flow";
        }

        try {
            TimeUnit unit = TimeUnit.FromString(slope.slopeUnit);
            seAction.GetSlope().SetValue(slope.slope, unit);
        }
        catch (Exception ex) {
            return ex;
        }

        return seAction;
    }

    /// <summary>
    /// A ventilator hold needs only a State selection that parses as eSwitch.
    /// </summary>
    private static Res<SEAction> ToSeMechanicalVentilatorHold(ImmutComplexActionModel model) {
        SEMechanicalVentilatorHold seAction = new();
        if (!model.FindSeSelectionParameterValue("SEMechanicalVentilatorHold.State").IsSome(out string? state)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEMechanicalVentilatorHold.State";
        }

        if (ParseEnumValue<eSwitch>(state).IsErr(out Exception? err, out eSwitch status)) {
            return err;
        }

        seAction.SetState(status);
        return seAction;
    }

    /// <summary>
    /// Pressure control reads eight parameters in a fixed order: the State into the connection, the
    /// Mode enum, FiO2 as a plain number, then Pinsp (pressure), Ti (time), RR (frequency), PEEP
    /// (pressure) and Slope (time) as number-and-unit pairs. The first one missing or failing
    /// discards the action.
    /// </summary>
    private static Res<SEAction> ToSeMechanicalVentilatorPressureControl(ImmutComplexActionModel model) {
        SEMechanicalVentilatorPressureControl seAction = new();

        if (!model.FindSeSelectionParameterValue("SEMechanicalVentilatorPressureControl.State").IsSome(out string? state)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEMechanicalVentilatorPressureControl.State";
        }

        if (ParseEnumValue<eSwitch>(state).IsErr(out Exception? err, out eSwitch status)) {
            return err;
        }

        seAction.SetConnection(status);

        if (!model.FindSeSelectionParameterValue("SEMechanicalVentilatorPressureControl.Mode").IsSome(out string? modeStr)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEMechanicalVentilatorPressureControl.Mode";
        }

        // The Mode must be a defined eMechanicalVentilator_PressureControlMode member.
        if (ParseEnumValue<eMechanicalVentilator_PressureControlMode>(modeStr).IsErr(out Exception? err2, out eMechanicalVentilator_PressureControlMode mode)) {
            return err2;
        }

        seAction.SetMode(mode);

        if (!model.FindSeNumberParameterValue("SEMechanicalVentilatorPressureControl.FiO2").IsSome(out double fio2)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEMechanicalVentilatorPressureControl.FiO2";
        }

        seAction.GetFractionInspiredOxygen().SetValue(fio2);

        if (!model.FindSeUnitNumberParameterValue("SEMechanicalVentilatorPressureControl.Pinsp").IsSome(out (double rate, string rateUnit) rate)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEMechanicalVentilatorPressureControl.Pinsp";
        }

        try {
            PressureUnit unit = PressureUnit.FromString(rate.rateUnit);
            // Pinsp is stored as the inspiratory pressure, so its symbol must resolve as a
            // PressureUnit.
            seAction.GetInspiratoryPressure().SetValue(rate.rate, unit);
        }
        catch (Exception ex) {
            return ex;
        }

        if (!model.FindSeUnitNumberParameterValue("SEMechanicalVentilatorPressureControl.Ti")
            .IsSome(out (double quantity, string unit) period)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEMechanicalVentilatorPressureControl.Ti";
        }

        try {
            TimeUnit unit = TimeUnit.FromString(period.unit);
            // Ti is the inspiratory period, a duration resolved as a TimeUnit.
            seAction.GetInspiratoryPeriod().SetValue(period.quantity, unit);
        }
        catch (Exception ex) {
            return ex;
        }

        if (!model.FindSeUnitNumberParameterValue("SEMechanicalVentilatorPressureControl.RR").IsSome(out (double concentration, string concentrationUnit) concentration)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEMechanicalVentilatorPressureControl.RR";
        }

        try {
            // RR is a rate, so its symbol resolves as a FrequencyUnit.
            FrequencyUnit unit = FrequencyUnit.FromString(concentration.concentrationUnit);
            seAction.GetRespirationRate().SetValue(concentration.concentration, unit);
        }
        catch (Exception ex) {
            return ex;
        }

        if (!model.FindSeUnitNumberParameterValue("SEMechanicalVentilatorPressureControl.PEEP").IsSome(out (double peep, string unit) peep)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEMechanicalVentilatorPressureControl.PEEP";
        }

        try {
            PressureUnit unit = PressureUnit.FromString(peep.unit);
            seAction.GetPositiveEndExpiratoryPressure().SetValue(peep.peep, unit);
        }
        catch (Exception ex) {
            return ex;
        }

        if (!model.FindSeUnitNumberParameterValue("SEMechanicalVentilatorPressureControl.Slope").IsSome(out (double slope, string slopeUnit) slope)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEMechanicalVentilatorPressureControl.Slope";
        }

        try {
            TimeUnit unit = TimeUnit.FromString(slope.slopeUnit);
            // Slope is a duration and is resolved as a TimeUnit.
            seAction.GetSlope().SetValue(slope.slope, unit);
        }
        catch (Exception ex) {
            return ex;
        }

        return seAction;
    }

    /// <summary>
    /// Volume control reads the State into the connection, FiO2 as a plain number, then VT
    /// (volume), Ti (time), RR (frequency), PEEP (pressure) and Flow (volume per time) as
    /// number-and-unit pairs, in that order.
    /// </summary>
    private static Res<SEAction> ToSeMechanicalVentilatorVolumeControl(ImmutComplexActionModel model) {
        SEMechanicalVentilatorVolumeControl seAction = new();
        if (!model.FindSeSelectionParameterValue("SEMechanicalVentilatorVolumeControl.State").IsSome(out string? state)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEMechanicalVentilatorVolumeControl.State";
        }

        if (ParseEnumValue<eSwitch>(state).IsErr(out Exception? err, out eSwitch status)) {
            return err;
        }

        seAction.SetConnection(status);

        if (!model.FindSeNumberParameterValue("SEMechanicalVentilatorVolumeControl.FiO2").IsSome(out double fio2)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEMechanicalVentilatorVolumeControl.FiO2";
        }

        seAction.GetFractionInspiredOxygen().SetValue(fio2);

        if (!model.FindSeUnitNumberParameterValue("SEMechanicalVentilatorVolumeControl.VT").IsSome(out (double rate, string rateUnit) tidalVolume)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEMechanicalVentilatorVolumeControl.VT";
        }

        try {
            VolumeUnit unit = VolumeUnit.FromString(tidalVolume.rateUnit);
            // VT is stored as the tidal volume here, so its symbol must resolve as a VolumeUnit,
            // unlike the pressure-typed VT key of the CPAP builder.
            seAction.GetTidalVolume().SetValue(tidalVolume.rate, unit);
        }
        catch (Exception ex) {
            return ex;
        }

        if (!model.FindSeUnitNumberParameterValue("SEMechanicalVentilatorVolumeControl.Ti")
            .IsSome(out (double quantity, string unit) period)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEMechanicalVentilatorVolumeControl.Ti";
        }

        try {
            TimeUnit unit = TimeUnit.FromString(period.unit);
            seAction.GetInspiratoryPeriod().SetValue(period.quantity, unit);
        }
        catch (Exception ex) {
            return ex;
        }

        if (!model.FindSeUnitNumberParameterValue("SEMechanicalVentilatorVolumeControl.RR").IsSome(out (double concentration, string concentrationUnit) rr)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEMechanicalVentilatorVolumeControl.RR";
        }

        try {
            FrequencyUnit unit = FrequencyUnit.FromString(rr.concentrationUnit);
            // RR resolves as a FrequencyUnit, as in pressure control.
            seAction.GetRespirationRate().SetValue(rr.concentration, unit);
        }
        catch (Exception ex) {
            return ex;
        }

        if (!model.FindSeUnitNumberParameterValue("SEMechanicalVentilatorVolumeControl.PEEP")
            .IsSome(out (double quantity, string unit) peep)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEMechanicalVentilatorVolumeControl.PEEP";
        }

        try {
            PressureUnit unit = PressureUnit.FromString(peep.unit);
            seAction.GetPositiveEndExpiratoryPressure().SetValue(peep.quantity, unit);
        }
        catch (Exception ex) {
            return ex;
        }

        if (!model.FindSeUnitNumberParameterValue("SEMechanicalVentilatorVolumeControl.Flow")
            .IsSome(out (double quantity, string unit) flow)) {
            return "[ComplexActionModelConverter] Could not find parameter for SEMechanicalVentilatorVolumeControl.Flow";
        }

        try {
            VolumePerTimeUnit unit = VolumePerTimeUnit.FromString(flow.unit);
            // Flow is stored as a volume-per-time rate, unlike the Flow key of the CPAP builder,
            // which is stored as a time.
            seAction.GetFlow().SetValue(flow.quantity, unit);
        }
        catch (Exception ex) {
            return ex;
        }

        return seAction;
    }

    /// <summary>
    /// A ventilator leak carries only a severity, read from SEMechanicalVentilatorLeak.Severity.
    /// </summary>
    private static Res<SEAction> ToSeMechanicalVentilatorLeak(ImmutComplexActionModel model) {
        SEMechanicalVentilatorLeak seAction = new();

        if (SetSeverityFromModel(nameof(SEMechanicalVentilatorLeak), model, seAction.GetSeverity()).IsErr(out Exception? err)) {
            return err;
        }

        return seAction;
    }

    /// <summary>
    /// Parses text into a member of enum T in two checks. Enum.TryParse accepts member names
    /// (case-sensitive with this overload) and also numeric text, so an undefined number such as
    /// "99" still parses. Enum.IsDefined then rejects any value that is not a declared member: for
    /// a three-member enum, "99" passes the first check and fails the second, while a misspelled
    /// name fails the first. A null input fails the first check. T must be an enum type.
    /// </summary>
    private static Res<T> ParseEnumValue<T>(string value) where T : struct {
        if (!Enum.TryParse(value, out T parsedValue)) {
            // Returning a string turns this into an error result that names both the enum type and
            // the rejected input.
            return string.Format("[ActionModelConverter] Failed to parse enum {0}, input value is {1}", typeof(T), value);
        }

        // This check also rejects comma-joined name lists that TryParse combines into one value,
        // unless that combined value is itself declared.
        if (!Enum.IsDefined(typeof(T), parsedValue)) {
            return $"[ActionModelConverter] Value {value} is not defined in enum {typeof(T)}";
        }

        return parsedValue;
    }

    /// <summary>
    /// Shared step for actions with a single severity: it looks up actionName followed by
    /// ".Severity" as a plain number and writes it into the given SEScalar0To1. Because the caller
    /// chooses the target, the ARDS builder can pass its per-compartment scalar while the other
    /// builders pass their single one. For actionName SEBrainInjury with a stored 0.7, the key is
    /// SEBrainInjury.Severity and the target receives 0.7. The non-generic Res means callers only
    /// need to check IsErr.
    /// </summary>
    private static Res SetSeverityFromModel(string actionName, ImmutComplexActionModel model, SEScalar0To1 target) {
        if (!model.FindSeNumberParameterValue($"{actionName}.Severity").IsSome(out double severity)) {
            return $"[ComplexActionModelConverter] Could not find parameter for {actionName}.Severity";
        }

        // No range check happens here; the number goes to the scalar as found.
        target.SetValue(severity);
        return Res.Ok();
    }
}
