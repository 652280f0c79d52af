/*
 * Checks that DeepLinkManager turns a link into one DeepLinkContentSignal payload, whether the
 * link comes over its named pipe or through OpenDeepLinkInternalSignal. The constructor subscribes
 * OnLink, which keeps the last config and whether it ran on the main thread. Dispose undoes both
 * setup steps.
 */
using System;
using System.IO;
using System.IO.Pipes;
using Core.DeepLinking;
using Core.Signals;
using UnityEngine;
using Xunit;

namespace Core.Tests
{
    // Links written to the app's pipe (as the launcher writes them) or opened inside the app become
    // deep-link signals on the main thread, once the app has loaded.
    [Collection(PlayerLoop.Name)]
    public class DeepLinkTests : IDisposable
    {
        private readonly DeepLinkManager _manager;
        private IDeepLinkConfig _received;
        private bool _onMainThread;

        public DeepLinkTests()
        {
            PlayerLoopRunner.InstallMainThreadContext();
            _manager = new DeepLinkManager();
            // Signals.Get is static, so Dispose must remove this listener, or a later test's link
            // would reach this instance too.
            Supyrb.Signals.Get<DeepLinkContentSignal>().AddListener(OnLink);
        }

        public void Dispose()
        {
            Supyrb.Signals.Get<DeepLinkContentSignal>().RemoveListener(OnLink);
            _manager.Dispose();
        }

        private void OnLink(IDeepLinkConfig config)
        {
            _received = config;
            _onMainThread = PlayerLoopRunner.IsMainThread;
        }

        private static void SendOverPipe(string link)
        {
            using var client = new NamedPipeClientStream(".", DeepLinkManager.PipeName, PipeDirection.Out);
            // Waits up to 10 s for the manager's server end, then throws.
            client.Connect(10000);
            using var writer = new StreamWriter(client);
            writer.WriteLine(link);
        }

        [Fact]
        public void LinkFromThePipeArrivesParsedOnTheMainThread()
        {
            Supyrb.Signals.Get<ApplicationLoadedSignal>().Dispatch();

            SendOverPipe("app://case/7?mode=exam");

            // The pipe is read off the main thread, so frames are pumped until the parsed link is
            // posted back.
            Assert.True(PlayerLoop.RunUntil(() => _received != null));
            Assert.True(_onMainThread);
            var config = Assert.IsType<DeepLinkCaseLaunchConfig>(_received);
            Assert.Equal("7", config.Id);
            Assert.Equal(DeepLinkCaseLaunchConfig.CaseMode.Exam, config.Mode);
        }

        [Fact]
        public void LinkBeforeTheAppHasLoadedWaitsForIt()
        {
            Supyrb.Signals.Get<OpenDeepLinkInternalSignal>().Dispatch("app://cards/12");
            Assert.Null(_received);

            Supyrb.Signals.Get<ApplicationLoadedSignal>().Dispatch();

            // No frames are run here, so Dispatch itself delivers the held link.
            Assert.Equal("12", Assert.IsType<DeepLinkCardsShowConfig>(_received).Id);
        }
    }
}
