/*
 * Describes data requests that are read from a JSON list and turned into Pulse SEDataRequest
 * objects, plus a lookup that finds a request's column in a block of PulseData. FromJson
 * deserializes the entries. ExtractSEDataRequest then picks a factory by RequestType, filling the
 * unit, compartment and substance from the Additional dictionary. GetDataFieldIndex rebuilds the
 * request and matches its string form against the data's field names. Failures travel as Res
 * values: a returned string or Exception becomes the error side instead of being thrown.
 */
using Newtonsoft.Json;
using Pulse.CDM;
using Pulse.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Common;
using Unit = Pulse.CDM.Unit;

namespace Core.Physiology.Internal.Models.DataRequest
{
    public class DataRequestModel
    {
        [JsonProperty("Name")] public string Name;
        [JsonProperty("ShortName")] public string ShortName;
        [JsonProperty("RequestType")] public string RequestType;
        [JsonProperty("Property")] public string Property;
        [JsonProperty("UI")] public bool UI;
        [JsonProperty("Additional")] public Dictionary<string, string> Additional;
        /// <summary>
        /// Excluded from serialization, so it is never read from or written to the JSON. Nothing in
        /// this class sets it.
        /// </summary>
        [JsonIgnore] public bool Active;

        /// <summary>
        /// Has three outcomes. It returns None when Additional or its "Unit" key is absent, and an
        /// error when the value has no dot. Otherwise it returns the parsed unit or ParseUnit's
        /// error.
        /// </summary>
        private Res<Opt<Unit>> GetUnit()
        {
            if (Additional == null)
            {
                return Opt<Unit>.None();
            }

            if (!Additional.TryGetValue("Unit", out var unit))
            {
                return Opt<Unit>.None();
            }

            if (!unit.Contains('.'))
            {
                return "[DataRequestModel] Wrong Additional.Unit format(" + unit + ") for property " + Property;
            }

            if (ParseUnit(unit).IsErr(out var err, out var result))
                return err;
            return Opt<Unit>.Some(result);
        }

        private static Res<Unit> ParseUnit(string unitRaw)
        {
            // Splits at the first dot only. For "A.b.c" the type is "A" and the value is "b.c".
            // The length argument is the count of characters after that dot, so the value always
            // runs to the end of the string.
            var unitType = unitRaw.Substring(0, unitRaw.IndexOf('.'));
            var val = unitRaw.Substring(unitRaw.IndexOf('.') + 1, unitRaw.Length - (unitRaw.IndexOf('.') + 1));
            // Only four unit families are recognized. Any other prefix yields an error rather than
            // a null unit.
            return unitType switch
            {
                "FrequencyUnit" => FrequencyUnit.FromString(val),
                "PressureUnit" => PressureUnit.FromString(val),
                "TemperatureUnit" => TemperatureUnit.FromString(val),
                "ElectricPotentialUnit" => ElectricPotentialUnit.FromString(val),
                _ => "[DataRequestModel] Unknown unit type " + unitType,
            };
        }

        /// <returns><see cref="Pulse.CDM.SEDataRequest"/> or <see cref="System.Exception"/>.</returns>
        public Res<SEDataRequest> ExtractSEDataRequest()
        {
            // Matching is exact and case-sensitive. Any unlisted value falls to the default error.
            switch (RequestType)
            {
                case "Physiology":
                    // For physiology requests the unit is optional, and null is passed when no
                    // Unit entry exists.
                    if (GetUnit().IsErr(out var err, out var getUnitOpt))
                        return err;
                    if (!getUnitOpt.IsSome(out var unit))
                        unit = null;
                    return SEDataRequest.CreatePhysiologyDataRequest(Property, unit);
                case "ECG":
                    if (GetUnit().IsErr(out err, out getUnitOpt))
                        return err;
                    // Unlike the other cases, a missing unit is an error here, not a null.
                    if (!getUnitOpt.IsSome(out unit))
                        return "[DataRequestModel] ECG Request must contain unit!";
                    return SEDataRequest.CreateECGDataRequest(Property, unit);
                case "GasCompartment":
                {
                    // The GetUnit call runs before the Additional null check. With no Additional
                    // it simply yields None, so the dedicated error below is still reached.
                    if (GetUnit().IsErr(out var err1, out var getUnitOpt1))
                        return err1;
                    if (!getUnitOpt1.IsSome(out var unit1))
                        unit1 = null;
                    if (Additional == null)
                        return "[DataRequestModel] GasCompartment Request must contain Additional for property " + Property;
                    // A missing Compartment or Substance key leaves that value null, and it is
                    // passed on as null.
                    Additional.TryGetValue("Compartment", out var compartment);
                    Additional.TryGetValue("Substance", out var substance);
                    return SEDataRequest.CreateGasCompartmentDataRequest(compartment, substance, Property, unit1);
                }
                case "LiquidCompartment":
                    // The liquid, thermal and tissue cases ignore any Unit entry. With no
                    // Additional or no Compartment key, the compartment stays null.
                    string compartment1 = null;
                    Additional?.TryGetValue("Compartment", out compartment1);
                    return SEDataRequest.CreateLiquidCompartmentDataRequest(compartment1, Property);
                case "ThermalCompartment":
                    string compartment2 = null;
                    Additional?.TryGetValue("Compartment", out compartment2);
                    return SEDataRequest.CreateThermalCompartmentDataRequest(compartment2, Property);
                case "TissueCompartment":
                    string compartment3 = null;
                    Additional?.TryGetValue("Compartment", out compartment3);
                    return SEDataRequest.CreateTissueCompartmentDataRequest(compartment3, Property);
                case "Environment":
                    return SEDataRequest.CreateEnvironmentDataRequest(Property);
                default:
                    return "[DataRequestModel] Unknown request type " + RequestType + " for property " + Property;
            }
        }

        private Res<string> GetFieldName()
        {
            // The field name is the request's ToString text, so the index lookup depends on that
            // text matching how the data block names its fields.
            if (!ExtractSEDataRequest().IsErr(out var err, out var getRequestRes))
                return Res<string>.Ok(getRequestRes.ToString());
            return err;
        }

        /// <summary>
        /// Method for obtaining data request index in data fields.
        /// </summary>
        /// <param name="data">Block of data containing fields.</param>
        /// <returns>Index of the field or <see cref="System.Exception"/>.</returns>
        public Res<int> GetDataFieldIndex(PulseData data)
        {
            if (GetFieldName().IsErr(out var err, out var name))
                return err;
            // Each "/" is swapped for the division slash "∕" so that a name containing a slash can
            // equal a field written with that character.
            var formatted = name.Replace("/", "∕");
            // Compares whole strings exactly. IndexOf then finds the first equal entry, which is
            // the same position.
            var field = data.fields.list.FirstOrDefault(field => field == formatted);
            if (field == null)
            {
                return new Exception("[DataRequestModel] Field with name " + name + " not found");
            }

            return data.fields.list.IndexOf(field);
        }

        /// <summary>
        /// Parse DataRequest JSON to DataRequestModel.
        /// </summary>
        /// <param name="json">Input JSON.</param>
        /// <returns>List of <see cref="DataRequestModel"/> or <see cref="System.Exception"/></returns>
        public static Res<List<DataRequestModel>> FromJson(string json)
        {
            try
            {
                // Malformed JSON throws here, and the exception is returned as the error instead
                // of propagating.
                return JsonConvert.DeserializeObject<List<DataRequestModel>>(json);
            }
            catch (Exception e)
            {
                return e;
            }
        }
    }
}
