/*
 * Builds the app's lookup tables from the raw data of an IDbSourceLoader and rebuilds them every
 * time the loader raises OnUpdate. UpdateRef refreshes contact points first, then check-ups, group
 * names, filters, patients, scenario and lesson selector lists, and the course tree, and only then
 * sets Ready. The selected unit type is kept in PlayerPrefs. Changing it re-runs the check-up and
 * patient refresh, because both filter by the current unit type id. All public collections are
 * cleared and refilled in place, so callers holding a reference see the new contents.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Core.Books.V2.Source;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using UnityEngine;

namespace Core.Books.V2
{
    /// <summary>
    /// Ready stays false until the loader's first OnUpdate has been handled.
    /// </summary>
    [UsedImplicitly]
    public sealed class DbRef
    {
        private readonly IDbSourceLoader _sourceLoader;
        public readonly CheckUpsRef CheckUpsRef;
        public readonly ContactPointsRef ContactPointsRef;

        private const string UnitTypeIdPlayerPrefsKey = "UNIT_TYPE_ID";
        public bool Ready { get; private set; }

        public DbSourceLoaderData SourceLoader => _sourceLoader.Data;

        public UnitType CurrentUnitType
        {
            get
            {
                // With no saved value the default is -1, so the lookup below finds no match unless
                // some unit type has id -1.
                var id = PlayerPrefs.GetInt(UnitTypeIdPlayerPrefsKey, -1);
                var unit = _sourceLoader.Data.UnitTypes.FirstOrDefault(ut => ut.Id == id);

                // If the id is missing or unknown, the first unit type is used and written back.
                // That write runs the setter, which refreshes check-ups and patients; those
                // refreshes read this getter again and now find the stored id. If there are no
                // unit types at all, First throws.
                if (unit == null)
                {
                    unit = SourceLoader.UnitTypes.First();
                    CurrentUnitType = unit;
                }

                return unit;
            }
            set
            {
                // A null value removes the key, so the next read falls back to the first unit
                // type.
                if (value == null)
                {
                    PlayerPrefs.DeleteKey(UnitTypeIdPlayerPrefsKey);
                }
                else
                {
                    PlayerPrefs.SetInt(UnitTypeIdPlayerPrefsKey, value.Id);
                }

                PlayerPrefs.Save();

                UpdateCheckUpRefs();
                UpdatePatients();
            }
        }

        public readonly Dictionary<string, string> ContactPointGroupIds = new();

        public readonly Dictionary<int, ScenarioFilter> SkillFilters = new();
        public readonly Dictionary<int, ScenarioFilter> SpecializationFilters = new();
        public readonly Dictionary<int, ScenarioFilter> CompetenceFilters = new();

        public readonly List<ScenarioSelectorData> ScenarioSelectorDataList = new();
        public readonly List<LessonSelectorData> LessonSelectorDataList = new();

        public readonly List<CourseGroup> CourseTopGroups = new();

        public readonly List<Patient> Patients = new();

        public DbRef(IDbSourceLoader sourceLoader)
        {
            CheckUpsRef = new CheckUpsRef();
            ContactPointsRef = new ContactPointsRef();
            _sourceLoader = sourceLoader;
            // The tables stay empty until the loader raises OnUpdate.
            _sourceLoader.OnUpdate += UpdateRef;
        }

        private void UpdateRef()
        {
            // Contact points must be refreshed first, because UpdateCheckUpRefs passes their
            // id-to-name map to CheckUpsRef.
            ContactPointsRef.UpdateRef(_sourceLoader);
            UpdateCheckUpRefs();
            UpdateContactPointGroupNames();
            UpdateFilters();
            UpdatePatients();
            UpdateScenarioSelectorData();
            UpdateLessonSelectorData();
            UpdateCourseSelectorData();
            Ready = true;
        }

        private void UpdateCheckUpRefs()
        {
            // Reading CurrentUnitType here can store a default unit type, which re-enters this
            // method and UpdatePatients through the setter.
            CheckUpsRef.UpdateRef(_sourceLoader, ContactPointsRef.GetNamesById(), CurrentUnitType.Id);
        }

        private void UpdatePatients()
        {
            Patients.Clear();
            // Age periods are rebuilt on every call and joined with genders, so that each patient
            // can be matched to one of them below.
            var agePeriods = new List<AgePeriod>();

            foreach (var agePeriodRaw in SourceLoader.AgePeriodList)
            {
                agePeriods.Add(AgePeriod.FromAgePeriodRaw(agePeriodRaw, SourceLoader.GenderList));
            }

            foreach (var patientRaw in SourceLoader.PatientList)
            {
                Patients.Add(Patient.FromPatientRaw(patientRaw, agePeriods, SourceLoader.RaceList,
                    SourceLoader.Units, CurrentUnitType.Id));
            }
        }

        private void UpdateContactPointGroupNames()
        {
            ContactPointGroupIds.Clear();
            foreach (var cpg in SourceLoader.CpgList)
            {
                // Ids become string keys, for example id 7 gives key "7". Dictionary.Add throws if
                // two groups share an id.
                ContactPointGroupIds.Add(cpg.Id.ToString(), cpg.Name);
            }
        }

        /// <summary>
        /// Each table is keyed by filter id. As with Add elsewhere, a repeated id throws instead of
        /// overwriting the earlier entry.
        /// </summary>
        private void UpdateFilters()
        {
            SkillFilters.Clear();
            foreach (var filter in SourceLoader.SkillList)
            {
                SkillFilters.Add(filter.Id, filter);
            }

            SpecializationFilters.Clear();
            foreach (var filter in SourceLoader.SpecializationList)
            {
                SpecializationFilters.Add(filter.Id, filter);
            }

            CompetenceFilters.Clear();
            foreach (var filter in SourceLoader.CompetenceList)
            {
                CompetenceFilters.Add(filter.Id, filter);
            }
        }

        private void UpdateScenarioSelectorData()
        {
            ScenarioSelectorDataList.Clear();
            foreach (var scenarioRaw in SourceLoader.ScenarioSelectorDataList)
            {
                ScenarioSelectorDataList.Add(ScenarioSelectorData.From(
                    scenarioRaw,
                    SourceLoader.DevelopmentStatuses,
                    SourceLoader.LocationList,
                    SourceLoader.ScenarioTypeList,
                    SourceLoader.SpecializationList));
            }
        }

        private void UpdateLessonSelectorData()
        {
            LessonSelectorDataList.Clear();
            foreach (var raw in SourceLoader.LessonSelectorDataList)
            {
                LessonSelectorDataList.Add(LessonSelectorData.From(raw, SourceLoader.DevelopmentStatuses,
                    SourceLoader.LocationList));
            }
        }

        private void UpdateCourseSelectorData()
        {
            // The tree is built in two passes: first every group with its own items, then the
            // parent links. Example: group 1 has no parent and group 2 has ParentId 1. Pass two
            // sets group 2's parent to group 1 and adds group 2 to group 1's Items, so only group
            // 1 becomes a top group.
            var serverGroups = new List<CourseGroup>();
            try
            {
                foreach (var raw in SourceLoader.CourseGroupDataList)
                {
                    var tasks = new List<CourseItem>();
                    if (raw.Items != null)
                    {
                        tasks.AddRange(raw.Items.Select(itemData =>
                        {
                            // AvailableFrom must be exactly yyyy-MM-dd, for example "2024-03-01";
                            // anything else throws FormatException, which the catch below handles.
                            var date = DateTime.ParseExact(itemData.AvailableFrom, "yyyy-MM-dd",
                                CultureInfo.InvariantCulture);

                            // An item with no LessonId is treated as a case, so CaseId and
                            // CaseMode must both have values; otherwise .Value throws.
                            if (itemData.LessonId.HasValue)
                            {
                                return (CourseItem)new CourseContentLesson(itemData.LessonId.Value, date, itemData.Score);
                            }
                            else
                            {
                                return new CourseContentCase(itemData.CaseId.Value, date, itemData.Score,
                                    itemData.CaseMode.Value);
                            }
                        }).ToList());
                    }

                    serverGroups.Add(new CourseGroup(raw.Id, raw.Name, tasks));
                }

                foreach (var raw in SourceLoader.CourseGroupDataList)
                {
                    var group = serverGroups.First(g => g.Id == raw.Id);
                    if (raw.ParentId != null)
                    {
                        var parent = serverGroups.First(g => g.Id == raw.ParentId);
                        group.SetParent(parent);
                        parent.Items.Add(group);
                    }
                }
            }
            catch (Exception e)
            {
                // After a failure, the groups built before the exception are still published
                // below, and the item list of the failing group is lost.
                Debug.LogError("[DbRef] Failed to UpdateCourseSelectorData: " + e.Message);
            }

            CourseTopGroups.Clear();
            // Only groups without a parent are top groups; child groups are reachable through
            // their parent's Items.
            CourseTopGroups.AddRange(serverGroups.Where(g => g.Parent.IsNone()).ToList());
        }

        public string GetFullLocalizedSpecializationsHeading(IEnumerable<string> specIds)
        {
            // Ids are compared as strings, so specIds "3" matches filter id 3. Names follow the
            // dictionary's order, not the order of specIds.
            var specNames = SpecializationFilters.Values.Where(spec => specIds.Contains(spec.Id.ToString()))
                .Select(spec => spec.Name);
            var result = $"{TextData.Get(OldTextData.Key.Specializations)}: {String.Join(", ", specNames)}";
            return result;
        }

        public string GetDoctorName(int gender)
        {
            // The first patient whose age period has the requested gender value supplies the name,
            // as "FirstName LastName".
            var genderDoctors = Patients.Where(patient => patient.AgePeriod.Gender.Value == gender).ToList();

            if (!genderDoctors.Any())
            {
                return String.Empty;
            }

            var lastName = genderDoctors.First().LastName;

            var result = genderDoctors.First().FirstName + " " + lastName;

            return result;
        }
        
        public async UniTask Reinitialize()
        {
            await _sourceLoader.Reinitialize();
        }
    }
}
