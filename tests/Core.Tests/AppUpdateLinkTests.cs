using System.IO;
using Core.Books;
using Core.Warning;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Core.Tests
{
    // The update link of the desktop build (the macOS player's, which the platform installer creates):
    // a newer version in the title data prompts, and a confirmed prompt opens the version's link.
    [Collection(PlayerLoop.Name)]
    public class AppUpdateLinkTests
    {
        [Fact]
        public void ANewerVersionPromptsAndTheConfirmedPromptOpensItsLink()
        {
            const string link = "http://127.0.0.1/downloads/app-2.0.0.dmg";
            var platform = Application.platform;
            Application.platform = RuntimePlatform.OSXPlayer;
            try
            {
                using var start = new DesktopStart(withBackend: true, prepare: data =>
                {
                    Content.SetTitleData(data, "Update", $@"{{""RuAlnoza"":{{""Mac"":{{""Version"":""2.0.0"",""Link"":""{link}""}}}}}}");
                    // The macOS player reads its own platform's catalog: the shipped one serves.
                    var bundles = Path.Combine(data, "storage", "2025", "Bundles");
                    Directory.CreateDirectory(Path.Combine(bundles, "StandaloneOSX"));
                    File.Copy(Path.Combine(bundles, "StandaloneLinux", "catalog_bundles.json"), Path.Combine(bundles, "StandaloneOSX", "catalog_bundles.json"));
                });
                var warning = Object.FindObjectOfType<WarningView>();

                Assert.True(PlayerLoop.RunUntil(() => warning.canvas.activeSelf));
                Assert.Equal(TextData.Get(7), warning.warningText.text);
                Assert.NotEqual(link, Application.LastOpenedUrl);
                PlayerLoop.Click(warning.warningButton1.btn);

                Assert.True(PlayerLoop.RunUntil(() => Application.LastOpenedUrl == link));
            }
            finally
            {
                Application.platform = platform;
            }
        }
    }
}
