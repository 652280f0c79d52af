/*
 * Builds a JSON-serializable snapshot of a scenario's runtime data from a raw record and the
 * shared lookup tables in DbRef. FromRaw resolves the optional instruction blocks through their
 * own From factories and looks up four optional catalogue entries by id with Search. It returns an
 * error message for the first id that has no match. It then takes the instructed checkups without
 * children, relinks them into trees by ParentId, keeps the roots as CheckUps and indexes every
 * node in CheckUpsById. LegacyVitals reads fixed checkup ids out of that index into display
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Common;
using Core.Books.V2.Source;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;

namespace Core.Books.V2
{
    /// <summary>
    /// Fields are readonly and are set either by the private constructor that FromRaw calls or by
    /// Json.NET through the parameterless JsonConstructor and the JsonProperty names.
    /// </summary>
    public class ScenarioRuntimeData
    {
        [JsonProperty(PropertyName = "Patient")] public readonly Patient Patient;
        [JsonProperty(PropertyName = "CheckUps")] public readonly List<CheckUpRef> CheckUps;
        /// <summary>
        /// Holds every instructed checkup keyed by its id as a string, children included, so the
        /// same objects are also reachable through the roots in CheckUps.
        /// </summary>
        [JsonProperty(PropertyName = "CheckUpsById")] public readonly Dictionary<string, CheckUpRef> CheckUpsById;
        /// <summary>
        /// Ids, as strings, of the instructions whose IsCaseNorm equals 1; CaseOptionsCheckUps does
        /// the same for IsCaseOption.
        /// </summary>
        [JsonProperty(PropertyName = "CaseNormCheckUps")] public readonly IReadOnlyCollection<string> CaseNormCheckUps;
        [JsonProperty(PropertyName = "CaseOptionsCheckUps")] public readonly IReadOnlyCollection<string> CaseOptionsCheckUps;
        [JsonProperty(PropertyName = "Vitals")] public readonly LegacyVitals Vitals;
        [JsonProperty(PropertyName = "PatientStateId")] public readonly Opt<int> PatientStateId;
        [JsonProperty(PropertyName = "IsPatientDressed")] public readonly bool IsPatientDressed;
        [JsonProperty(PropertyName = "ParentStateId")] public readonly Opt<int> ParentStateId;
        [JsonProperty(PropertyName = "Icd10")] public readonly Opt<Icd10> Icd10;
        [JsonProperty(PropertyName = "Syndromes")] public readonly Opt<Syndromes> Syndromes;
        [JsonProperty(PropertyName = "Crb65Score")] public readonly Opt<Crb65ScoreRaw> Crb65Score;
        [JsonProperty(PropertyName = "PlaceTreatment")] public readonly Opt<PlaceTreatmentRaw> PlaceTreatment;
        [JsonProperty(PropertyName = "Talvetec")] public readonly Opt<TalvetecRaw> Talvetec;
        [JsonProperty(PropertyName = "PlaceTreatmentTalvetec")] public readonly Opt<PlaceTreatmentTalvetecRaw> PlaceTreatmentTalvetec;
        [JsonProperty(PropertyName = "Atccs")] public readonly Opt<Atccs> Atccs;
        [JsonProperty(PropertyName = "Treatments")] public readonly Opt<Treatments> Treatments;
        [JsonProperty(PropertyName = "PromptAnalysisId")] public readonly Opt<int> PromptAnalysisId;
        [JsonProperty(PropertyName = "PromptBehaviorId")] public readonly Opt<int> PromptBehaviorId;

        [JsonConstructor]
        private ScenarioRuntimeData()
        {
        }

        private ScenarioRuntimeData(
            Patient patient, Opt<int> patientStateId, bool isPatientDressed, Opt<int> parentStateId,
            Opt<Icd10> icd10, Opt<Syndromes> syndromes, Opt<Crb65ScoreRaw> crb65Score,
            Opt<PlaceTreatmentRaw> placeTreatment, Opt<TalvetecRaw> talvetec,
            Opt<PlaceTreatmentTalvetecRaw> placeTreatmentTalvetec, Opt<Atccs> atccs, Opt<Treatments> treatments,
            List<CheckUpRef> checkUps, Dictionary<string, CheckUpRef> checkUpsById,
            LegacyVitals vitals, IReadOnlyCollection<string> caseNormCheckUps,
            IReadOnlyCollection<string> caseOptionsCheckUps, Opt<int> promptAnalysisId, Opt<int> promptBehaviorId)
        {
            Patient = patient;
            PatientStateId = patientStateId;
            IsPatientDressed = isPatientDressed;
            ParentStateId = parentStateId;
            Icd10 = icd10;
            Syndromes = syndromes;
            Crb65Score = crb65Score;
            PlaceTreatment = placeTreatment;
            Talvetec = talvetec;
            PlaceTreatmentTalvetec = placeTreatmentTalvetec;
            Atccs = atccs;
            Treatments = treatments;
            CheckUps = checkUps;
            CheckUpsById = checkUpsById;
            Vitals = vitals;
            CaseNormCheckUps = caseNormCheckUps;
            CaseOptionsCheckUps = caseOptionsCheckUps;
            PromptAnalysisId = promptAnalysisId;
            PromptBehaviorId = promptBehaviorId;
        }

        /// <summary>
        /// Returns either the built data or an error string, which the Res converts from
        /// implicitly. The first failing lookup ends the build, so later errors are not reported.
        /// An instructed checkup id missing from dbRef.CheckUpsRef, or a patientId with no patient,
        /// throws instead of returning an error.
        /// </summary>
        public static Res<ScenarioRuntimeData> FromRaw(ScenarioRuntimeDataRaw raw, int patientId, DbRef dbRef)
        {
            var sourceLoader = dbRef.SourceLoader;

            // A null instruction becomes None before resolving, so the From factories never
            // receive null.
            var icd10Res = V2.Icd10.From(raw.Icd10Instruction ?? Opt<Icd10Instruction>.None(), sourceLoader);
            var syndromesRes = V2.Syndromes.From(raw.SyndromesInstruction ?? Opt<SyndromesInstruction>.None(), sourceLoader);

            // Search yields Ok(None) for a null id, Ok(item) on a match, and the id text as the
            // error otherwise. For example, Crb65ScoreId 5 with no entry of Id 5 returns
            // "Crb65Score with id 5 not found". The variable err is reused by the three lookups
            // below.
            if (Search(raw.Crb65ScoreId, sourceLoader.Crb65ScoreList, (c, id) => c.Id == id).IsErr(out var err,
                    out var crb65Score))
            {
                return $"Crb65Score with id {err} not found";
            }

            if (Search(raw.PlaceTreatmentId, sourceLoader.PlaceTreatmentList, (p, id) => p.Id == id).IsErr(out err,
                    out var placeTreatment))
            {
                return $"PlaceTreatment with id {err} not found";
            }

            if (Search(raw.TalvetecId, sourceLoader.TalvetecList, (s, id) => s.Id == id).IsErr(out err, out var talvetec))
            {
                return $"Talvetec with id {err} not found";
            }

            if (Search(raw.PlaceTreatmentTalvetecId, sourceLoader.PlaceTreatmentTalvetecList, (p, id) => p.Id == id)
                .IsErr(out err, out var placeTreatmentTalvetec))
            {
                return $"PlaceTreatmentTalvetec with id {err} not found";
            }

            var atccsRes = V2.Atccs.From(raw.AtccsInstruction ?? Opt<AtccsInstruction>.None(), sourceLoader);
            var treatmentsRes = V2.Treatments.From(raw.TreatmentsInstruction ?? Opt<TreatmentsInstruction>.None(), sourceLoader);

            // Checked before any tree building, because ToDictionary on a null sequence would
            // throw.
            if (raw.CheckUpInstructions == null)
            {
                return "Missing checkups";
            }

            // Each entry comes from GetCopyWithoutChildren, so children come only from the
            // relinking below. Duplicate instruction ids make ToDictionary throw.
            var checkUpsById = raw.CheckUpInstructions
                .ToDictionary(ci => ci.Id.ToString(), ci => dbRef.CheckUpsRef.CheckUpsById[ci.Id.ToString()].GetCopyWithoutChildren());

            foreach (var checkUp in checkUpsById.Values)
            {
                // A parent id must itself be one of the instructed checkups, otherwise the indexer
                // throws KeyNotFoundException.
                if (checkUp.ParentId.IsSome(out var parentId))
                {
                    checkUpsById[parentId].AddChild(checkUp);
                }
            }

            // Sorting runs only after every child has been attached, so each node is sorted once
            // with its full set of children.
            foreach (var checkUp in checkUpsById.Values)
            {
                checkUp.SortChildren();
            }
            
            // Only nodes without a ParentId become roots; children stay reachable through their
            // parents.
            var checkUps = checkUpsById.Values
                .Where(checkUp => checkUp.ParentId.IsNone())
                .ToList();

            // Built from the full index, so vital nodes are found whether or not they are roots.
            var vitals = new LegacyVitals(checkUpsById);

            var caseNormCheckUps = raw.CheckUpInstructions
                .Where(ci => ci.IsCaseNorm == 1)
                .Select(ci => ci.Id.ToString()).ToList();
            var caseOptionsCheckUps = raw.CheckUpInstructions
                .Where(ci => ci.IsCaseOption == 1)
                .Select(ci => ci.Id.ToString()).ToList();

            // A missing value counts as not dressed; any non-zero value, for example 2, counts as
            // dressed.
            var isPatientDressed = raw.IsPatientDressed.HasValue && raw.IsPatientDressed.Value != 0;

            // First throws InvalidOperationException when no patient has this id.
            var patient = dbRef.Patients.First(p => p.Id == patientId);
            return new ScenarioRuntimeData(
                patient, raw.PatientStateId ?? Opt<int>.None(), isPatientDressed,
                raw.ParentStateId ?? Opt<int>.None(), icd10Res, syndromesRes,
                crb65Score, placeTreatment, talvetec, placeTreatmentTalvetec, atccsRes, treatmentsRes,
                checkUps, checkUpsById, vitals, caseNormCheckUps, caseOptionsCheckUps,
                raw.PromptAnalysisId ?? Opt<int>.None(),
                raw.PromptBehaviorId ?? Opt<int>.None());
        }

        /// <summary>
        /// A null id gives Ok(None), so an absent reference is not an error. A given id that
        /// matches no item gives the id's text as the error value, which the caller puts into its
        /// message. The class constraint lets the null check detect "not found".
        /// </summary>
        private static Res<Opt<T>> Search<T>(int? id, List<T> list, Func<T, int, bool> predicate) where T : class
        {
            if (id is not {} id_)
            {
                return Res<Opt<T>>.Ok(Opt<T>.None());
            }
            var item = list
                .FirstOrDefault(i => predicate(i, id_));
            if (item != null)
            {
                return Res<Opt<T>>.Ok(item);
            }
            return id.ToString();
        }

        [PureAttribute]
        public bool IsDistractorDisease(string diseaseHash)
        {
            // Returns false when there is no Icd10; otherwise returns true if any Distractor
            // entry's Hash equals diseaseHash exactly.
            return Icd10.IsSome(out var icd10) && icd10.Distractor.Any(d => d.Hash == diseaseHash);
        }
    }

    /// <summary>
    /// Each vital is a string read from a fixed checkup id. A missing id or a node without children
    /// logs a Unity warning and yields an empty string, so construction never fails on absent
    /// vitals.
    /// </summary>
    public class LegacyVitals
    {
        [JsonProperty(PropertyName = "Breath")] public readonly string Breath;
        [JsonProperty(PropertyName = "Pressure")] public readonly string Pressure;
        [JsonProperty(PropertyName = "Pulse")] public readonly string Pulse;
        [JsonProperty(PropertyName = "Saturation")] public readonly string Saturation;
        [JsonProperty(PropertyName = "Temperature")] public readonly string Temperature;

        [JsonConstructor]
        private LegacyVitals()
        {
        }

        public LegacyVitals(Dictionary<string, CheckUpRef> checkUpsById)
        {
            // Temperature is read from the first child's UnitData; the other vitals use the first
            // child's Name.
            Temperature = GetData("7770");
            Pressure = GetSelectedItem("7766");
            Breath = GetSelectedItem("7772");
            Pulse = GetSelectedItem("7774");
            Saturation = GetSelectedItem("7768");

            // Ends the constructor body before the local functions, which capture checkUpsById.
            return;

            string GetSelectedItem(string id)
            {
                if (!checkUpsById.TryGetValue(id, out var root))
                {
                    Debug.LogWarning($"Vital with root id {id} not found");
                    return string.Empty;
                }

                if (!root.Children.Any())
                {
                    Debug.LogWarning($"Vital with root id {id} does not have children");
                    return string.Empty;
                }

                // Only the first child counts, taken in the order left by SortChildren when the
                // index comes from FromRaw.
                return root.Children.First().Name;
            }

            string GetData(string id)
            {
                if (!checkUpsById.TryGetValue(id, out var root))
                {
                    Debug.LogWarning($"Vital with root id {id} not found");
                    return string.Empty;
                }

                if (!root.Children.Any())
                {
                    Debug.LogWarning($"Vital with root id {id} does not have children");
                    return string.Empty;
                }

                var child = root.Children.FirstOrDefault();
                if (child == null)
                {
                    return string.Empty;
                }

                // A first child without UnitData gives an empty string, the same as a missing
                // node.
                return child.UnitData.IsSome(out var unitData) ? unitData.ToString() : string.Empty;
            }
        }
    }
}
