/*
 * Links arrive on three paths that all end in HandleLink: command-line arguments read once in the
 * constructor, the internal signal, and a pipe loop on a thread-pool task that hops to the main
 * thread before calling it. Until the loaded signal fires, HandleLink only enqueues, and
 * OnApplicationLoaded then drains the queue in arrival order. Dispose cancels the loop, disposes
 * the pipe server in use and unsubscribes both listeners.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Supyrb;
using UnityEngine;

namespace Core.DeepLinking
{
    /// <summary>
    /// Receives the app's links: from the command line it was started with, from the launcher over
    /// the named pipe (one line a link) and from links inside the app. Each link is turned into a
    /// deep-link signal on the main thread, once the application has loaded.
    /// </summary>
    public class DeepLinkManager : IDisposable
    {
        public const string PipeName = "DalbelioDeepLinkPipe";

        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Links that came in before the loaded signal, kept in arrival order and drained by
        /// OnApplicationLoaded.
        /// </summary>
        private readonly Queue<string> _pending = new Queue<string>();
        private readonly OpenDeepLinkInternalSignal _internalSignal;
        private readonly ApplicationLoadedSignal _loadedSignal;
        /// <summary>
        /// Stays false until the loaded signal; while it is false, HandleLink queues instead of
        /// parsing.
        /// </summary>
        private bool _applicationLoaded;

        public DeepLinkManager()
        {
            Supyrb.Signals.Get(out _internalSignal);
            _internalSignal.AddListener(HandleLink);
            Supyrb.Signals.Get(out _loadedSignal);
            _loadedSignal.AddListener(OnApplicationLoaded);

            foreach (var arg in Environment.GetCommandLineArgs())
            {
                // Any argument containing a scheme separator counts as a link. _applicationLoaded
                // is still false here, so each one is queued rather than parsed.
                if (arg.Contains("://")) HandleLink(arg);
            }

            // The listener runs on the thread pool, so waiting for a connection never holds the
            // main thread. The token from _cts ends the loop on Dispose.
            Task.Run(() => ListenPipe(_cts.Token));
        }

        /// <summary>Queues the link until the application has loaded, then sends its signal.</summary>
        public void HandleLink(string link)
        {
            if (string.IsNullOrWhiteSpace(link)) return;
            if (!_applicationLoaded)
            {
                _pending.Enqueue(link);
                return;
            }

            // A link that does not parse is logged and dropped; it is not queued again.
            var config = DeepLinkParser.Parse(link);
            if (!config.IsSome(out var deepLinkConfig))
            {
                Debug.LogWarning($"[{nameof(DeepLinkManager)}] Unknown link: {link}");
                return;
            }

            // The main menu is made visible before the content signal is sent.
            Supyrb.Signals.Get<MainMenuToggleVisibilitySignal>().Dispatch(true);
            Supyrb.Signals.Get<DeepLinkContentSignal>().Dispatch(deepLinkConfig);
        }

        private void OnApplicationLoaded()
        {
            // The flag is set before draining, so each dequeued link goes straight to parsing
            // instead of being queued again.
            _applicationLoaded = true;
            while (_pending.Count > 0) HandleLink(_pending.Dequeue());
        }

        private NamedPipeServerStream _server;

        private async Task ListenPipe(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // This is a single-instance, inbound-only server. Each pass creates a fresh
                    // server for one client, and the field holds the current one so Dispose can
                    // free it while WaitForConnectionAsync is still pending.
                    using var server = _server = new NamedPipeServerStream(PipeName, PipeDirection.In, 1,
                        PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    await server.WaitForConnectionAsync(token);
                    using var reader = new StreamReader(server);
                    // Only the first line of each connection is read. The server is disposed at
                    // the end of the pass, and the loop opens a new one for the next link.
                    var line = await reader.ReadLineAsync(token);
                    if (!string.IsNullOrWhiteSpace(line)) HandleLinkOnMainThread(line.Trim()).Forget();
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception e)
                {
                    // After any other failure, the loop waits one second before opening the pipe
                    // again, so a lasting error does not spin. Cancellation during that wait ends
                    // the loop.
                    Debug.LogError($"[{nameof(DeepLinkManager)}] Pipe failed: {e.Message}");
                    try
                    {
                        await Task.Delay(1000, token);
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }
                }
            }
        }

        private async UniTaskVoid HandleLinkOnMainThread(string link)
        {
            // The pipe loop runs off the main thread, while HandleLink touches the queue, the
            // signals and Unity logging, so the call is moved onto the main thread first.
            await UniTask.SwitchToMainThread();
            HandleLink(link);
        }

        public void Dispose()
        {
            _cts.Cancel();
            // Frees the pipe now, so that a new listener can take it at once.
            _server?.Dispose();
            _internalSignal?.RemoveListener(HandleLink);
            _loadedSignal?.RemoveListener(OnApplicationLoaded);
        }
    }
}
