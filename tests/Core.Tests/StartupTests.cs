using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Core.Common;
using Core.PF.TitleData;
using TMPro;
using UnityEngine;
using Xunit;

namespace Core.Tests
{
    // The desktop start as a process: the host installs the desktop installers and runs the player loop,
    // with the backend stand-in serving the shipped title data, books and catalog.
    [Collection(PlayerLoop.Name)]
    public class StartupTests
    {
        [Fact]
        public void HostStartsOnTheBackendsContentUntilApplicationLoaded()
        {
            var data = Directory.CreateTempSubdirectory("start-").FullName;
            using var backend = new BackendProcess(Path.Combine(data, "backend"));
            var log = Processes.RunHost(new Dictionary<string, string>
            {
                ["UNITY_STANDIN_DATA"] = Path.Combine(data, "unity"),
                ["PLAYFAB_STANDIN_DATA"] = backend.Data,
                ["TMPDIR"] = data // keeps the host's deep-link pipe apart from the tests'
            }, new[] { "[Host] Application loaded" });

            // The title data came with the sign-in; the books, the db and the catalog were fetched from the
            // backend before the start ended.
            foreach (var loaded in new[] { "[TitleData] Loaded/Reloaded from Net", "[BookDatabase] Loaded from Net",
                         "[DbSourceLoader] Loaded from Net", "[AddressablesS3] Loaded from Net" })
                Assert.InRange(log.IndexOf(loaded, StringComparison.Ordinal), 0, log.IndexOf("[Host] Application loaded", StringComparison.Ordinal));
            foreach (var fetched in new[] { "2025/Bundles/StandaloneLinux/catalog_bundles.json",
                         "CallarixBase/Common/catalog/translated/UnitType/en.json", "CallarixBase/Common/catalog/translated/Interface/en.json",
                         "CallarixBase/InteractiveCourses/translated/en.json" })
                Assert.Contains($"GET /storage/{fetched} -> 200", backend.Log.ToString());
        }

        // The same start in this process: the main-menu prefab brings its view, which the start shows.
        // Q hides and shows the main menu, but not while the user types in a text field.
        [Fact]
        public void StartShowsTheMainMenuThatQTogglesButNotWhileTyping()
        {
            using var start = new DesktopStart(withBackend: true);
            var menu = Assert.Single(UnityEngine.Object.FindObjectsOfType<Core.MainMenu.MainMenuView>());
            Assert.True(menu.Visible);
            Input.Press(KeyCode.Q);
            PlayerLoopRunner.RunFrames(2);
            Assert.False(menu.Visible);
            Input.Press(KeyCode.Q);
            PlayerLoopRunner.RunFrames(2);
            Assert.True(menu.Visible);

            var field = UnityEngine.Object.FindObjectOfType<TMP_InputField>();
            PlayerLoop.Click(field);
            Input.Type("q");
            Input.Press(KeyCode.Q);
            PlayerLoopRunner.RunFrames(2);
            Assert.True(menu.Visible);
            Assert.EndsWith("q", field.text);
        }

        // A restart whose title data names addressables for another engine version only goes on with the
        // title data that the first start cached.
        [Fact]
        public void RestartWithoutAddressablesForItsEngineUsesTheCachedTitleData()
        {
            string root;
            using (var start = new DesktopStart(withBackend: true)) root = start.Root;

            using var restarted = new DesktopStart(withBackend: true, root: root, prepare: data => Content.SetTitleData(data, "S3Config_V2",
                @"{""Books"":{""Files"":{},""DefaultSource"":""prod"",""Sources"":{""prod"":""""}},""Addressables"":{""Catalogs"":[],
                ""Versions"":[{""Name"":""6.1"",""Match"":""6000\\.1\\.0f1"",""DefaultSource"":""prod"",""Sources"":{""prod"":""2025""}}]}}"));
            var titleData = restarted.Container.Resolve<PlayfabTitleData>();
            Assert.Equal(LoadSource.Cache, titleData.Source);
            Assert.Equal("6", titleData.S3Config.AddressablesConfig.CurrentVersion.Name);
        }
    }
}
