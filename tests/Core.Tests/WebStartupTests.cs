using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core.Books.V2;
using Core.Diagnostic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;
using Zenject;
using Object = UnityEngine.Object;

namespace Core.Tests
{
    // The web build's start: the host (or the test) installs WebPrefabInstaller alone. The web build's
    // content (languages, books, catalogs) comes with it, in the StreamingAssets folder beside the program.
    // The page's URL names the backend but gives no functions key: the licence request is refused.
    [Collection(PlayerLoop.Name)]
    public class WebStartupTests
    {
        [Fact]
        public void WebHostStartsOnItsOwnContentUntilApplicationLoaded()
        {
            var data = Directory.CreateTempSubdirectory("web-start-").FullName;
            using var backend = new BackendProcess(Path.Combine(data, "backend"));
            // WebBootstrap dispatches ApplicationLoadedSignal once the db and the catalogs are
            // loaded, the start scene is up and the main menu is shown.
            var log = Processes.RunHost(new Dictionary<string, string> { ["UNITY_STANDIN_DATA"] = Path.Combine(data, "unity") },
                new[] { "[Host] Application loaded", "[ActivationService] No licensed packs: HTTP/1.1 401 Unauthorized" },
                "--web", "--url", "http://127.0.0.1/?api=" + backend.Url);
            Assert.Contains("[DbSourceLoader] Loaded from StreamingAssets", log);
            Assert.Contains("[AddressablesS3] Loaded from S3", log);
            Assert.DoesNotContain("Exception", log);
        }

        // A diagnostic case of the run's own StreamingAssets (the build's, with the case's books, runtime
        // data, check table, checkups and scene and model keys).
        private static readonly Dictionary<string, string> CaseFiles = new()
        {
            ["DB/CallarixBase/Cases/selector/en.json"] = @"{""Items"":[{""id"":7,""name"":""Case 7"",""location_id"":1,
                ""development_status_id"":1,""scenario_type_id"":1,""check_table_id"":1,""patient_id"":1,""sources"":[]}]}",
            ["DB/CallarixBase/Cases/catalog/general/ScenarioType.json"] = @"{""Items"":[{""id"":1,""scenario_type"":0}]}",
            ["DB/CallarixBase/Common/catalog/general/Location.json"] = @"{""Items"":[{""id"":1,""location"":""Ward""}]}",
            ["DB/CallarixBase/Common/catalog/general/DevelopmentStatus.json"] = @"{""Items"":[{""id"":1,""status"":1}]}",
            ["DB/CallarixBase/Cases/catalog/general/AgePeriod.json"] = @"{""Items"":[{""id"":1,""name"":""Adult"",""age_begin"":18,""age_end"":60,""gender_id"":1}]}",
            ["DB/CallarixBase/Cases/catalog/translated/Gender/en.json"] = @"{""Items"":[{""id"":1,""value"":0,""name"":""Male""}]}",
            ["DB/CallarixBase/Cases/catalog/translated/Race/en.json"] = @"{""Items"":[{""id"":1,""value"":0,""name"":""Any""}]}",
            ["DB/CallarixBase/Cases/catalog/translated/Patient/en.json"] = @"{""Items"":[{""id"":1,""age"":40,""age_period_id"":1,""race_id"":1}]}",
            ["DB/CallarixBase/Cases/catalog/translated/CheckTable/en.json"] = @"{""Items"":[{""id"":1,""actions"":[{""name"":""Asepsis"",""level"":0},
                {""name"":""Wash hands"",""level"":1,""grade"":100,""action_triggers"":[""HandsWashing""]}]}]}",
            ["DB/CallarixBase/Cases/catalog/translated/CheckUp/en.json"] = @"{""Items"":[{""id"":5787,""name"":""Palpation""},
                {""id"":6067,""name"":""Percussion""},{""id"":7765,""name"":""Defaults""},{""id"":11497,""name"":""Abdomen""}]}",
            ["DB/CallarixBase/Cases/Diagnostics/runtime/000000000007.json"] = @"{""checkups"":[]}",
            ["Addressables/WebGL/catalog_bundles.json"] = @"{""Entries"":[{""Key"":""vl66"",""Type"":""Scene""},{""Key"":""Ward"",""Type"":""Scene""},{""Key"":""DP1"",""Type"":""Prefab""}]}",
        };

        // The same start in this process, with the case: the page launches it once the app has loaded, as
        // `--case 7` does. The location scene holds the patient's place and the scenario view its instruments
        // panel; the patient, placed, turns to the player, whom the start's player manager gives.
        [Fact]
        public void WebStartLaunchesACaseOfItsOwnContent()
        {
            var data = Directory.CreateTempSubdirectory("web-case-").FullName;
            void Put(string path, string text)
            {
                var file = Path.Combine(data, "StreamingAssets", path);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, text);
            }
            var shipped = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
            foreach (var file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
                Put(Path.GetRelativePath(shipped, file), File.ReadAllText(file));
            foreach (var (path, json) in CaseFiles)
                Put(Path.Combine("Embedded", path), json);

            using var log = new LogRecorder();
            Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", data);
            PlayerLoopRunner.InstallMainThreadContext();
            var platform = Application.platform;
            UnityAction<Scene, LoadSceneMode> ward = (_, _) => new GameObject("VA304");
            SceneManager.sceneLoaded += ward;
            try
            {
                var container = Start(log);
                DiagnosticTests.LayOutInstruments();
                var scenario = container.Resolve<DbRef>().ScenarioSelectorDataList.First(s => s.id == "7");
                PlayerLoop.Await(container.Resolve<Platform.Web.WebScenarioControllerAggregator>().Launch(scenario));
                Assert.True(Object.FindObjectOfType<DiagnosticController>().IsLaunched, log.ToString());
            }
            finally
            {
                SceneManager.sceneLoaded -= ward;
                ProjectContext.DestroyInstance();
                Application.platform = platform;
            }
        }

        // The web start in this process; `wire` makes the prefabs' inspector links before the first frame.
        internal static DiContainer Start(LogRecorder log, Action<DiContainer> wire = null)
        {
            Application.platform = RuntimePlatform.WebGLPlayer;
            var loaded = false;
            void Loaded() => loaded = true;
            var signal = Supyrb.Signals.Get<Core.Signals.ApplicationLoadedSignal>();
            signal.AddListener(Loaded);
            try
            {
                var container = ProjectContext.Install(typeof(Platform.Web.WebPrefabInstaller)).Container;
                wire?.Invoke(container);
                Assert.True(PlayerLoop.RunUntil(() => loaded), log?.ToString());
                return container;
            }
            finally
            {
                signal.RemoveListener(Loaded);
            }
        }
    }
}
