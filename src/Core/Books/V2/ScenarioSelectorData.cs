/*
 * Turns a raw scenario record into a selector entry, resolving its referenced ids against the
 * lookup lists passed to From. From maps those ids to names and values, turns nulls into None or
 * empty arrays, and hands everything to the private constructor, which also fills the base Case
 * fields. The constructor derives the mannequin flags and builds the shown description, appending
 * any sources under a localized heading. The overrides give Case a model key chosen by scenario
 * type, the location name and a fixed type name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Common;
using Core.Books.V2.Source;

namespace Core.Books.V2
{
    public class ScenarioSelectorData : Case
    {
        public readonly Opt<int> CheckTableId;
        public readonly Opt<int> TimeLimit;
        public readonly bool IsCanUseMannequin;
        public readonly bool IsMustUseMannequin;
        public readonly bool IsCanUseMultiplayer;
        /// <summary>
        /// Kept private and exposed only through GetLocationKey.
        /// </summary>
        private readonly string _locationName;
        public readonly int ScenarioType;
        public readonly Opt<int> TerritoryId;
        public readonly Opt<int> ParentId;
        public readonly Opt<int> PatientId;
        public readonly Opt<string> DmPatientId;
        public readonly Opt<string> Briefing;
        public readonly string[] Tags;
        public readonly string Complaint;
        public readonly string DescriptionWithoutSources;
        public readonly ScenarioFilter[] Specializations;

        /// <summary>
        /// The only settable member; no constructor sets it, so it starts false.
        /// </summary>
        public bool IsUserSelectedMannequin { get; set; }

        /// <summary>
        /// The base receives the id and development status as strings, MinVersion or an empty
        /// string, and the specialization ids converted to strings.
        /// </summary>
        private ScenarioSelectorData(int id, Opt<int> checkTableId, Opt<int> timeLimit, Opt<string> minVersion,
            int mannequinValue, bool isCanUseMultiplayer, string locationName, int developmentStatus, int scenarioType,
            Opt<int> territoryId, ScenarioFilter[] specializations, string[] competenceIds, string[] skillIds,
            Opt<int> patientId, Opt<string> dmPatientId, Opt<int> parentId, string name,
            Opt<string> briefing, Opt<string> complaint, Opt<string> description, SelectorDataSource[] sources, string[] tags) : base(
            id.ToString(),
            developmentStatus.ToString(), name, minVersion.OrElse(string.Empty),
            specializations.Select(i => i.Id.ToString()).ToArray(), skillIds, competenceIds)
        {
            CheckTableId = checkTableId;
            TimeLimit = timeLimit;
            // A mannequinValue of 1 sets only IsCanUseMannequin and 2 sets only
            // IsMustUseMannequin; any other value, for example 0, leaves both false.
            IsCanUseMannequin = mannequinValue == 1;
            IsMustUseMannequin = mannequinValue == 2;
            IsCanUseMultiplayer = isCanUseMultiplayer;
            _locationName = locationName;
            ScenarioType = scenarioType;
            TerritoryId = territoryId;
            Specializations = specializations;
            PatientId = patientId;
            DmPatientId = dmPatientId;
            ParentId = parentId;
            Briefing = briefing;
            Complaint = complaint.OrElse(string.Empty);
            Tags = tags;
            DescriptionWithoutSources = description.OrElse(string.Empty);
            // sources must not be null, since Any would throw.
            if (sources.Any())
            {
                // The base description gets the plain text, three newlines, the localized heading
                // from TextData, a colon and the sources. Each source is wrapped in backticks and
                // separated from the next by a blank line. DescriptionWithoutSources keeps the
                // text without them.
                var descriptionWithSources =
                    DescriptionWithoutSources + "\n\n\n" +
                    TextData.Get(621) + ":\n" +
                    string.Join("\n\n", sources.Select(s => "`" + s.Name + "`" + s.Link + "`"));
                this.description = descriptionWithSources;
            }
            else
            {
                this.description = DescriptionWithoutSources;
            }
        }

        public static ScenarioSelectorData From(ScenarioSelectorDataRaw raw,
            List<DevelopmentStatus> developmentStatuses, List<Location> locations,
            List<ScenarioType> scenarioTypes, List<ScenarioFilter> allSpecializations)
        {
            // Null id arrays become empty arrays, so the base always gets non-null arrays.
            var skillIds = (raw.SkillIds ?? Array.Empty<int>())
                .Select(i => i.ToString())
                .ToArray();
            // Each specialization id must exist in allSpecializations, otherwise First throws.
            var specializationsId = (raw.SpecializationIds ?? Array.Empty<int>())
                .Select(i => allSpecializations.First(s => s.Id == i))
                .ToArray();
            var competenceIds = (raw.CompetenceIds ?? Array.Empty<int>())
                .Select(i => i.ToString())
                .ToArray();

            // The location and development status lookups use First and throw
            // InvalidOperationException on an unknown id. A missing scenario type instead throws
            // an Exception naming both the type id and the scenario id.
            var locationName = locations.First(l => l.Id == raw.LocationId).LocationName;

            var scenarioType = scenarioTypes.FirstOrDefault(st => st.Id == raw.ScenarioTypeId);
            if (scenarioType == null)
            {
                throw new Exception($"Scenario type with id {raw.ScenarioTypeId} not found for scenario {raw.Id}");
            }

            var developmentStatusId = developmentStatuses.First(s => s.Id == raw.DevelopmentStatusId).Status;

            return new ScenarioSelectorData(
                id: raw.Id,
                checkTableId: raw.CheckTableId ?? Opt<int>.None(),
                timeLimit: raw.TimeLimit ?? Opt<int>.None(),
                minVersion: raw.MinVersion ?? Opt<string>.None(),
                mannequinValue: raw.MannequinValue,
                isCanUseMultiplayer: raw.IsCanUseMultiplayer,
                locationName: locationName,
                developmentStatus: developmentStatusId,
                scenarioType: scenarioType.Type,
                territoryId: raw.TerritoryId ?? Opt<int>.None(),
                specializations: specializationsId,
                competenceIds: competenceIds,
                skillIds: skillIds,
                patientId: raw.PatientId ?? Opt<int>.None(),
                dmPatientId: raw.DmPatientId ?? Opt<string>.None(),
                parentId: raw.ParentId ?? Opt<int>.None(),
                name: raw.Name,
                briefing: raw.Briefing ?? Opt<string>.None(),
                complaint: raw.Complaint ?? Opt<string>.None(),
                description: raw.Description ?? Opt<string>.None(),
                sources: raw.Sources,
                tags: raw.Tags ?? Array.Empty<string>()
            );
        }


        /// <summary>
        /// Joins the specialization names after the localized heading; for example, names A and B
        /// give the heading followed by ": A, B".
        /// </summary>
        public string GetFullLocalizedSpecializationsHeading() => TextData.Get(64) +
                                                                  ": " +
                                                                  string.Join(", ",
                                                                      Specializations.Select(s => s.Name));

        /// <summary>
        /// Types 0, 4, 5, 6, 8, 9 and 10 yield "DP" followed by PatientId, so PatientId 12 gives
        /// "DP12". Types 1, 2, 3 and 7 yield DmPatientId as it is. Unwrap is called only on the
        /// option for the chosen branch, so that option must hold a value.
        /// </summary>
        public override string GetModelKey()
        {
            return ScenarioType switch
            {
                0 or 4 or 5 or 6 or 8 or 9 or 10 =>
                    "DP" + PatientId.Unwrap(),
                1 or 2 or 3 or 7 =>
                    DmPatientId.Unwrap(),
                //Неизвестный сценарий
                _ => throw new Exception("Unknown type")
            };
        }

        public override string GetLocationKey()
        {
            return _locationName;
        }

        public override string GetTypeName()
        {
            return "scenario";
        }
    }
}
