using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using Xunit;

namespace Core.Tests
{
    // The launcher is run as it is in use: a program with a link on its command line. The app's pipe is
    // one per machine, so these run apart from the other tests that listen on it.
    [Collection(PlayerLoop.Name)]
    public class DeepLinkLauncherTests
    {
        private const string PipeName = "DalbelioDeepLinkPipe";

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

        [Fact]
        public async Task LinkOfTheAppsSchemeReachesTheRunningAppOverItsPipe()
        {
            using var server = new NamedPipeServerStream(PipeName, PipeDirection.In);
            var received = Task.Run(async () =>
            {
                await server.WaitForConnectionAsync();
                using var reader = new StreamReader(server);
                return await reader.ReadLineAsync();
            });

            Assert.Equal(0, RunLauncher("dalbelio://case/42?mode=exam"));
            Assert.Equal("dalbelio://case/42?mode=exam", await received.WaitAsync(TimeSpan.FromSeconds(30)));
        }

        [Fact]
        public async Task LinkOfAnotherSchemeSendsNothing()
        {
            using var server = new NamedPipeServerStream(PipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            var connected = server.WaitForConnectionAsync();

            Assert.Equal(0, RunLauncher("https://example.org/case/42"));
            await Task.Delay(500);
            Assert.False(connected.IsCompleted);
        }
    }
}
