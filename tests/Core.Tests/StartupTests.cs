using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Core.Tests
{
    // The desktop start as a process: the host installs the desktop installers and runs the player loop,
    // with the backend stand-in serving the shipped title data, books and catalog.
    [Collection(PlayerLoop.Name)]
    public class StartupTests
    {
        private static Process Start(string dll, IDictionary<string, string> environment, StringBuilder output, params string[] args)
        {
            var info = new ProcessStartInfo("dotnet")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
                WorkingDirectory = AppContext.BaseDirectory
            };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, dll));
            foreach (var arg in args) info.ArgumentList.Add(arg);
            foreach (var (name, value) in environment) info.Environment[name] = value;
            var process = Process.Start(info);
            process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        private static bool WaitFor(StringBuilder output, string line, int seconds)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < until)
            {
                lock (output)
                    if (output.ToString().Contains(line)) return true;
                Thread.Sleep(100);
            }
            return false;
        }

        [Fact]
        public void HostStartsOnTheBackendsContentUntilApplicationLoaded()
        {
            var data = Directory.CreateTempSubdirectory("start-").FullName;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port.ToString();
            probe.Stop();

            var backendLog = new StringBuilder();
            var hostLog = new StringBuilder();
            using var backend = Start("Backend.dll", new Dictionary<string, string>(), backendLog,
                "--port", port, "--data", Path.Combine(data, "backend"));
            Process host = null;
            try
            {
                Assert.True(WaitFor(backendLog, "[Backend] Serving", 60), backendLog.ToString());
                host = Start("Host.dll", new Dictionary<string, string>
                {
                    ["UNITY_STANDIN_DATA"] = Path.Combine(data, "unity"),
                    ["PLAYFAB_STANDIN_DATA"] = Path.Combine(data, "backend"),
                    ["TMPDIR"] = data // keeps the host's deep-link pipe apart from the tests'
                }, hostLog);
                Assert.True(WaitFor(hostLog, "[Host] Application loaded", 120), hostLog.ToString());
            }
            finally
            {
                host?.Kill(true);
                backend.Kill(true);
            }

            // The title data came with the sign-in; the books, the db and the catalog were fetched from the
            // backend before the start ended.
            var log = hostLog.ToString();
            foreach (var loaded in new[] { "[TitleData] Loaded/Reloaded from Net", "[BookDatabase] Loaded from Net",
                         "[DbSourceLoader] Loaded from Net", "[AddressablesS3] Loaded from Net" })
                Assert.InRange(log.IndexOf(loaded, StringComparison.Ordinal), 0, log.IndexOf("[Host] Application loaded", StringComparison.Ordinal));
            foreach (var fetched in new[] { "2025/Bundles/StandaloneLinux/catalog_bundles.json",
                         "CallarixBase/Common/catalog/translated/UnitType/en.json", "CallarixBase/Common/catalog/translated/Interface/en.json",
                         "CallarixBase/InteractiveCourses/translated/en.json" })
                Assert.Contains($"GET /storage/{fetched} -> 200", backendLog.ToString());
        }
    }
}
