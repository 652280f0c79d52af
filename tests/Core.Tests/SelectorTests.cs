/*
 * Tests of offline case caching and of the desktop scenario selector. The first test drives the
 * case cache and the environment filter directly, counting the cache's announcements through a
 * signal listener. The second builds the whole desktop start over a licensed book and drives its
 * UI through clicks and a dropdown, checking the launcher's log lines and the selector's current
 * controller. Each test gets its own empty data folder, and the previous folder setting is
 * restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core.Common;
using Core.Physiology;
using Core.ScenarioSelector;
using Core.Selector;
using Core.Signals;
using Platform.Type3;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Core.Tests
{
    // The selectors offer offline the cases already downloaded: the cache keeps their ids per
    // language, and the selectors' environment filter reads them once a language is known.
    // In the desktop start, the scenario selector lists the cases of the book that the licence grants,
    // filters them by the dropdowns and launches the chosen one into the controller of its type.
    [Collection(PlayerLoop.Name)]
    public class SelectorTests : IDisposable
    {
        /// <summary>
        /// Kept so that Dispose can put back whatever data folder was set before this test class
        /// ran.
        /// </summary>
        private readonly string _previousData = Environment.GetEnvironmentVariable("UNITY_STANDIN_DATA");
        /// <summary>
        /// Each NewCaseCachedSignal payload, in the order raised.
        /// </summary>
        private readonly List<bool> _cachedSignals = new List<bool>();

        public SelectorTests()
        {
            // A fresh data folder per test, so the cache starts with no ids.
            Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", Directory.CreateTempSubdirectory("selector-").FullName);
            PlayerLoopRunner.InstallMainThreadContext();
            // The same method group is passed to RemoveListener in Dispose; delegates built from
            // the same target and method compare equal, so the removal matches this listener.
            Supyrb.Signals.Get<NewCaseCachedSignal>().AddListener(_cachedSignals.Add);
        }

        public void Dispose()
        {
            Supyrb.Signals.Get<NewCaseCachedSignal>().RemoveListener(_cachedSignals.Add);
            Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", _previousData);
        }

        [Fact]
        public void DownloadedCasesAreKeptPerLanguageAndAnnouncedOnce()
        {
            var language = new Language();
            var filter = new CaseEnvironmentFilter(language);
            // The filter has no language yet, so a frame passes and its ids stay null.
            PlayerLoopRunner.RunFrame();
            Assert.Null(filter.CachedScenarioIds);

            // Two languages; the second one is checked below to get no ids at all.
            language.SetLanguagesData(@"[{""LanguageCode"":""en""},{""LanguageCode"":""de""}]");
            // s1 is added twice, and the duplicate leaves a single s1 in the list below. The
            // signals recorded are true, false, true for four adds: the repeated s1 raises none,
            // s2 raises its false, and s1 and the course l1 raise true.
            CaseCache.AddCachedScenario("s1", language.CurrentLanguage);
            CaseCache.AddCachedScenario("s1", language.CurrentLanguage, false);
            CaseCache.AddCachedScenario("s2", language.CurrentLanguage, false);
            CaseCache.AddCachedCourse("l1", language.CurrentLanguage);
            // The filter fills its ids only after the language is set, over later frames, so this
            // polls rather than reading at once.
            Assert.True(PlayerLoop.RunUntil(() => filter.CachedScenarioIds != null));

            Assert.Equal(new[] { "s1", "s2" }, filter.CachedScenarioIds);
            Assert.Equal(new[] { "l1" }, filter.CachedLessonIds);
            Assert.Equal(new[] { true, false, true }, _cachedSignals);
            Assert.Empty(CaseCache.GetCachedScenarios(language.AvailableLanguages[1]));

            // Unset clears the ids; Set reads them back from the cache straight away.
            filter.UnsetCachedCaseIds();
            Assert.Null(filter.CachedScenarioIds);
            filter.SetCachedCaseIds();
            Assert.Equal(new[] { "s1", "s2" }, filter.CachedScenarioIds);
        }

        // The test's book: a type 3 case and a type 6 case that its pack grants, and one that it doesn't.
        private static readonly Dictionary<string, string> Book = new()
        {
            ["ScenarioSelector"] = @"{""Items"":[
                {""id"":31,""name"":""Bleeding"",""location_id"":1,""development_status_id"":1,""scenario_type_id"":3,""skill_ids"":[1],""sources"":[]},
                {""id"":61,""name"":""Shock"",""location_id"":1,""development_status_id"":1,""scenario_type_id"":6,""skill_ids"":[2],""sources"":[]},
                {""id"":62,""name"":""Sepsis"",""location_id"":1,""development_status_id"":1,""scenario_type_id"":6,""skill_ids"":[2],""sources"":[]}]}",
            ["ScenarioType"] = @"{""Items"":[{""id"":3,""scenario_type"":3},{""id"":6,""scenario_type"":6}]}",
            ["Skill"] = @"{""Items"":[{""id"":1,""name"":""Haemostasis""},{""id"":2,""name"":""Resuscitation""}]}",
            ["DevelopmentStatus"] = @"{""Items"":[{""id"":1,""status"":1}]}",
            ["Location"] = @"{""Items"":[{""id"":1,""location"":""Ward""}]}",
        };

        [Fact]
        public void TheSelectorListsLicensedCasesFiltersThemAndLaunchesTheChosenOneIntoItsController()
        {
            using var log = new LogRecorder();
            // The pack grants 31 and 61 but not 62, so Sepsis must never be listed.
            using var book = new LicensedBook(@"[{""name"":""Test pack"",""scenarios_ids"":[""31"",""61""]}]", Book);
            using var start = new DesktopStart(withBackend: true, prepare: book.Prepare);
            var selector = start.Container.Resolve<IScenarioSelectorController>();
            var view = Object.FindObjectOfType<ScenarioSelectorView>();

            // Rows are sorted by name, because the order FindObjectsOfType returns is not defined;
            // Rows()[0] is then Bleeding.
            ScenarioPreview[] Rows() => Object.FindObjectsOfType<ScenarioPreview>().OrderBy(r => r.scenarioName.text).ToArray();
            string[] Names() => Rows().Select(r => r.scenarioName.text).ToArray();
            // On failure the message shows the names that were listed.
            Assert.True(PlayerLoop.RunUntil(() => Names().SequenceEqual(new[] { "Bleeding", "Shock" })), string.Join(", ", Names()));

            PlayerLoop.Click(Rows()[0].button);
            Assert.Equal("Bleeding", view.caseName.text);
            PlayerLoop.Click(view.launchButton[1]);
            // Type 3 case 31 is launched by the Type3 path.
            Assert.True(PlayerLoop.RunUntil(() => log.Contains("[Launcher] Started Type3 scenario -> ID: 31 Name: Bleeding.")));
            Assert.IsType<Type3ControllerPeripheral>(selector.CurrentScenarioController);

            var skills = view.filterDropdowns.Single(f => f.type == Filter.Type.Skills).dropdown;
            // Option 0 is not a skill, so the skills start at index 1.
            Assert.Equal(new[] { "Haemostasis", "Resuscitation" }, skills.options.Skip(1).Select(o => o.text));
            // Index 2 is Resuscitation. Of the licensed cases only Shock has skill 2, and Sepsis
            // stays out because of the licence.
            skills.value = 2;
            Assert.True(PlayerLoop.RunUntil(() => Names().SequenceEqual(new[] { "Shock" })), string.Join(", ", Names()));

            PlayerLoop.Click(Rows()[0].button);
            PlayerLoop.Click(view.launchButton[1]);
            // A scenario_type 6 case goes to the physiology controller.
            Assert.True(PlayerLoop.RunUntil(() => log.Contains("[Launcher] Started Physiology scenario -> ID: 61 Name: Shock.")));
            Assert.IsType<PhysiologyController>(selector.CurrentScenarioController);
        }
    }
}
