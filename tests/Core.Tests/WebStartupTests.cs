using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Core.Tests
{
    // The web build's start as a process: the host installs WebPrefabInstaller alone. The web build's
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
        // data, check table and scene and model keys): `--case 7` launches it into its controller, which
        // loads its location scene; an id that no book holds is logged and launches nothing.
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
            ["DB/CallarixBase/Cases/catalog/translated/CheckTable/en.json"] = @"{""Items"":[{""id"":1,""actions"":[{""name"":""Asepsis"",""level"":0}]}]}",
            ["DB/CallarixBase/Cases/Diagnostics/runtime/000000000007.json"] = @"{""checkups"":[]}",
            ["Addressables/WebGL/catalog_bundles.json"] = @"{""Entries"":[{""Key"":""vl66"",""Type"":""Scene""},{""Key"":""Ward"",""Type"":""Scene""},{""Key"":""DP1"",""Type"":""Prefab""}]}",
        };

        [Fact]
        public void WebHostLaunchesTheCaseGivenByItsId()
        {
            var data = Directory.CreateTempSubdirectory("web-case-").FullName;
            void Put(string path, string text)
            {
                var file = Path.Combine(data, "StreamingAssets", path);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, text);
            }
            var shipped = Path.Combine(System.AppContext.BaseDirectory, "StreamingAssets");
            foreach (var file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
                Put(Path.GetRelativePath(shipped, file), File.ReadAllText(file));
            foreach (var (path, json) in CaseFiles)
                Put(Path.Combine("Embedded", path), json);

            string Run(string id, string until) =>
                Processes.RunHost(new Dictionary<string, string> { ["UNITY_STANDIN_DATA"] = data }, new[] { until }, "--web", "--case", id);

            var log = Run("7", "[SceneAndModelLoader] Loading Model");
            Assert.Contains("[Launcher] Started Diagnostic scenario -> ID: 7 Name: Case 7.", log);
            log = Run("8", "[Host] No case 8");
            Assert.DoesNotContain("[Launcher]", log);
        }
    }
}
