/*
 * Turns an ImmutActionModel, a set of named values picked by its Type string, into a matching
 * Pulse CDM SEAction ready for the engine. ToSEAction dispatches on the type to one builder per
 * action kind. Each builder makes a new action, then reads values by name: selections, plain
 * numbers, and numbers with a unit string. Enum selections go through ParseEnumValue, unit strings
 * through each unit class's FromString, and severity numbers through SetSeverityFromModel. Every
 * step returns Res, and the first failed step returns its error at once, so the partly filled
 * action is dropped and no caller ever gets it.
 */
using Core.Common;
using Pulse.CDM;
using System;

namespace Core.Physiology.Internal.Models.Action
{
    /// <summary>
    /// Stateless static class with no fields, so calls share nothing and each conversion builds its
    /// own action object from scratch.
    /// </summary>
    public static class ActionModelConverter
    {
        /// <summary>
        /// Callers match on the returned Res. A success holds a fully populated action. A failure
        /// holds a message naming the failing step, such as a missing value name, a bad enum text
        /// or an unknown unit.
        /// </summary>
        public static Res<SEAction> ToSEAction(ImmutActionModel model)
        {
            switch (model.Type)
            {
                // Most case labels are nameof the target class, so the expected Type string is
                // exactly the SE class name, for example "SEAcuteStress".
                case nameof(SEInhalerConfiguration):                                        return ToSEInhalerConfiguration(model);
                case nameof(SEAcuteRespiratoryDistressSyndromeExacerbation):                return ToSEAcuteRespiratoryDistressSyndromeExacerbation(model);
                case nameof(SEAcuteStress):                                                 return ToSEAcuteStress(model);
                case nameof(SEAirwayObstruction):                                           return ToSEAirwayObstruction(model);
                case nameof(SEArrhythmia):                                                  return ToSEArrhythmia(model);
                case nameof(SEAsthmaAttack):                                                return ToSEAsthmaAttack(model);
                case nameof(SEBrainInjury):                                                 return ToSEBrainInjury(model);
                case nameof(SEBronchoconstriction):                                         return ToSEBronchoconstriction(model);
                case nameof(SEChestCompression):                                            return ToSEChestCompression(model);
                case nameof(SEChestOcclusiveDressing):                                      return ToSEChestOcclusiveDressing(model);
                case nameof(SEChronicObstructivePulmonaryDiseaseExacerbation):              return ToSEChronicObstructivePulmonaryDiseaseExacerbation(model);
                case nameof(SEDyspnea):                                                     return ToSEDyspnea(model);
                case nameof(SEExercise):                                                    return ToSEExercise(model);
                // Hemorrhage uses two literal keys, not a nameof, because one SEHemorrhage class
                // serves both. The key picks the eHemorrhage_Type passed into the shared builder,
                // so "SEHemorrhageInternal" yields an SEHemorrhage whose type is Internal.
                case "SEHemorrhageExternal":                                                return ToSEHemorrhage(model, eHemorrhage_Type.External);
                case "SEHemorrhageInternal":                                                return ToSEHemorrhage(model, eHemorrhage_Type.Internal);
                case nameof(SEImpairedAlveolarExchangeExacerbation):                        return ToSEImpairedAlveolarExchangeExacerbation(model);
                case nameof(SEIntubation):                                                  return ToSEIntubation(model);
                case nameof(SENeedleDecompression):                                         return ToSENeedleDecompression(model);
                case nameof(SEPericardialEffusion):                                         return ToSEPericardialEffusion(model);
                case nameof(SEPulmonaryShuntExacerbation):                                  return ToSEPulmonaryShuntExacerbation(model);
                case nameof(SERespiratoryFatigue):                                          return ToSERespiratoryFatigue(model);
                case nameof(SESubstanceBolus):                                              return ToSESubstanceBolus(model);
                case nameof(SESubstanceCompoundInfusion):                                   return ToSESubstanceCompoundInfusion(model);
                case nameof(SESubstanceInfusion):                                           return ToSESubstanceInfusion(model);
                case nameof(SESupplementalOxygen):                                          return ToSESupplementalOxygen(model);
                case nameof(SETensionPneumothorax):                                         return ToSETensionPneumothorax(model);
                case nameof(SEMechanicalVentilatorContinuousPositiveAirwayPressure):        return ToSEMechanicalVentilatorContinuousPositiveAirwayPressure(model);
                case nameof(SEMechanicalVentilatorHold):                                    return ToSEMechanicalVentilatorHold(model);
                case nameof(SEMechanicalVentilatorPressureControl):                         return ToSEMechanicalVentilatorPressureControl(model);
                case nameof(SEMechanicalVentilatorVolumeControl):                           return ToSEMechanicalVentilatorVolumeControl(model);
                case nameof(SEMechanicalVentilatorLeak):                                    return ToSEMechanicalVentilatorLeak(model);
                // Any Type not listed, including a differently cased class name, ends here. The
                // message includes the raw type text.
                default:
                    return Res<SEAction>.Err($"[ActionModelConverter] Failed to convert action model, unknown type: {model.Type}");
            }
        }

        // Generic enum parsing helper
        private static Res<T> ParseEnumValue<T>(string value) where T : struct
        {
            // TryParse here is case-sensitive and also accepts numeric text, so "Left" and "1" can
            // both succeed while "left" fails.
            if (!Enum.TryParse<T>(value, out T result))
                return $"[ActionModelConverter] Failed to parse enum {typeof(T)}, input value is {value}";
            
            // Validate that the parsed value is actually defined in the enum
            if (!Enum.IsDefined(typeof(T), result))
                return $"[ActionModelConverter] Value {value} is not defined in enum {typeof(T)}";
            
            // The parsed value and the message strings above are returned directly as Res<T>,
            // relying on its implicit conversions from T and from string.
            return result;
        }

        // Generic severity setter helper
        private static Res SetSeverityFromModel(ImmutActionModel model, SEScalar0To1 target)
        {
            // Always reads the value named "Severity", so every action built through this helper
            // needs a number under exactly that name. The value goes into the given scalar as is,
            // with no range check here.
            if (model.GetNumber("Severity").IsErr(out var err, out var numberModel))
                return err;
            target.SetValue(numberModel.Current);
            return Res.Ok();
        }

        /// <summary>
        /// Fills the inhaler's nested configuration object rather than the action itself. It takes
        /// State as an eSwitch, the substance as a raw selection string, MeteredDose as a mass with
        /// unit, and NozzleLoss as a plain number.
        /// </summary>
        private static Res<SEAction> ToSEInhalerConfiguration(ImmutActionModel model)
        {
            var action = new SEInhalerConfiguration();

            if (model.GetSelection("State").IsErr(out var err1, out var stateModel))
                return err1;
            if (ParseEnumValue<eSwitch>(stateModel.Current).IsErr(out var err3, out var state))
                return err3;
            action.GetConfiguration().setState(state);

            if (model.GetSelection("Substance").IsErr(out var err4, out var substanceModel))
                return err4;
            // The substance text is handed over unchanged. This builder does no lookup or
            // validation of the name.
            action.GetConfiguration().SetSubstance(substanceModel.Current);

            if (model.GetUnitNumber("MeteredDose").IsErr(out var err5, out var meteredDoseModel))
                return err5;
            MassUnit meteredDoseUnit;
            // FromString is the only unit step that signals failure by throwing. The catch turns
            // the exception into the Res error, so a bad unit string comes back as a normal failed
            // result rather than escaping to the caller.
            try { meteredDoseUnit = MassUnit.FromString(meteredDoseModel.CurrentUnit); }
            catch (Exception ex) { return ex; }
            // The value and unit are stored together. No conversion to another unit happens here,
            // so a dose given in one mass unit stays in that unit.
            action.GetConfiguration().GetMeteredDose().SetValue(meteredDoseModel.CurrentValue, meteredDoseUnit);

            if (model.GetNumber("NozzleLoss").IsErr(out var err6, out var nozzleLossModel))
                return err6;
            action.GetConfiguration().GetNozzleLoss().SetValue(nozzleLossModel.Current);

            return action;
        }

        /// <summary>
        /// Fills severity for one lung compartment only, the one named by the LungCompartment
        /// selection. A model therefore describes a single compartment per action.
        /// </summary>
        private static Res<SEAction> ToSEAcuteRespiratoryDistressSyndromeExacerbation(ImmutActionModel model)
        {
            var action = new SEAcuteRespiratoryDistressSyndromeExacerbation();

            if (model.GetSelection("LungCompartment").IsErr(out var err1, out var compartmentModel))
                return err1;
            if (ParseEnumValue<eLungCompartment>(compartmentModel.Current).IsErr(out var err2, out var compartment))
                return err2;
            // The compartment is added as a key with a fresh scalar before GetSeverity is called
            // for it. Keep these two steps in this order.
            action.GetSeverities()[compartment] = new SEScalar0To1();
            // If Severity is missing, the method fails even though the compartment entry has
            // already been added. That entry is never seen, since the whole action is dropped.
            if (SetSeverityFromModel(model, action.GetSeverity(compartment)).IsErr(out var err3))
                return err3;

            return action;
        }

        /// <summary>
        /// Single-value action: only the shared Severity number is read.
        /// </summary>
        private static Res<SEAction> ToSEAcuteStress(ImmutActionModel model)
        {
            var action = new SEAcuteStress();
            if (SetSeverityFromModel(model, action.GetSeverity()).IsErr(out var err))
                return err;
            return action;
        }

        /// <summary>
        /// Same shape as the other severity-only builders; a model with no "Severity" value fails
        /// in the helper.
        /// </summary>
        private static Res<SEAction> ToSEAirwayObstruction(ImmutActionModel model)
        {
            var action = new SEAirwayObstruction();
            if (SetSeverityFromModel(model, action.GetSeverity()).IsErr(out var err))
                return err;
            return action;
        }

        /// <summary>
        /// The heart rhythm comes from a selection named "Type", not "Rhythm", and must parse as an
        /// eHeartRhythm member.
        /// </summary>
        private static Res<SEAction> ToSEArrhythmia(ImmutActionModel model)
        {
            var action = new SEArrhythmia();

            if (model.GetSelection("Type").IsErr(out var err1, out var typeModel))
                return err1;
            if (ParseEnumValue<eHeartRhythm>(typeModel.Current).IsErr(out var err2, out var heartRhythm))
                return err2;
            action.SetRhythm(heartRhythm);

            return action;
        }

        /// <summary>
        /// Severity-only builder; its result depends entirely on SetSeverityFromModel.
        /// </summary>
        private static Res<SEAction> ToSEAsthmaAttack(ImmutActionModel model)
        {
            var action = new SEAsthmaAttack();
            if (SetSeverityFromModel(model, action.GetSeverity()).IsErr(out var err))
                return err;
            return action;
        }

        /// <summary>
        /// Severity-only builder; its result depends entirely on SetSeverityFromModel.
        /// </summary>
        private static Res<SEAction> ToSEBrainInjury(ImmutActionModel model)
        {
            var action = new SEBrainInjury();
            if (SetSeverityFromModel(model, action.GetSeverity()).IsErr(out var err))
                return err;
            return action;
        }

        /// <summary>
        /// Severity-only builder; its result depends entirely on SetSeverityFromModel.
        /// </summary>
        private static Res<SEAction> ToSEBronchoconstriction(ImmutActionModel model)
        {
            var action = new SEBronchoconstriction();
            if (SetSeverityFromModel(model, action.GetSeverity()).IsErr(out var err))
                return err;
            return action;
        }

        /// <summary>
        /// Reads three unit values in a fixed order: force, depth and compression period. A failure
        /// in an earlier one stops the method before the later names are even looked up, so only
        /// the first problem is reported.
        /// </summary>
        private static Res<SEAction> ToSEChestCompression(ImmutActionModel model)
        {
            var action = new SEChestCompression();

            if (model.GetUnitNumber("Force").IsErr(out var err1, out var forceModel))
                return err1;
            ForceUnit forceUnit;
            // Each quantity uses its own unit class, so a length unit string given for Force fails
            // at this parse.
            try { forceUnit = ForceUnit.FromString(forceModel.CurrentUnit); }
            catch (Exception ex) { return ex; }
            action.GetForce().SetValue(forceModel.CurrentValue, forceUnit);

            if (model.GetUnitNumber("Depth").IsErr(out var err2, out var depthModel))
                return err2;
            LengthUnit depthUnit;
            try { depthUnit = LengthUnit.FromString(depthModel.CurrentUnit); }
            catch (Exception ex) { return ex; }
            action.GetDepth().SetValue(depthModel.CurrentValue, depthUnit);

            if (model.GetUnitNumber("CompressionPeriod").IsErr(out var err3, out var compressionPeriodModel))
                return err3;
            TimeUnit compressionPeriodUnit;
            try { compressionPeriodUnit = TimeUnit.FromString(compressionPeriodModel.CurrentUnit); }
            catch (Exception ex) { return ex; }
            // The period is stored as a time with its unit. For example, 0.6 with the unit text
            // for seconds stays 0.6 in seconds.
            action.GetCompressionPeriod().SetValue(compressionPeriodModel.CurrentValue, compressionPeriodUnit);

            return action;
        }

        /// <summary>
        /// Side and State are both enum selections. Side is set on the action before State is read,
        /// but on any failure nothing is returned except the error.
        /// </summary>
        private static Res<SEAction> ToSEChestOcclusiveDressing(ImmutActionModel model)
        {
            var action = new SEChestOcclusiveDressing();

            if (model.GetSelection("Side").IsErr(out var err1, out var sideModel))
                return err1;
            if (ParseEnumValue<eSide>(sideModel.Current).IsErr(out var err2, out var side))
                return err2;
            action.SetSide(side);

            if (model.GetSelection("State").IsErr(out var err3, out var stateModel))
                return err3;
            if (ParseEnumValue<eSwitch>(stateModel.Current).IsErr(out var err5, out var state))
                return err5;
            action.SetState(state);

            return action;
        }

        /// <summary>
        /// The emphysema severity is keyed by one parsed lung compartment, while bronchitis
        /// severity is a single value for the whole action.
        /// </summary>
        private static Res<SEAction> ToSEChronicObstructivePulmonaryDiseaseExacerbation(ImmutActionModel model)
        {
            var action = new SEChronicObstructivePulmonaryDiseaseExacerbation();

            if (model.GetSelection("EmphysemaLungCompartment").IsErr(out var err1, out var compartmentModel))
                return err1;
            if (ParseEnumValue<eLungCompartment>(compartmentModel.Current).IsErr(out var err2, out var compartment))
                return err2;

            // The compartment is parsed before the severity number is read. A bad compartment text
            // fails first even when EmphysemaSeverity is also absent.
            if (model.GetNumber("EmphysemaSeverity").IsErr(out var err3, out var emphysemaSeverityModel))
                return err3;
            // Adds the compartment's scalar to the dictionary before GetEmphysemaSeverity is
            // called for that compartment, the same order ARDS uses.
            action.GetEmphysemaSeverities()[compartment] = new SEScalar0To1();
            action.GetEmphysemaSeverity(compartment).SetValue(emphysemaSeverityModel.Current);

            if (model.GetNumber("BronchitisSeverity").IsErr(out var err4, out var bronchitisSeverityModel))
                return err4;
            // Reads the bronchitis value under its own name, not through the severity helper.
            action.GetBronchitisSeverity().SetValue(bronchitisSeverityModel.Current);

            return action;
        }

        /// <summary>
        /// Reads two separate severity-like numbers, one for tidal volume and one for respiration
        /// rate, each under its own name.
        /// </summary>
        private static Res<SEAction> ToSEDyspnea(ImmutActionModel model)
        {
            var action = new SEDyspnea();

            if (model.GetNumber("TidalVolumeSeverity").IsErr(out var err1, out var tidalVolumeSeverityModel))
                return err1;
            action.GetTidalVolumeSeverity().SetValue(tidalVolumeSeverityModel.Current);

            if (model.GetNumber("RespirationRateSeverity").IsErr(out var err2, out var respirationRateSeverityModel))
                return err2;
            action.GetRespirationRateSeverity().SetValue(respirationRateSeverityModel.Current);

            return action;
        }

        /// <summary>
        /// The intensity is taken as a plain number, not a value with a unit.
        /// </summary>
        private static Res<SEAction> ToSEExercise(ImmutActionModel model)
        {
            var action = new SEExercise();

            if (model.GetNumber("Intensity").IsErr(out var err1, out var intensityModel))
                return err1;
            action.GetIntensity().SetValue(intensityModel.Current);

            return action;
        }

        /// <summary>
        /// Sets the type from the dispatch key before reading any model value, so both hemorrhage
        /// keys share the same compartment and flow-rate handling below.
        /// </summary>
        private static Res<SEAction> ToSEHemorrhage(ImmutActionModel model, eHemorrhage_Type type)
        {
            var action = new SEHemorrhage();
            action.SetType(type);

            if (model.GetSelection("Compartment").IsErr(out var err1, out var compartmentModel))
                return err1;
            // The compartment must name an eHemorrhage_Compartment member, which is a separate
            // enum from the lung compartments used above.
            if (ParseEnumValue<eHemorrhage_Compartment>(compartmentModel.Current).IsErr(out var err2, out var compartment))
                return err2;
            action.SetCompartment(compartment);

            if (model.GetUnitNumber("FlowRate").IsErr(out var err3, out var flowRateModel))
                return err3;
            VolumePerTimeUnit flowRateUnit;
            try { flowRateUnit = VolumePerTimeUnit.FromString(flowRateModel.CurrentUnit); }
            catch (Exception ex) { return ex; }
            // The flow rate keeps the unit it was given. For example, 100 in a
            // millilitre-per-minute unit is stored as 100 of that unit.
            action.GetFlowRate().SetValue(flowRateModel.CurrentValue, flowRateUnit);

            return action;
        }

        /// <summary>
        /// Severity-only builder; its result depends entirely on SetSeverityFromModel.
        /// </summary>
        private static Res<SEAction> ToSEImpairedAlveolarExchangeExacerbation(ImmutActionModel model)
        {
            var action = new SEImpairedAlveolarExchangeExacerbation();
            if (SetSeverityFromModel(model, action.GetSeverity()).IsErr(out var err))
                return err;
            return action;
        }

        /// <summary>
        /// Only the intubation type is set, from a selection named "Type".
        /// </summary>
        private static Res<SEAction> ToSEIntubation(ImmutActionModel model)
        {
            var action = new SEIntubation();

            if (model.GetSelection("Type").IsErr(out var err1, out var typeModel))
                return err1;
            if (ParseEnumValue<eIntubation_Type>(typeModel.Current).IsErr(out var err2, out var intubationType))
                return err2;
            action.SetType(intubationType);

            return action;
        }

        /// <summary>
        /// Takes Side and State just as the occlusive dressing builder does, but sets them on a
        /// needle decompression action.
        /// </summary>
        private static Res<SEAction> ToSENeedleDecompression(ImmutActionModel model)
        {
            var action = new SENeedleDecompression();

            if (model.GetSelection("Side").IsErr(out var err1, out var sideModel))
                return err1;
            if (ParseEnumValue<eSide>(sideModel.Current).IsErr(out var err2, out var side))
                return err2;
            action.SetSide(side);

            if (model.GetSelection("State").IsErr(out var err3, out var stateModel))
                return err3;
            if (ParseEnumValue<eSwitch>(stateModel.Current).IsErr(out var err4, out var state))
                return err4;
            action.SetState(state);

            return action;
        }

        /// <summary>
        /// Needs only one value, an effusion rate given as a volume-per-time quantity.
        /// </summary>
        private static Res<SEAction> ToSEPericardialEffusion(ImmutActionModel model)
        {
            var action = new SEPericardialEffusion();

            if (model.GetUnitNumber("EffusionRate").IsErr(out var err1, out var effusionRateModel))
                return err1;
            VolumePerTimeUnit effusionRateUnit;
            try { effusionRateUnit = VolumePerTimeUnit.FromString(effusionRateModel.CurrentUnit); }
            catch (Exception ex) { return ex; }
            action.GetEffusionRate().SetValue(effusionRateModel.CurrentValue, effusionRateUnit);

            return action;
        }

        /// <summary>
        /// Severity-only builder; its result depends entirely on SetSeverityFromModel.
        /// </summary>
        private static Res<SEAction> ToSEPulmonaryShuntExacerbation(ImmutActionModel model)
        {
            var action = new SEPulmonaryShuntExacerbation();
            if (SetSeverityFromModel(model, action.GetSeverity()).IsErr(out var err))
                return err;
            return action;
        }

        /// <summary>
        /// Severity-only builder; its result depends entirely on SetSeverityFromModel.
        /// </summary>
        private static Res<SEAction> ToSERespiratoryFatigue(ImmutActionModel model)
        {
            var action = new SERespiratoryFatigue();
            if (SetSeverityFromModel(model, action.GetSeverity()).IsErr(out var err))
                return err;
            return action;
        }

        /// <summary>
        /// The substance comes from a selection named "Drugs", and the route must parse as an
        /// eSubstanceAdministration_Route. Dose is a volume and Concentration a mass-per-volume,
        /// each with its own unit.
        /// </summary>
        private static Res<SEAction> ToSESubstanceBolus(ImmutActionModel model)
        {
            var action = new SESubstanceBolus();

            if (model.GetSelection("Drugs").IsErr(out var err1, out var drugsModel))
                return err1;
            // Passes the selected drug name through unchanged.
            action.SetSubstance(drugsModel.Current);

            if (model.GetSelection("AdminRoute").IsErr(out var err2, out var adminRouteModel))
                return err2;
            if (ParseEnumValue<eSubstanceAdministration_Route>(adminRouteModel.Current).IsErr(out var err3, out var adminRoute))
                return err3;
            action.SetAdminRoute(adminRoute);

            if (model.GetUnitNumber("Dose").IsErr(out var err4, out var doseModel))
                return err4;
            VolumeUnit doseUnit;
            try { doseUnit = VolumeUnit.FromString(doseModel.CurrentUnit); }
            catch (Exception ex) { return ex; }
            action.GetDose().SetValue(doseModel.CurrentValue, doseUnit);

            if (model.GetUnitNumber("Concentration").IsErr(out var err5, out var concentrationModel))
                return err5;
            MassPerVolumeUnit concentrationUnit;
            try { concentrationUnit = MassPerVolumeUnit.FromString(concentrationModel.CurrentUnit); }
            catch (Exception ex) { return ex; }
            action.GetConcentration().SetValue(concentrationModel.CurrentValue, concentrationUnit);

            return action;
        }

        /// <summary>
        /// A compound infusion names its compound, then reads the bag volume as a volume and the
        /// rate as a volume-per-time quantity.
        /// </summary>
        private static Res<SEAction> ToSESubstanceCompoundInfusion(ImmutActionModel model)
        {
            var action = new SESubstanceCompoundInfusion();

            if (model.GetSelection("SubstanceCompound").IsErr(out var err1, out var substanceCompoundModel))
                return err1;
            action.SetSubstanceCompound(substanceCompoundModel.Current);

            if (model.GetUnitNumber("BagVolume").IsErr(out var err2, out var bagVolumeModel))
                return err2;
            VolumeUnit bagVolumeUnit;
            try { bagVolumeUnit = VolumeUnit.FromString(bagVolumeModel.CurrentUnit); }
            catch (Exception ex) { return ex; }
            action.GetBagVolume().SetValue(bagVolumeModel.CurrentValue, bagVolumeUnit);

            if (model.GetUnitNumber("Rate").IsErr(out var err3, out var rateModel))
                return err3;
            VolumePerTimeUnit rateUnit;
            try { rateUnit = VolumePerTimeUnit.FromString(rateModel.CurrentUnit); }
            catch (Exception ex) { return ex; }
            action.GetRate().SetValue(rateModel.CurrentValue, rateUnit);

            return action;
        }

        /// <summary>
        /// Unlike the compound infusion, this reads a single substance with a rate and a
        /// concentration, and no bag volume.
        /// </summary>
        private static Res<SEAction> ToSESubstanceInfusion(ImmutActionModel model)
        {
            var action = new SESubstanceInfusion();

            if (model.GetSelection("Substance").IsErr(out var err1, out var substanceModel))
                return err1;
            action.SetSubstance(substanceModel.Current);

            if (model.GetUnitNumber("Rate").IsErr(out var err2, out var rateModel))
                return err2;
            VolumePerTimeUnit rateUnit;
            try { rateUnit = VolumePerTimeUnit.FromString(rateModel.CurrentUnit); }
            catch (Exception ex) { return ex; }
            action.GetRate().SetValue(rateModel.CurrentValue, rateUnit);

            if (model.GetUnitNumber("Concentration").IsErr(out var err3, out var concentrationModel))
                return err3;
            MassPerVolumeUnit concentrationUnit;
            try { concentrationUnit = MassPerVolumeUnit.FromString(concentrationModel.CurrentUnit); }
            catch (Exception ex) { return ex; }
            action.GetConcentration().SetValue(concentrationModel.CurrentValue, concentrationUnit);

            return action;
        }

        /// <summary>
        /// Device must parse as an eSupplementalOxygen_Device. Flow and Volume are read as
        /// volume-per-time and volume, in that order.
        /// </summary>
        private static Res<SEAction> ToSESupplementalOxygen(ImmutActionModel model)
        {
            var action = new SESupplementalOxygen();

            if (model.GetSelection("Device").IsErr(out var err1, out var deviceModel))
                return err1;
            if (ParseEnumValue<eSupplementalOxygen_Device>(deviceModel.Current).IsErr(out var err2, out var device))
                return err2;
            action.SetDevice(device);

            if (model.GetUnitNumber("Flow").IsErr(out var err3, out var flowModel))
                return err3;
            VolumePerTimeUnit flowUnit;
            try { flowUnit = VolumePerTimeUnit.FromString(flowModel.CurrentUnit); }
            catch (Exception ex) { return ex; }
            action.GetFlow().SetValue(flowModel.CurrentValue, flowUnit);

            if (model.GetUnitNumber("Volume").IsErr(out var err4, out var volumeModel))
                return err4;
            VolumeUnit volumeUnit;
            try { volumeUnit = VolumeUnit.FromString(volumeModel.CurrentUnit); }
            catch (Exception ex) { return ex; }
            action.GetVolume().SetValue(volumeModel.CurrentValue, volumeUnit);

            return action;
        }

        /// <summary>
        /// Side and Type are both parsed as enums, Type as an eGate, before the severity is applied
        /// through the shared helper.
        /// </summary>
        private static Res<SEAction> ToSETensionPneumothorax(ImmutActionModel model)
        {
            var action = new SETensionPneumothorax();

            if (model.GetSelection("Side").IsErr(out var err1, out var sideModel))
                return err1;
            if (ParseEnumValue<eSide>(sideModel.Current).IsErr(out var err2, out var side))
                return err2;
            action.SetSide(side);

            if (model.GetSelection("Type").IsErr(out var err3, out var typeModel))
                return err3;
            if (ParseEnumValue<eGate>(typeModel.Current).IsErr(out var err4, out var gate))
                return err4;
            action.SetType(gate);

            // Side and type are already set when this runs, so a missing Severity still fails the
            // whole conversion.
            if (SetSeverityFromModel(model, action.GetSeverity()).IsErr(out var err5))
                return err5;

            return action;
        }

        /// <summary>
        /// The State selection sets the connection, not a state field. FiO2 is a plain number, and
        /// the other three settings carry units.
        /// </summary>
        private static Res<SEAction> ToSEMechanicalVentilatorContinuousPositiveAirwayPressure(ImmutActionModel model)
        {
            var action = new SEMechanicalVentilatorContinuousPositiveAirwayPressure();

            if (model.GetSelection("State").IsErr(out var err1, out var stateModel))
                return err1;
            if (ParseEnumValue<eSwitch>(stateModel.Current).IsErr(out var err2, out var state))
                return err2;
            action.SetConnection(state);

            if (model.GetNumber("FiO2").IsErr(out var err3, out var fiO2Model))
                return err3;
            action.GetFractionInspiredOxygen().SetValue(fiO2Model.Current);

            if (model.GetUnitNumber("PEEP").IsErr(out var err4, out var peepModel))
                return err4;
            PressureUnit peepUnit;
            try { peepUnit = PressureUnit.FromString(peepModel.CurrentUnit); }
            catch (Exception ex) { return ex; }
            action.GetPositiveEndExpiratoryPressure().SetValue(peepModel.CurrentValue, peepUnit);

            // The value named "VT" is parsed with a pressure unit and stored as delta pressure
            // support.
            if (model.GetUnitNumber("VT").IsErr(out var err5, out var vtModel))
                return err5;
            PressureUnit vtUnit;
            try { vtUnit = PressureUnit.FromString(vtModel.CurrentUnit); }
            catch (Exception ex) { return ex; }
            action.GetDeltaPressureSupport().SetValue(vtModel.CurrentValue, vtUnit);

            // The value named "Flow" is parsed with a time unit and stored as the slope.
            if (model.GetUnitNumber("Flow").IsErr(out var err6, out var flowModel))
                return err6;
            TimeUnit flowUnit;
            try { flowUnit = TimeUnit.FromString(flowModel.CurrentUnit); }
            catch (Exception ex) { return ex; }
            action.GetSlope().SetValue(flowModel.CurrentValue, flowUnit);

            return action;
        }

        /// <summary>
        /// Needs only a State switch.
        /// </summary>
        private static Res<SEAction> ToSEMechanicalVentilatorHold(ImmutActionModel model)
        {
            var action = new SEMechanicalVentilatorHold();

            if (model.GetSelection("State").IsErr(out var err1, out var stateModel))
                return err1;
            if (ParseEnumValue<eSwitch>(stateModel.Current).IsErr(out var err2, out var state))
                return err2;
            action.SetState(state);

            return action;
        }

        /// <summary>
        /// Reads, in order: connection state, control mode, FiO2, inspiratory pressure, inspiratory
        /// period, respiration rate, PEEP and slope. The first missing or unparsable item ends the
        /// conversion with that item's error.
        /// </summary>
        private static Res<SEAction> ToSEMechanicalVentilatorPressureControl(ImmutActionModel model)
        {
            var action = new SEMechanicalVentilatorPressureControl();

            if (model.GetSelection("State").IsErr(out var err1, out var stateModel))
                return err1;
            if (ParseEnumValue<eSwitch>(stateModel.Current).IsErr(out var err2, out var state))
                return err2;
            action.SetConnection(state);

            if (model.GetSelection("Mode").IsErr(out var err3, out var modeModel))
                return err3;
            // The mode must be an eMechanicalVentilator_PressureControlMode member name, or a
            // number matching one.
            if (ParseEnumValue<eMechanicalVentilator_PressureControlMode>(modeModel.Current).IsErr(out var err4, out var mode))
                return err4;
            action.SetMode(mode);

            if (model.GetNumber("FiO2").IsErr(out var err5, out var fiO2Model))
                return err5;
            action.GetFractionInspiredOxygen().SetValue(fiO2Model.Current);

            if (model.GetUnitNumber("Pinsp").IsErr(out var err6, out var pinspModel))
                return err6;
            PressureUnit pinspUnit;
            try { pinspUnit = PressureUnit.FromString(pinspModel.CurrentUnit); }
            catch (Exception ex) { return ex; }
            action.GetInspiratoryPressure().SetValue(pinspModel.CurrentValue, pinspUnit);

            if (model.GetUnitNumber("Ti").IsErr(out var err7, out var tiModel))
                return err7;
            TimeUnit tiUnit;
            try { tiUnit = TimeUnit.FromString(tiModel.CurrentUnit); }
            catch (Exception ex) { return ex; }
            action.GetInspiratoryPeriod().SetValue(tiModel.CurrentValue, tiUnit);

            if (model.GetUnitNumber("RR").IsErr(out var err8, out var rrModel))
                return err8;
            // Respiration rate is a frequency, so its unit string must be one FrequencyUnit
            // accepts.
            FrequencyUnit rrUnit;
            try { rrUnit = FrequencyUnit.FromString(rrModel.CurrentUnit); }
            catch (Exception ex) { return ex; }
            action.GetRespirationRate().SetValue(rrModel.CurrentValue, rrUnit);

            if (model.GetUnitNumber("PEEP").IsErr(out var err9, out var peepModel))
                return err9;
            PressureUnit peepUnit;
            try { peepUnit = PressureUnit.FromString(peepModel.CurrentUnit); }
            catch (Exception ex) { return ex; }
            action.GetPositiveEndExpiratoryPressure().SetValue(peepModel.CurrentValue, peepUnit);

            if (model.GetUnitNumber("Slope").IsErr(out var err10, out var slopeModel))
                return err10;
            TimeUnit slopeUnit;
            try { slopeUnit = TimeUnit.FromString(slopeModel.CurrentUnit); }
            catch (Exception ex) { return ex; }
            action.GetSlope().SetValue(slopeModel.CurrentValue, slopeUnit);

            return action;
        }

        /// <summary>
        /// Same connection and FiO2 handling as pressure control, but it reads tidal volume as a
        /// volume and adds an inspiratory flow as a volume-per-time quantity.
        /// </summary>
        private static Res<SEAction> ToSEMechanicalVentilatorVolumeControl(ImmutActionModel model)
        {
            var action = new SEMechanicalVentilatorVolumeControl();

            if (model.GetSelection("State").IsErr(out var err1, out var stateModel))
                return err1;
            if (ParseEnumValue<eSwitch>(stateModel.Current).IsErr(out var err2, out var state))
                return err2;
            action.SetConnection(state);

            if (model.GetNumber("FiO2").IsErr(out var err3, out var fiO2Model))
                return err3;
            action.GetFractionInspiredOxygen().SetValue(fiO2Model.Current);

            if (model.GetUnitNumber("VT").IsErr(out var err4, out var vtModel))
                return err4;
            // Here "VT" is read as a volume and stored as the tidal volume.
            VolumeUnit vtUnit;
            try { vtUnit = VolumeUnit.FromString(vtModel.CurrentUnit); }
            catch (Exception ex) { return ex; }
            action.GetTidalVolume().SetValue(vtModel.CurrentValue, vtUnit);

            if (model.GetUnitNumber("Ti").IsErr(out var err5, out var tiModel))
                return err5;
            TimeUnit tiUnit;
            try { tiUnit = TimeUnit.FromString(tiModel.CurrentUnit); }
            catch (Exception ex) { return ex; }
            action.GetInspiratoryPeriod().SetValue(tiModel.CurrentValue, tiUnit);

            if (model.GetUnitNumber("RR").IsErr(out var err6, out var rrModel))
                return err6;
            FrequencyUnit rrUnit;
            try { rrUnit = FrequencyUnit.FromString(rrModel.CurrentUnit); }
            catch (Exception ex) { return ex; }
            action.GetRespirationRate().SetValue(rrModel.CurrentValue, rrUnit);

            if (model.GetUnitNumber("PEEP").IsErr(out var err7, out var peepModel))
                return err7;
            PressureUnit peepUnit;
            try { peepUnit = PressureUnit.FromString(peepModel.CurrentUnit); }
            catch (Exception ex) { return ex; }
            action.GetPositiveEndExpiratoryPressure().SetValue(peepModel.CurrentValue, peepUnit);

            if (model.GetUnitNumber("Flow").IsErr(out var err8, out var flowModel))
                return err8;
            VolumePerTimeUnit flowUnit;
            try { flowUnit = VolumePerTimeUnit.FromString(flowModel.CurrentUnit); }
            catch (Exception ex) { return ex; }
            action.GetFlow().SetValue(flowModel.CurrentValue, flowUnit);

            return action;
        }

        /// <summary>
        /// Severity-only builder and the last case in the dispatch; its result depends entirely on
        /// SetSeverityFromModel.
        /// </summary>
        private static Res<SEAction> ToSEMechanicalVentilatorLeak(ImmutActionModel model)
        {
            var action = new SEMechanicalVentilatorLeak();
            if (SetSeverityFromModel(model, action.GetSeverity()).IsErr(out var err))
                return err;
            return action;
        }
    }
}
