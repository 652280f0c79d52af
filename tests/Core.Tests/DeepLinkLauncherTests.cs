using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using Core.DeepLinking;
using Xunit;

namespace Core.Tests
{
    // The launcher is run as it is in use: a program with a link on its command line. The app's pipe is
    // one per machine, so this runs apart from the other tests that listen on it.
    [Collection(PlayerLoop.Name)]
    public class DeepLinkLauncherTests
    {
        // The app's scheme is its name, which begins the name of its pipe.
        private static readonly string Scheme = DeepLinkManager.PipeName.Replace("DeepLinkPipe", "://").ToLowerInvariant();

        private static int RunLauncher(string link)
        {
            var dll = Path.Combine(AppContext.BaseDirectory, "DeepLinkLauncher.dll");
            var info = new ProcessStartInfo("dotnet") { UseShellExecute = false };
            info.ArgumentList.Add(dll);
            info.ArgumentList.Add(link);
            using var process = Process.Start(info);
            Assert.True(process.WaitForExit(30000));
            return process.ExitCode;
        }

        // A link of another scheme sends nothing: the first line the app receives is its own link.
        [Fact]
        public async Task LinkOfTheAppsSchemeReachesTheRunningAppOverItsPipe()
        {
            using var server = new NamedPipeServerStream(DeepLinkManager.PipeName, PipeDirection.In);
            var received = Task.Run(async () =>
            {
                await server.WaitForConnectionAsync();
                using var reader = new StreamReader(server);
                return await reader.ReadLineAsync();
            });

            Assert.Equal(0, RunLauncher("https://example.org/case/42"));
            Assert.Equal(0, RunLauncher(Scheme + "case/42?mode=exam"));
            Assert.Equal(Scheme + "case/42?mode=exam", await received.WaitAsync(TimeSpan.FromSeconds(30)));
        }
    }
}
