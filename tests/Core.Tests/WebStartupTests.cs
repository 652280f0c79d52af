using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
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
            var hostLog = new StringBuilder();
            Process host = null;
            using var backend = new BackendProcess(Path.Combine(data, "backend"));
            try
            {
                host = Processes.Start("Host.dll", new Dictionary<string, string>
                {
                    ["UNITY_STANDIN_DATA"] = Path.Combine(data, "unity")
                }, hostLog, "--web", "--url", "http://127.0.0.1/?api=" + backend.Url);
                // WebBootstrap dispatches ApplicationLoadedSignal once the db and the catalogs are
                // loaded, the start scene is up and the main menu is shown.
                Assert.True(Processes.WaitFor(hostLog, "[Host] Application loaded", 120), hostLog.ToString());
                Assert.True(Processes.WaitFor(hostLog, "[ActivationService] No licensed packs: HTTP/1.1 401 Unauthorized", 30), hostLog.ToString());
            }
            finally
            {
                host?.Kill(true);
            }

            var log = hostLog.ToString();
            Assert.Contains("[DbSourceLoader] Loaded from StreamingAssets", log);
            Assert.Contains("[AddressablesS3] Loaded from S3", log);
            Assert.DoesNotContain("Exception", log);
        }
    }
}
