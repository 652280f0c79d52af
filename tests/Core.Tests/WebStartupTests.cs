using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Core.Tests
{
    // The web build's start as a process: the host installs WebPrefabInstaller alone. The web build's
    // content (languages, books, catalogs) comes with it, in its StreamingAssets folder.
    [Collection(PlayerLoop.Name)]
    public class WebStartupTests
    {
        [Fact]
        public void WebHostStartsOnItsOwnContentUntilApplicationLoaded()
        {
            var data = Directory.CreateTempSubdirectory("web-start-").FullName;
            var repo = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(repo.FullName, "Core.csproj"))) repo = repo.Parent;
            var content = Path.Combine(repo.FullName, "081_PlatformWeb", "StreamingAssets");
            foreach (var file in Directory.GetFiles(content, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(data, "unity", "StreamingAssets", Path.GetRelativePath(content, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }

            var info = new ProcessStartInfo("dotnet")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
                WorkingDirectory = AppContext.BaseDirectory
            };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
            info.ArgumentList.Add("--web");
            info.Environment["UNITY_STANDIN_DATA"] = Path.Combine(data, "unity");

            var output = new StringBuilder();
            var loaded = new TaskCompletionSource();
            using var process = Process.Start(info);
            process.OutputDataReceived += (_, e) =>
            {
                lock (output) output.AppendLine(e.Data);
                if (e.Data?.Contains("[Host] Application loaded") == true) loaded.TrySetResult();
            };
            process.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            try
            {
                // WebBootstrap dispatches ApplicationLoadedSignal once the db and the catalogs are
                // loaded, the start scene is up and the main menu is shown.
                var first = Task.WhenAny(loaded.Task, process.WaitForExitAsync(), Task.Delay(TimeSpan.FromSeconds(120))).Result;
                Assert.True(first == loaded.Task, output.ToString());
            }
            finally
            {
                process.Kill(true);
                process.WaitForExit();
            }
        }
    }
}
