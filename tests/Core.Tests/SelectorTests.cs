using System;
using System.Collections.Generic;
using System.IO;
using Core.Common;
using Core.Selector;
using Core.Signals;
using UnityEngine;
using Xunit;

namespace Core.Tests
{
    // The selectors offer offline the cases already downloaded: the cache keeps their ids per
    // language, and the selectors' environment filter reads them once a language is known.
    [Collection(PlayerLoop.Name)]
    public class SelectorTests : IDisposable
    {
        private readonly string _previousData = Environment.GetEnvironmentVariable("UNITY_STANDIN_DATA");
        private readonly List<bool> _cachedSignals = new List<bool>();

        public SelectorTests()
        {
            Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", Directory.CreateTempSubdirectory("selector-").FullName);
            PlayerLoopRunner.InstallMainThreadContext();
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
            PlayerLoopRunner.RunFrame();
            Assert.Null(filter.CachedScenarioIds);

            language.SetLanguagesData(@"[{""LanguageCode"":""en""},{""LanguageCode"":""de""}]");
            CaseCache.AddCachedScenario("s1", language.CurrentLanguage);
            CaseCache.AddCachedScenario("s1", language.CurrentLanguage, false);
            CaseCache.AddCachedScenario("s2", language.CurrentLanguage, false);
            CaseCache.AddCachedCourse("l1", language.CurrentLanguage);
            Assert.True(PlayerLoop.RunUntil(() => filter.CachedScenarioIds != null));

            Assert.Equal(new[] { "s1", "s2" }, filter.CachedScenarioIds);
            Assert.Equal(new[] { "l1" }, filter.CachedLessonIds);
            Assert.Equal(new[] { true, false, true }, _cachedSignals);
            Assert.Empty(CaseCache.GetCachedScenarios(language.AvailableLanguages[1]));

            filter.UnsetCachedCaseIds();
            Assert.Null(filter.CachedScenarioIds);
            filter.SetCachedCaseIds();
            Assert.Equal(new[] { "s1", "s2" }, filter.CachedScenarioIds);
        }
    }
}
