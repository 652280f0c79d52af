using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Core.Tests
{
    // The desktop start as a process: the host installs the desktop installers and runs the player loop.
    [Collection(PlayerLoop.Name)]
    public class StartupTests
    {
        [Fact]
        public void HostStartsAndBootstrapSignsInThenFindsNoServerContent()
        {
            var data = Directory.CreateTempSubdirectory("start-").FullName;
            var info = new ProcessStartInfo("dotnet")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
                WorkingDirectory = AppContext.BaseDirectory
            };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
            info.ArgumentList.Add("--frames");
            info.ArgumentList.Add("120");
            info.Environment["UNITY_STANDIN_DATA"] = Path.Combine(data, "unity");
            info.Environment["PLAYFAB_STANDIN_DATA"] = Path.Combine(data, "backend");
            info.Environment["TMPDIR"] = data; // keeps the host's deep-link pipe apart from the tests'

            using var process = Process.Start(info);
            var stdout = process.StandardOutput.ReadToEndAsync();
            var stderr = process.StandardError.ReadToEndAsync();
            Assert.True(process.WaitForExit(120000));
            var output = stdout.Result + stderr.Result;

            Assert.Equal(0, process.ExitCode);
            // Bootstrap's Start signs in anonymously; the sign-in carries no title data and no cached
            // copy exists, so the title data reports that the app cannot run offline.
            Assert.Single(Directory.GetFiles(Path.Combine(data, "backend", "accounts")));
            Assert.Contains("[TitleData] Not stand-alone: missing config file", output);
        }
    }
}
