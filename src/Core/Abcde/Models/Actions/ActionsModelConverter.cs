/*
 * Turns an ActionModel's list of Pulse action names into Pulse CDM SEAction objects. ToSeAction
 * sends each name through a switch to a private builder. The builder creates a new action, reads
 * the parameters it needs from the model under keys of the form "<ActionName>.<Parameter>", and
 * fills them in. Enum selections pass through ParseEnumValue, unit-bearing numbers through the
 * matching CDM unit class's FromString, and single severities through SetSeverityFromModel. Every
 * builder returns a Res that holds either the action or an error. ToSeAction keeps the successes
 * in input order and sends failures to the Unity log. The class holds no state, so calls can come
 * in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Core.Abcde.Models.ActionModels;
using Core.Common;
using Pulse.CDM;
using UnityEngine;

namespace Core.Abcde.Models.Actions
{
    /// <summary>
    /// Static extension class with no fields. Every To… builder is private and is called only from
    /// the name switch in ToSeAction. ParseEnumValue and SetSeverityFromModel are helpers shared by
    /// the builders.
    /// </summary>
    public static class ActionsModelConverter
    {
        /// <summary>
        /// Extension entry point, called as model.ToSeAction(). It returns a new list with one
        /// SEAction for each name in model.PulseActions that converted, in the same relative order.
        /// A name that fails is left out of the list and is reported only through the Unity log.
        /// Unknown names, missing parameters and bad unit or enum text do not throw here; each
        /// becomes an entry in the error list.
        /// </summary>
        public static List<SEAction> ToSeAction(this ActionModel model)
        {
            // Successful actions, in the order their names appear in PulseActions.
            var seActions = new List<SEAction>();
            // Errors are collected across all names instead of stopping at the first one, so one
            // bad entry does not block the others from converting.
            var exceptions = new List<Exception>();

            // Each entry is a plain name string. If a name appears twice it is converted twice,
            // giving two separate action objects built from the same parameter keys.
            foreach (var actionName in model.PulseActions)
            {
                // Most keys are CDM type names taken through nameof, so the expected text follows
                // the class name. The two hemorrhage keys are literal strings because both map
                // onto the single SEHemorrhage type with a different eHemorrhage_Type. A name that
                // matches no arm becomes an error result rather than an exception.
                var result = actionName switch
                {
                    nameof(SEChestCompressionAutomated) => ToSeChestCompressionAutomated(model),
                    nameof(SEInhalerConfiguration) => ToSeInhalerConfiguration(model),
                    nameof(SEAcuteRespiratoryDistressSyndromeExacerbation) => ToSeAcuteRespiratoryDistressSyndromeExacerbation(model),
                    nameof(SEAcuteStress) => ToSeAcuteStress(model),
                    nameof(SEAirwayObstruction) => ToSeAirwayObstruction(model),
                    nameof(SEArrhythmia) => ToSeArrhythmia(model),
                    nameof(SEAsthmaAttack) => ToSeAsthmaAttack(model),
                    nameof(SEBrainInjury) => ToSeBrainInjury(model),
                    nameof(SEBronchoconstriction) => ToSeBronchoconstriction(model),
                    nameof(SEChestCompression) => ToSeChestCompression(model),
                    nameof(SEChestOcclusiveDressing) => ToSeChestOcclusiveDressing(model),
                    nameof(SEChronicObstructivePulmonaryDiseaseExacerbation) => ToSeChronicObstructivePulmonaryDiseaseExacerbation(model),
                    nameof(SEDyspnea) => ToSeDyspnea(model),
                    nameof(SEExercise) => ToSeExercise(model),
                    "SEHemorrhageExternal" => ToSeHemorrhage(model, eHemorrhage_Type.External),
                    "SEHemorrhageInternal" => ToSeHemorrhage(model, eHemorrhage_Type.Internal),
                    nameof(SEImpairedAlveolarExchangeExacerbation) => ToSeImpairedAlveolarExchangeExacerbation(model),
                    nameof(SEIntubation) => ToSeIntubation(model),
                    nameof(SENeedleDecompression) => ToSeNeedleDecompression(model),
                    nameof(SEPericardialEffusion) => ToSePericardialEffusion(model),
                    nameof(SEPulmonaryShuntExacerbation) => ToSePulmonaryShuntExacerbation(model),
                    nameof(SERespiratoryFatigue) => ToSeRespiratoryFatigue(model),
                    nameof(SESubstanceBolus) => ToSeSubstanceBolus(model),
                    nameof(SESubstanceCompoundInfusion) => ToSeSubstanceCompoundInfusion(model),
                    nameof(SESubstanceInfusion) => ToSeSubstanceInfusion(model),
                    nameof(SESupplementalOxygen) => ToSeSupplementalOxygen(model),
                    nameof(SETensionPneumothorax) => ToSeTensionPneumothorax(model),
                    nameof(SEMechanicalVentilatorContinuousPositiveAirwayPressure) => ToSeMechanicalVentilatorContinuousPositiveAirwayPressure(model),
                    nameof(SEMechanicalVentilatorHold) => ToSeMechanicalVentilatorHold(model),
                    nameof(SEMechanicalVentilatorPressureControl) => ToSeMechanicalVentilatorPressureControl(model),
                    nameof(SEMechanicalVentilatorVolumeControl) => ToSeMechanicalVentilatorVolumeControl(model),
                    nameof(SEMechanicalVentilatorLeak) => ToSeMechanicalVentilatorLeak(model),
                    _ => Res<SEAction>.Err($"[ActionsModelConverter] Failed to convert action model, unknown type: {actionName}"),
                };

                // IsErr splits the result into its error and its value. The error goes into a
                // List<Exception>, so builder failures reach this point as Exception objects,
                // whether they began as message strings or as caught exceptions.
                if (result.IsErr(out var err, out var val))
                {
                    exceptions.Add(err);
                }
                else
                {
                    seActions.Add(val);
                }
            }

            // Denominator for the log lines. It counts entries, not distinct names, so a
            // duplicated name counts each time it appears.
            var pulseActionsCount = model.PulseActions.Count;
            // There are three outcomes. Mixed success logs both lists at info level, total failure
            // logs at error level, and full success logs nothing. Example: for names
            // [SEAcuteStress, SEFoo, SEExercise], where SEFoo matches no arm, two actions and one
            // error result, logged as 2/3 and 1/3.
            if (seActions.Any() && exceptions.Any())
            {
                // Lists the runtime type names of the converted actions, so both hemorrhage
                // variants show up as SEHemorrhage here.
                Debug.Log($"[ActionsModelConverter] Не удалось конвертировать все действия, успешно конвертированные действия({seActions.Count}/{pulseActionsCount}): {string.Join(", ", seActions.Select(a => a.GetType().Name))}");
                // Prints one error message per line. Errors caught from unit parsing contribute
                // the message of the exception that was thrown.
                Debug.Log($"[ActionsModelConverter] Ошибки конвертации действий({exceptions.Count}/{pulseActionsCount}): \n{string.Join("\n", exceptions.Select(e => e.Message))}");
            }
            else if (!seActions.Any())
            {
                // Also reached when PulseActions is empty. seActions is then empty too, so an
                // error is logged with 0/0 and no messages, and an empty list is returned.
                Debug.LogError($"[ActionsModelConverter] Не удалось конвертировать ни одного действия(0/{pulseActionsCount}): \n{string.Join("\n", exceptions.Select(e => e.Message))}");
            }
            // The list is returned even when empty; callers get an empty list, not null, when
            // nothing converted.
            return seActions;
        }

        /// <summary>
        /// Needs four parameters, read in this order: AppliedForceFraction, CompressionFrequency,
        /// Depth, Force. It returns at the first one that is missing or has unusable unit text. The
        /// partly filled action is then discarded, so earlier values never reach the caller.
        /// </summary>
        private static Res<SEAction> ToSeChestCompressionAutomated(ActionModel model)
        {
            var action = new SEChestCompressionAutomated();

            // FindConstantNumberValue yields a bare number with no unit text. That fits this
            // unitless fraction.
            var appliedForceFractionValue = model.FindConstantNumberValue("SEChestCompressionAutomated.AppliedForceFraction");
            if (appliedForceFractionValue.IsNone())
            {
                // The message string is converted implicitly into the error form of Res<SEAction>.
                // Every "Could not find parameter" return in this class relies on that conversion.
                return "[ActionsModelConverter] Could not find parameter for SEChestCompressionAutomated.AppliedForceFraction";
            }

            action.GetAppliedForceFraction().SetValue(appliedForceFractionValue.Value);

            // FindConstantUnitNumberValue yields a pair: Item1 is the number and Item2 the unit
            // text. The unit text is parsed by the unit class that matches the quantity being set.
            var compressionFrequency = model.FindConstantUnitNumberValue("SEChestCompressionAutomated.CompressionFrequency");
            if (compressionFrequency.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEChestCompressionAutomated.CompressionFrequency";
            }

            // The try covers both the unit parse and SetValue. An exception from either becomes
            // this action's error instead of escaping ToSeAction and cutting off the remaining
            // names.
            try
            {
                var compressionFrequencyUnit = FrequencyUnit.FromString(compressionFrequency.Value.Item2);
                action.GetCompressionFrequency().SetValue(compressionFrequency.Value.Item1, compressionFrequencyUnit);
            }
            catch (Exception e)
            {
                // The caught exception itself becomes the error, so its own message is what
                // ToSeAction later logs.
                return e;
            }

            var depth = model.FindConstantUnitNumberValue("SEChestCompressionAutomated.Depth");
            if (depth.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEChestCompressionAutomated.Depth";
            }

            try
            {
                // Depth unit text is read as a length unit.
                var depthUnit = LengthUnit.FromString(depth.Value.Item2);
                action.GetDepth().SetValue(depth.Value.Item1, depthUnit);
            }
            catch (Exception e)
            {
                return e;
            }

            var force = model.FindConstantUnitNumberValue("SEChestCompressionAutomated.Force");
            if (force.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEChestCompressionAutomated.Force";
            }

            try
            {
                // Force unit text is read as a force unit. This method sets both force and depth,
                // along with frequency and the force fraction.
                var forceUnit = ForceUnit.FromString(force.Value.Item2);
                action.GetForce().SetValue(force.Value.Item1, forceUnit);
            }
            catch (Exception e)
            {
                return e;
            }

            // An SEChestCompressionAutomated converts implicitly into the success form of
            // Res<SEAction>.
            return action;
        }

        /// <summary>
        /// Reads State, Substance, MeteredDose and NozzleLoss, in that order. All four are written
        /// onto the object returned by GetConfiguration, not onto the action itself.
        /// </summary>
        private static Res<SEAction> ToSeInhalerConfiguration(ActionModel model)
        {
            var action = new SEInhalerConfiguration();

            var state = model.FindConstantSelectionValue("SEInhalerConfiguration.State");
            if (state.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEInhalerConfiguration.State";
            }

            // Text that does not name a defined eSwitch member fails here, and the parser's error
            // is passed on unchanged.
            if (ParseEnumValue<eSwitch>(state.Value).IsErr(out var stateErr, out var stateVal))
            {
                return stateErr;
            }

            action.GetConfiguration().setState(stateVal);

            var substance = model.FindConstantSelectionValue("SEInhalerConfiguration.Substance");
            if (substance.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEInhalerConfiguration.Substance";
            }
            // The substance name is passed through as selected. No lookup or check happens in this
            // method, so any selection text is accepted at this stage.
            action.GetConfiguration().SetSubstance(substance.Value);


            var meteredDose = model.FindConstantUnitNumberValue("SEInhalerConfiguration.MeteredDose");
            if (meteredDose.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEInhalerConfiguration.MeteredDose";
            }

            try
            {
                // Metered dose unit text is read as a mass unit.
                var meteredDoseUnit = MassUnit.FromString(meteredDose.Value.Item2);
                action.GetConfiguration().GetMeteredDose().SetValue(meteredDose.Value.Item1, meteredDoseUnit);
            }
            catch (Exception e)
            {
                return e;
            }

            var nozzleLoss = model.FindConstantNumberValue("SEInhalerConfiguration.NozzleLoss");
            if (nozzleLoss.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEInhalerConfiguration.NozzleLoss";
            }
            // Nozzle loss is unitless and is written as read.
            action.GetConfiguration().GetNozzleLoss().SetValue(nozzleLoss.Value);

            return action;
        }

        /// <summary>
        /// The severity applies to the one lung compartment named by the LungCompartment selection.
        /// The number comes from SetSeverityFromModel under the key
        /// "SEAcuteRespiratoryDistressSyndromeExacerbation.Severity".
        /// </summary>
        private static Res<SEAction> ToSeAcuteRespiratoryDistressSyndromeExacerbation(ActionModel model)
        {
            var action = new SEAcuteRespiratoryDistressSyndromeExacerbation();

            var lungValue = model.FindConstantSelectionValue("SEAcuteRespiratoryDistressSyndromeExacerbation.LungCompartment");
            if (lungValue.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEAcuteRespiratoryDistressSyndromeExacerbation.LungCompartment";
            }

            // The compartment is parsed before the severities dictionary is touched. A bad
            // compartment therefore returns before any entry is created.
            if (ParseEnumValue<eLungCompartment>(lungValue.Value).IsErr(out var lungError, out var lungCompartment))
            {
                return lungError;
            }

            // The entry for the chosen compartment is reset to a fresh scalar before GetSeverity is
            // called on the next line. The severity is then written into whatever scalar GetSeverity
            // returns for that key, so this order must be kept.
            action.GetSeverities()[lungCompartment] = new SEScalar0To1();

            // SetSeverityFromModel returns a non-generic Res. Its error is forwarded as this
            // action's error.
            if (SetSeverityFromModel("SEAcuteRespiratoryDistressSyndromeExacerbation", model, action.GetSeverity(lungCompartment)).IsErr(out var error))
            {
                return error;
            }

            return action;
        }

        /// <summary>
        /// The simplest shape: one unitless severity read from "SEAcuteStress.Severity". Several
        /// converters below follow the same pattern with their own prefix.
        /// </summary>
        private static Res<SEAction> ToSeAcuteStress(ActionModel model)
        {
            var action = new SEAcuteStress();
            if (SetSeverityFromModel("SEAcuteStress", model, action.GetSeverity()).IsErr(out var error))
            {
                return error;
            }
            return action;
        }

        /// <summary>
        /// Single severity, read from "SEAirwayObstruction.Severity".
        /// </summary>
        private static Res<SEAction> ToSeAirwayObstruction(ActionModel model)
        {
            var action = new SEAirwayObstruction();
            if (SetSeverityFromModel("SEAirwayObstruction", model, action.GetSeverity()).IsErr(out var error))
            {
                return error;
            }
            return action;
        }

        /// <summary>
        /// Only the rhythm is set. The Type selection text must name a defined eHeartRhythm member.
        /// </summary>
        private static Res<SEAction> ToSeArrhythmia(ActionModel model)
        {
            var action = new SEArrhythmia();

            var type = model.FindConstantSelectionValue("SEArrhythmia.Type");
            if (type.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEArrhythmia.Type";
            }

            if (ParseEnumValue<eHeartRhythm>(type.Value).IsErr(out var err, out var rhythm))
            {
                return err;
            }

            action.SetRhythm(rhythm);
            return action;
        }

        /// <summary>
        /// Single severity, read from "SEAsthmaAttack.Severity".
        /// </summary>
        private static Res<SEAction> ToSeAsthmaAttack(ActionModel model)
        {
            var action = new SEAsthmaAttack();
            if (SetSeverityFromModel("SEAsthmaAttack", model, action.GetSeverity()).IsErr(out var error))
            {
                return error;
            }
            return action;
        }

        /// <summary>
        /// Single severity, read from "SEBrainInjury.Severity".
        /// </summary>
        private static Res<SEAction> ToSeBrainInjury(ActionModel model)
        {
            var action = new SEBrainInjury();
            if (SetSeverityFromModel("SEBrainInjury", model, action.GetSeverity()).IsErr(out var error))
            {
                return error;
            }
            return action;
        }

        /// <summary>
        /// Single severity, read from "SEBronchoconstriction.Severity".
        /// </summary>
        private static Res<SEAction> ToSeBronchoconstriction(ActionModel model)
        {
            var action = new SEBronchoconstriction();
            if (SetSeverityFromModel("SEBronchoconstriction", model, action.GetSeverity()).IsErr(out var error))
            {
                return error;
            }
            return action;
        }

        /// <summary>
        /// Reads Force, Depth and CompressionPeriod, in that order. Unlike the automated variant,
        /// it takes a period (time unit) instead of a frequency, and it has no force fraction.
        /// </summary>
        private static Res<SEAction> ToSeChestCompression(ActionModel model)
        {
            var action = new SEChestCompression();

            var force = model.FindConstantUnitNumberValue("SEChestCompression.Force");
            if (force.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEChestCompression.Force";
            }

            try
            {
                var forceUnit = ForceUnit.FromString(force.Value.Item2);
                action.GetForce().SetValue(force.Value.Item1, forceUnit);
            }
            catch (Exception e)
            {
                return e;
            }

            var depth = model.FindConstantUnitNumberValue("SEChestCompression.Depth");
            if (depth.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEChestCompression.Depth";
            }

            try
            {
                var depthUnit = LengthUnit.FromString(depth.Value.Item2);
                action.GetDepth().SetValue(depth.Value.Item1, depthUnit);
            }
            catch (Exception e)
            {
                return e;
            }

            var compressionPeriod = model.FindConstantUnitNumberValue("SEChestCompression.CompressionPeriod");
            if (compressionPeriod.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEChestCompression.CompressionPeriod";
            }

            try
            {
                // Period unit text is read as a time unit.
                var compressionPeriodUnit = TimeUnit.FromString(compressionPeriod.Value.Item2);
                action.GetCompressionPeriod().SetValue(compressionPeriod.Value.Item1, compressionPeriodUnit);
            }
            catch (Exception e)
            {
                return e;
            }

            return action;
        }

        /// <summary>
        /// Side is parsed and set before State is looked up. If State is missing or invalid, the
        /// action holding the side is still discarded.
        /// </summary>
        private static Res<SEAction> ToSeChestOcclusiveDressing(ActionModel model)
        {
            var action = new SEChestOcclusiveDressing();

            var side = model.FindConstantSelectionValue("SEChestOcclusiveDressing.Side");
            if (side.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEChestOcclusiveDressing.Side";
            }

            if (ParseEnumValue<eSide>(side.Value).IsErr(out var sideError, out var sideVal))
            {
                return sideError;
            }
            action.SetSide(sideVal);

            var state = model.FindConstantSelectionValue("SEChestOcclusiveDressing.State");
            if (state.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEChestOcclusiveDressing.State";
            }

            if (ParseEnumValue<eSwitch>(state.Value).IsErr(out var stateError, out var stateVal))
            {
                return stateError;
            }
            action.SetState(stateVal);

            return action;
        }

        /// <summary>
        /// Reads the emphysema compartment, emphysema severity and bronchitis severity. The
        /// compartment and the emphysema number are both checked before the dictionary entry is
        /// created, so a missing emphysema value leaves the action untouched when it is dropped.
        /// </summary>
        private static Res<SEAction> ToSeChronicObstructivePulmonaryDiseaseExacerbation(ActionModel model)
        {
            var action = new SEChronicObstructivePulmonaryDiseaseExacerbation();

            var lungValue = model.FindConstantSelectionValue("SEChronicObstructivePulmonaryDiseaseExacerbation.EmphysemaLungCompartment");
            if (lungValue.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEChronicObstructivePulmonaryDiseaseExacerbation.EmphysemaLungCompartment";
            }

            if (ParseEnumValue<eLungCompartment>(lungValue.Value).IsErr(out var lungError, out var lungCompartment))
            {
                return lungError;
            }

            var emphysemaSeverityValue = model.FindConstantNumberValue("SEChronicObstructivePulmonaryDiseaseExacerbation.EmphysemaSeverity");
            if (emphysemaSeverityValue.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEChronicObstructivePulmonaryDiseaseExacerbation.EmphysemaSeverity";
            }

            // As with the ARDS converter, the compartment entry is reset to a fresh scalar first and
            // the value is then written through GetEmphysemaSeverity for the same key. This keeps the
            // write on the chosen compartment.
            action.GetEmphysemaSeverities()[lungCompartment] = new SEScalar0To1();
            // The emphysema number has no unit and is written as read.
            action.GetEmphysemaSeverity(lungCompartment).SetValue(emphysemaSeverityValue.Value);

            var bronchitisSeverityValue = model.FindConstantNumberValue("SEChronicObstructivePulmonaryDiseaseExacerbation.BronchitisSeverity");
            if (bronchitisSeverityValue.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEChronicObstructivePulmonaryDiseaseExacerbation.BronchitisSeverity";
            }
            // Bronchitis severity is not tied to a compartment and goes into one scalar. It is
            // read last, so if it is missing, the already-set emphysema entry is discarded along
            // with the action.
            action.GetBronchitisSeverity().SetValue(bronchitisSeverityValue.Value);

            return action;
        }

        /// <summary>
        /// Two independent unitless severities. Tidal volume is checked first, so when both are
        /// missing, the tidal volume key is the one reported.
        /// </summary>
        private static Res<SEAction> ToSeDyspnea(ActionModel model)
        {
            var action = new SEDyspnea();

            var tidalVolumeSeverity = model.FindConstantNumberValue("SEDyspnea.TidalVolumeSeverity");
            if (tidalVolumeSeverity.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEDyspnea.TidalVolumeSeverity";
            }
            action.GetTidalVolumeSeverity().SetValue(tidalVolumeSeverity.Value);

            var respirationRateSeverity = model.FindConstantNumberValue("SEDyspnea.RespirationRateSeverity");
            if (respirationRateSeverity.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEDyspnea.RespirationRateSeverity";
            }
            action.GetRespirationRateSeverity().SetValue(respirationRateSeverity.Value);

            return action;
        }

        /// <summary>
        /// A single unitless intensity, read from "SEExercise.Intensity".
        /// </summary>
        private static Res<SEAction> ToSeExercise(ActionModel model)
        {
            var action = new SEExercise();

            var intensity = model.FindConstantNumberValue("SEExercise.Intensity");
            if (intensity.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEExercise.Intensity";
            }
            action.GetIntensity().SetValue(intensity.Value);

            return action;
        }

        /// <summary>
        /// Shared by the two hemorrhage switch arms. The caller's type decides the key prefix, so
        /// the external and internal variants read separate parameter sets.
        /// </summary>
        private static Res<SEAction> ToSeHemorrhage(ActionModel model, eHemorrhage_Type type)
        {
            // Concatenating an enum member gives its name. For example, External yields
            // "SEHemorrhageExternal", which matches the switch key, so the lookups become
            // "SEHemorrhageExternal.Compartment" and "SEHemorrhageExternal.FlowRate".
            var prefix = "SEHemorrhage" + type;
            var action = new SEHemorrhage();
            // The type comes from the caller, not from the model, so it is set before any lookup
            // can fail.
            action.SetType(type);

            var compartment = model.FindConstantSelectionValue($"{prefix}.Compartment");
            if (compartment.IsNone())
            {
                // Messages reuse the prefix, so they name the exact variant key that was missing.
                return $"[ActionsModelConverter] Could not find parameter for {prefix}.Compartment";
            }

            if (ParseEnumValue<eHemorrhage_Compartment>(compartment.Value).IsErr(out var compartmentErr, out var compartmentVal))
            {
                return compartmentErr;
            }

            action.SetCompartment(compartmentVal);

            var flowRateValue = model.FindConstantUnitNumberValue($"{prefix}.FlowRate");
            if (flowRateValue.IsNone())
            {
                return $"[ActionsModelConverter] Could not find parameter for {prefix}.FlowRate";
            }

            try
            {
                // Flow rate unit text is read as a volume-per-time unit.
                var flowRateUnit = VolumePerTimeUnit.FromString(flowRateValue.Value.Item2);
                action.GetFlowRate().SetValue(flowRateValue.Value.Item1, flowRateUnit);
            }
            catch (Exception e)
            {
                return e;
            }

            return action;
        }

        private static Res<SEAction> ToSeImpairedAlveolarExchangeExacerbation(ActionModel model)
        {
            var action = new SEImpairedAlveolarExchangeExacerbation();
            if (SetSeverityFromModel("SEImpairedAlveolarExchangeExacerbation", model, action.GetSeverity()).IsErr(out var error))
            {
                return error;
            }
            return action;
        }

        /// <summary>
        /// Only the intubation type is set. Its text must name a defined eIntubation_Type member.
        /// </summary>
        private static Res<SEAction> ToSeIntubation(ActionModel model)
        {
            var action = new SEIntubation();

            var type = model.FindConstantSelectionValue("SEIntubation.Type");
            if (type.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEIntubation.Type";
            }

            if (ParseEnumValue<eIntubation_Type>(type.Value).IsErr(out var error, out var typevalue))
            {
                return error;
            }

            action.SetType(typevalue);
            return action;
        }

        /// <summary>
        /// Same shape as the occlusive dressing: Side, then State, each parsed through
        /// ParseEnumValue before being set.
        /// </summary>
        private static Res<SEAction> ToSeNeedleDecompression(ActionModel model)
        {
            var action = new SENeedleDecompression();

            var side = model.FindConstantSelectionValue("SENeedleDecompression.Side");
            if (side.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SENeedleDecompression.Side";
            }

            if (ParseEnumValue<eSide>(side.Value).IsErr(out var sideError, out var sideVal))
            {
                return sideError;
            }

            action.SetSide(sideVal);

            var state = model.FindConstantSelectionValue("SENeedleDecompression.State");
            if (state.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SENeedleDecompression.State";
            }

            if (ParseEnumValue<eSwitch>(state.Value).IsErr(out var stateError, out var stateVal))
            {
                return stateError;
            }

            action.SetState(stateVal);

            return action;
        }

        /// <summary>
        /// Only the effusion rate is read. Its unit is parsed as volume per time.
        /// </summary>
        private static Res<SEAction> ToSePericardialEffusion(ActionModel model)
        {
            var action = new SEPericardialEffusion();

            var rate = model.FindConstantUnitNumberValue("SEPericardialEffusion.EffusionRate");
            if (rate.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEPericardialEffusion.EffusionRate";
            }

            try
            {
                var rateUnit = VolumePerTimeUnit.FromString(rate.Value.Item2);
                action.GetEffusionRate().SetValue(rate.Value.Item1, rateUnit);
            }
            catch (Exception e)
            {
                return e;
            }

            return action;
        }

        private static Res<SEAction> ToSePulmonaryShuntExacerbation(ActionModel model)
        {
            var action = new SEPulmonaryShuntExacerbation();
            if (SetSeverityFromModel("SEPulmonaryShuntExacerbation", model, action.GetSeverity()).IsErr(out var error))
            {
                return error;
            }
            return action;
        }

        private static Res<SEAction> ToSeRespiratoryFatigue(ActionModel model)
        {
            var action = new SERespiratoryFatigue();
            if (SetSeverityFromModel("SERespiratoryFatigue", model, action.GetSeverity()).IsErr(out var error))
            {
                return error;
            }
            return action;
        }

        /// <summary>
        /// Reads Drugs, AdminRoute, Dose and Concentration, in that order, and stops at the first
        /// missing or invalid one.
        /// </summary>
        private static Res<SEAction> ToSeSubstanceBolus(ActionModel model)
        {
            var action = new SESubstanceBolus();

            // The substance name comes from the key "SESubstanceBolus.Drugs", not from a key
            // ending in ".Substance", and it is set without validation.
            var substance = model.FindConstantSelectionValue("SESubstanceBolus.Drugs");
            if (substance.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SESubstanceBolus.Drugs";
            }

            action.SetSubstance(substance.Value);

            var adminRouteRaw = model.FindConstantSelectionValue("SESubstanceBolus.AdminRoute");
            if (adminRouteRaw.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SESubstanceBolus.AdminRoute";
            }

            if (ParseEnumValue<eSubstanceAdministration_Route>(adminRouteRaw.Value).IsErr(out var routeError, out var route))
            {
                return routeError;
            }
            action.SetAdminRoute(route);

            var dose = model.FindConstantUnitNumberValue("SESubstanceBolus.Dose");
            if (dose.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SESubstanceBolus.Dose";
            }

            try
            {
                // Dose unit text is read as a volume unit. Concentration below is read as mass per
                // volume.
                var doseUnit = VolumeUnit.FromString(dose.Value.Item2);
                action.GetDose().SetValue(dose.Value.Item1, doseUnit);
            }
            catch (Exception e)
            {
                return e;
            }


            var concentration = model.FindConstantUnitNumberValue("SESubstanceBolus.Concentration");
            if (concentration.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SESubstanceBolus.Concentration";
            }

            try
            {
                var concentrationUnit = MassPerVolumeUnit.FromString(concentration.Value.Item2);
                action.GetConcentration().SetValue(concentration.Value.Item1, concentrationUnit);
            }
            catch (Exception e)
            {
                return e;
            }

            return action;
        }

        /// <summary>
        /// Reads the compound name, bag volume (volume unit) and rate (volume per time unit), in
        /// that order.
        /// </summary>
        private static Res<SEAction> ToSeSubstanceCompoundInfusion(ActionModel model)
        {
            var action = new SESubstanceCompoundInfusion();

            var compound = model.FindConstantSelectionValue("SESubstanceCompoundInfusion.SubstanceCompound");
            if (compound.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SESubstanceCompoundInfusion.SubstanceCompound";
            }

            // The compound name is passed through as selected, with no check in this method.
            action.SetSubstanceCompound(compound.Value);

            var bagVolume = model.FindConstantUnitNumberValue("SESubstanceCompoundInfusion.BagVolume");
            if (bagVolume.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SESubstanceCompoundInfusion.BagVolume";
            }

            try
            {
                var bagVolumeUnit = VolumeUnit.FromString(bagVolume.Value.Item2);
                action.GetBagVolume().SetValue(bagVolume.Value.Item1, bagVolumeUnit);
            }
            catch (Exception e)
            {
                return e;
            }

            var rate = model.FindConstantUnitNumberValue("SESubstanceCompoundInfusion.Rate");
            if (rate.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SESubstanceCompoundInfusion.Rate";
            }

            try
            {
                var rateUnit = VolumePerTimeUnit.FromString(rate.Value.Item2);
                action.GetRate().SetValue(rate.Value.Item1, rateUnit);
            }
            catch (Exception e)
            {
                return e;
            }

            return action;
        }

        /// <summary>
        /// Reads substance, rate and concentration. The rate is per time in volume units and the
        /// concentration is mass per volume.
        /// </summary>
        private static Res<SEAction> ToSeSubstanceInfusion(ActionModel model)
        {
            var action = new SESubstanceInfusion();

            var substance = model.FindConstantSelectionValue("SESubstanceInfusion.Substance");
            if (substance.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SESubstanceInfusion.Substance";
            }

            action.SetSubstance(substance.Value);

            var rate = model.FindConstantUnitNumberValue("SESubstanceInfusion.Rate");
            if (rate.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SESubstanceInfusion.Rate";
            }

            try
            {
                var rateUnit = VolumePerTimeUnit.FromString(rate.Value.Item2);
                action.GetRate().SetValue(rate.Value.Item1, rateUnit);
            }
            catch (Exception e)
            {
                return e;
            }

            var concentration = model.FindConstantUnitNumberValue("SESubstanceInfusion.Concentration");
            if (concentration.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SESubstanceInfusion.Concentration";
            }

            try
            {
                var concentrationUnit = MassPerVolumeUnit.FromString(concentration.Value.Item2);
                action.GetConcentration().SetValue(concentration.Value.Item1, concentrationUnit);
            }
            catch (Exception e)
            {
                return e;
            }

            return action;
        }

        /// <summary>
        /// Device and flow come from the model. The volume is filled with a fixed value below.
        /// </summary>
        private static Res<SEAction> ToSeSupplementalOxygen(ActionModel model)
        {
            var action = new SESupplementalOxygen();

            var device = model.FindConstantSelectionValue("SESupplementalOxygen.Device");
            if (device.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SESupplementalOxygen.Device";
            }

            // The device text must name a defined eSupplementalOxygen_Device member.
            if (ParseEnumValue<eSupplementalOxygen_Device>(device.Value).IsErr(out var deviceError, out var deviceTypeVal))
            {
                return deviceError;
            }

            action.SetDevice(deviceTypeVal);

            var flowRate = model.FindConstantUnitNumberValue("SESupplementalOxygen.Flow");
            if (flowRate.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SESupplementalOxygen.Flow";
            }

            try
            {
                var flowRateUnit = VolumePerTimeUnit.FromString(flowRate.Value.Item2);
                action.GetFlow().SetValue(flowRate.Value.Item1, flowRateUnit);
            }
            catch (Exception e)
            {
                return e;
            }

            // Not a configurable property, added mostly for completeness of the action state
            const double volumeInLiters = 1e9;
            // The volume ignores the model. It is always 1e9 with the unit text "L", and that text
            // still goes through VolumeUnit.FromString inside a try, like the units that come from
            // the model.
            var volume = (volumeInLiters, "L");
            try
            {
                var volumeUnit = VolumeUnit.FromString(volume.Item2);
                action.GetVolume().SetValue(volume.Item1, volumeUnit);
            }
            catch (Exception e)
            {
                return e;
            }

            return action;
        }

        /// <summary>
        /// Reads Side, then Type (parsed as eGate), then the severity from
        /// "SETensionPneumothorax.Severity". Because severity is read last, a missing severity
        /// discards the side and type already set.
        /// </summary>
        private static Res<SEAction> ToSeTensionPneumothorax(ActionModel model)
        {
            var action = new SETensionPneumothorax();

            var side = model.FindConstantSelectionValue("SETensionPneumothorax.Side");
            if (side.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SETensionPneumothorax.Side";
            }

            if (ParseEnumValue<eSide>(side.Value).IsErr(out var sideError, out var sideVal))
            {
                return sideError;
            }

            action.SetSide(sideVal);

            var type = model.FindConstantSelectionValue("SETensionPneumothorax.Type");
            if (type.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SETensionPneumothorax.Type";
            }

            if (ParseEnumValue<eGate>(type.Value).IsErr(out var typeError, out var typeVal))
            {
                return typeError;
            }

            action.SetType(typeVal);

            if (SetSeverityFromModel("SETensionPneumothorax", model, action.GetSeverity()).IsErr(out var error))
            {
                return error;
            }

            return action;
        }

        /// <summary>
        /// The model keys map onto setters as follows: State feeds SetConnection, FiO2 feeds the
        /// inspired-oxygen fraction, PEEP feeds the end-expiratory pressure, VT feeds the delta
        /// pressure support, and Flow feeds the slope. A change to either side has to keep these
        /// pairings.
        /// </summary>
        private static Res<SEAction> ToSeMechanicalVentilatorContinuousPositiveAirwayPressure(ActionModel model)
        {
            var action = new SEMechanicalVentilatorContinuousPositiveAirwayPressure();

            var connection = model.FindConstantSelectionValue("SEMechanicalVentilatorContinuousPositiveAirwayPressure.State");
            if (connection.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEMechanicalVentilatorContinuousPositiveAirwayPressure.State";
            }

            if (ParseEnumValue<eSwitch>(connection.Value).IsErr(out var connError, out var connVal))
            {
                return connError;
            }

            action.SetConnection(connVal);

            var fio2 = model.FindConstantNumberValue("SEMechanicalVentilatorContinuousPositiveAirwayPressure.FiO2");
            if (fio2.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEMechanicalVentilatorContinuousPositiveAirwayPressure.FiO2";
            }

            // FiO2 is unitless and is written as read.
            action.GetFractionInspiredOxygen().SetValue(fio2.Value);

            var peep = model.FindConstantUnitNumberValue("SEMechanicalVentilatorContinuousPositiveAirwayPressure.PEEP");
            if (peep.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEMechanicalVentilatorContinuousPositiveAirwayPressure.PEEP";
            }

            try
            {
                var peepUnit = PressureUnit.FromString(peep.Value.Item2);
                action.GetPositiveEndExpiratoryPressure().SetValue(peep.Value.Item1, peepUnit);
            }
            catch (Exception e)
            {
                return e;
            }

            var vt = model.FindConstantUnitNumberValue("SEMechanicalVentilatorContinuousPositiveAirwayPressure.VT");
            if (vt.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEMechanicalVentilatorContinuousPositiveAirwayPressure.VT";
            }

            try
            {
                // The VT entry's unit text is read with PressureUnit because the value is stored
                // in the delta pressure support scalar.
                var vtUnit = PressureUnit.FromString(vt.Value.Item2);
                action.GetDeltaPressureSupport().SetValue(vt.Value.Item1, vtUnit);
            }
            catch (Exception e)
            {
                return e;
            }

            var flow = model.FindConstantUnitNumberValue("SEMechanicalVentilatorContinuousPositiveAirwayPressure.Flow");
            if (flow.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEMechanicalVentilatorContinuousPositiveAirwayPressure.Flow";
            }

            try
            {
                // The Flow entry's unit text is read with TimeUnit because the value is stored
                // through GetSlope.
                var flowUnit = TimeUnit.FromString(flow.Value.Item2);
                action.GetSlope().SetValue(flow.Value.Item1, flowUnit);
            }
            catch (Exception e)
            {
                return e;
            }

            return action;
        }

        /// <summary>
        /// Only the hold state is read. Its text must name a defined eSwitch member.
        /// </summary>
        private static Res<SEAction> ToSeMechanicalVentilatorHold(ActionModel model)
        {
            var action = new SEMechanicalVentilatorHold();

            var stateValue = model.FindConstantSelectionValue("SEMechanicalVentilatorHold.State");
            if (stateValue.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEMechanicalVentilatorHold.State";
            }

            if (ParseEnumValue<eSwitch>(stateValue.Value).IsErr(out var stateError, out var stateVal))
            {
                return stateError;
            }

            action.SetState(stateVal);
            return action;
        }

        /// <summary>
        /// Needs eight parameters, in this order: State, Mode, FiO2, Pinsp, Ti, RR, PEEP, Slope.
        /// The first one missing or invalid ends the conversion.
        /// </summary>
        private static Res<SEAction> ToSeMechanicalVentilatorPressureControl(ActionModel model)
        {
            var action = new SEMechanicalVentilatorPressureControl();

            var connection = model.FindConstantSelectionValue("SEMechanicalVentilatorPressureControl.State");
            if (connection.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEMechanicalVentilatorPressureControl.State";
            }

            if (ParseEnumValue<eSwitch>(connection.Value).IsErr(out var connError, out var connVal))
            {
                return connError;
            }

            action.SetConnection(connVal);

            var mode = model.FindConstantSelectionValue("SEMechanicalVentilatorPressureControl.Mode");
            if (mode.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEMechanicalVentilatorPressureControl.Mode";
            }

            // The mode text must name a defined eMechanicalVentilator_PressureControlMode member.
            if (ParseEnumValue<eMechanicalVentilator_PressureControlMode>(mode.Value).IsErr(out var modeError, out var modeVal))
            {
                return modeError;
            }

            action.SetMode(modeVal);

            var fio2 = model.FindConstantNumberValue("SEMechanicalVentilatorPressureControl.FiO2");
            if (fio2.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEMechanicalVentilatorPressureControl.FiO2";
            }
            action.GetFractionInspiredOxygen().SetValue(fio2.Value);

            var pInsp = model.FindConstantUnitNumberValue("SEMechanicalVentilatorPressureControl.Pinsp");
            if (pInsp.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEMechanicalVentilatorPressureControl.Pinsp";
            }

            try
            {
                var pInspUnit = PressureUnit.FromString(pInsp.Value.Item2);
                // Inspiratory pressure unit text is read as a pressure unit.
                action.GetInspiratoryPressure().SetValue(pInsp.Value.Item1, pInspUnit);
            }
            catch (Exception e)
            {
                return e;
            }

            var ti = model.FindConstantUnitNumberValue("SEMechanicalVentilatorPressureControl.Ti");
            if (ti.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEMechanicalVentilatorPressureControl.Ti";
            }

            try
            {
                var tiUnit = TimeUnit.FromString(ti.Value.Item2);
                // Inspiratory period unit text is read as a time unit.
                action.GetInspiratoryPeriod().SetValue(ti.Value.Item1, tiUnit);
            }
            catch (Exception e)
            {
                return e;
            }

            var rr = model.FindConstantUnitNumberValue("SEMechanicalVentilatorPressureControl.RR");
            if (rr.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEMechanicalVentilatorPressureControl.RR";
            }

            try
            {
                // Respiration rate unit text is read as a frequency unit.
                var rrUnit = FrequencyUnit.FromString(rr.Value.Item2);
                action.GetRespirationRate().SetValue(rr.Value.Item1, rrUnit);
            }
            catch (Exception e)
            {
                return e;
            }

            var peep = model.FindConstantUnitNumberValue("SEMechanicalVentilatorPressureControl.PEEP");
            if (peep.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEMechanicalVentilatorPressureControl.PEEP";
            }

            try
            {
                var peepUnit = PressureUnit.FromString(peep.Value.Item2);
                action.GetPositiveEndExpiratoryPressure().SetValue(peep.Value.Item1, peepUnit);
            }
            catch (Exception e)
            {
                return e;
            }

            var slope = model.FindConstantUnitNumberValue("SEMechanicalVentilatorPressureControl.Slope");
            if (slope.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEMechanicalVentilatorPressureControl.Slope";
            }

            try
            {
                var slopeUnit = TimeUnit.FromString(slope.Value.Item2);
                // Slope unit text is read as a time unit.
                action.GetSlope().SetValue(slope.Value.Item1, slopeUnit);
            }
            catch (Exception e)
            {
                return e;
            }

            return action;
        }

        /// <summary>
        /// Needs seven parameters, in this order: State, FiO2, VT, Ti, RR, PEEP, Flow. There is no
        /// mode selection, unlike pressure control.
        /// </summary>
        private static Res<SEAction> ToSeMechanicalVentilatorVolumeControl(ActionModel model)
        {
            var action = new SEMechanicalVentilatorVolumeControl();

            var connection = model.FindConstantSelectionValue("SEMechanicalVentilatorVolumeControl.State");
            if (connection.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEMechanicalVentilatorVolumeControl.State";
            }

            if (ParseEnumValue<eSwitch>(connection.Value).IsErr(out var connError, out var connVal))
            {
                return connError;
            }

            action.SetConnection(connVal);

            var fio2 = model.FindConstantNumberValue("SEMechanicalVentilatorVolumeControl.FiO2");
            if (fio2.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEMechanicalVentilatorVolumeControl.FiO2";
            }
            action.GetFractionInspiredOxygen().SetValue(fio2.Value);

            var vt = model.FindConstantUnitNumberValue("SEMechanicalVentilatorVolumeControl.VT");
            if (vt.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEMechanicalVentilatorVolumeControl.VT";
            }

            try
            {
                // Here VT is read as a volume unit and stored as tidal volume, unlike the
                // continuous positive airway pressure converter, which reads VT as pressure.
                var vtUnit = VolumeUnit.FromString(vt.Value.Item2);
                action.GetTidalVolume().SetValue(vt.Value.Item1, vtUnit);
            }
            catch (Exception e)
            {
                return e;
            }

            var ti = model.FindConstantUnitNumberValue("SEMechanicalVentilatorVolumeControl.Ti");
            if (ti.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEMechanicalVentilatorVolumeControl.Ti";
            }

            try
            {
                var tiUnit = TimeUnit.FromString(ti.Value.Item2);
                action.GetInspiratoryPeriod().SetValue(ti.Value.Item1, tiUnit);
            }
            catch (Exception e)
            {
                return e;
            }

            var rr = model.FindConstantUnitNumberValue("SEMechanicalVentilatorVolumeControl.RR");
            if (rr.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEMechanicalVentilatorVolumeControl.RR";
            }

            try
            {
                var rrUnit = FrequencyUnit.FromString(rr.Value.Item2);
                action.GetRespirationRate().SetValue(rr.Value.Item1, rrUnit);
            }
            catch (Exception e)
            {
                return e;
            }

            var peep = model.FindConstantUnitNumberValue("SEMechanicalVentilatorVolumeControl.PEEP");
            if (peep.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEMechanicalVentilatorVolumeControl.PEEP";
            }

            try
            {
                var peepUnit = PressureUnit.FromString(peep.Value.Item2);
                action.GetPositiveEndExpiratoryPressure().SetValue(peep.Value.Item1, peepUnit);
            }
            catch (Exception e)
            {
                return e;
            }

            var flow = model.FindConstantUnitNumberValue("SEMechanicalVentilatorVolumeControl.Flow");
            if (flow.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for SEMechanicalVentilatorVolumeControl.Flow";
            }

            try
            {
                var flowUnit = VolumePerTimeUnit.FromString(flow.Value.Item2);
                // Flow unit text is read as volume per time.
                action.GetFlow().SetValue(flow.Value.Item1, flowUnit);
            }
            catch (Exception e)
            {
                return e;
            }

            return action;
        }

        private static Res<SEAction> ToSeMechanicalVentilatorLeak(ActionModel model)
        {
            var action = new SEMechanicalVentilatorLeak();
            // Single severity, read from "SEMechanicalVentilatorLeak.Severity".
            if (SetSeverityFromModel("SEMechanicalVentilatorLeak", model, action.GetSeverity()).IsErr(out var error))
            {
                return error;
            }
            return action;
        }

        /// <summary>
        /// Turns selection text into a member of enum T in two checks. Text that cannot be parsed
        /// fails, and so does a parsed value that is not a declared member. Both failures come back
        /// as error results with a message naming the enum type and the input.
        /// </summary>
        private static Res<T> ParseEnumValue<T>(string value) where T : struct
        {
            // This overload of Enum.TryParse has no ignoreCase flag, so it matches member names
            // case-sensitively. It also accepts plain numeric text.
            if (!Enum.TryParse<T>(value, out var result))
            {
                return $"[ActionModelConverter] Failed to parse enum {typeof(T)}, input value is {value}";
            }

            // Numeric text can parse to a value no member has. For example, "42" parses whenever
            // T's underlying type can hold 42. IsDefined rejects such values, so only declared
            // members get through.
            if (!Enum.IsDefined(typeof(T), result))
            {
                return $"[ActionModelConverter] Value {value} is not defined in enum {typeof(T)}";
            }

            // The parsed value converts implicitly into the success form of Res<T>.
            return result;
        }

        /// <summary>
        /// Shared by every converter whose action has one severity scalar. The caller passes the
        /// action's own scalar as target, and the number is written into it directly.
        /// </summary>
        private static Res SetSeverityFromModel(string actionName, ActionModel model, SEScalar0To1 target)
        {
            // The key is built from the name. For example, "SEAsthmaAttack" gives
            // "SEAsthmaAttack.Severity".
            var severity = model.FindConstantNumberValue(actionName + ".Severity");
            if (severity.IsNone())
            {
                return "[ActionsModelConverter] Could not find parameter for " + actionName + ".Severity";
            }

            // The number is written as read. No range check happens in this method.
            target.SetValue(severity.Value);
            // Res.Ok marks success; callers only test IsErr and use nothing else from it.
            return Res.Ok();
        }
    }
}
