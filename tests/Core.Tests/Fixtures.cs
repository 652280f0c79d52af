using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Core.Common;
using Core.PF;
using Core.PF.TitleData;
using PlayFab.Internal;
using UnityEngine;
using Zenject;

namespace Core.Tests
{
    // The sign-in service wired as the core installer wires it, over a fresh data folder for the Unity
    // stand-in and the local backend (its "backend" subfolder).
    public static class LocalSession
    {
        public static DiContainer Container(string name)
        {
            var root = Directory.CreateTempSubdirectory(name + "-").FullName;
            Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", root);
            Environment.SetEnvironmentVariable(LocalBackend.DataFolderVariable, Path.Combine(root, "backend"));
            PlayerLoopRunner.InstallMainThreadContext();
            var container = new DiContainer();
            container.Bind<Language>().AsSingle();
            container.Bind<PlayfabTitleData>().AsSingle();
            container.Bind<PlayfabService>().AsSingle();
            return container;
        }
    }

    // What the program logs while a test runs, until disposed.
    public sealed class LogRecorder : IDisposable
    {
        private readonly List<string> _messages = new List<string>();
        private readonly StringBuilder _text = new StringBuilder();

        public LogRecorder() => Application.logMessageReceived += Record;

        private void Record(string message, string stackTrace, LogType type)
        {
            lock (_messages)
            {
                _messages.Add(message);
                _text.AppendLine(type + " " + message + (type == LogType.Exception ? stackTrace : ""));
            }
        }

        public bool Contains(string message)
        {
            lock (_messages) return _messages.Contains(message);
        }

        public override string ToString()
        {
            lock (_messages) return _text.ToString();
        }

        public void Dispose() => Application.logMessageReceived -= Record;
    }

    // An HTTP server on a free local port; the test's handler answers each request.
    public sealed class LocalServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public string Url { get; }

        public LocalServer(Action<HttpListenerContext> answer)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = _listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    answer(context);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public static void Reply(HttpListenerContext context, int status, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        public void Dispose() => _listener.Close();
    }

    // A program beside the tests (the host, the backend stand-in) as a process whose output is collected.
    public static class Processes
    {
        public static Process Start(string dll, IDictionary<string, string> environment, StringBuilder output, params string[] args)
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

        public static bool WaitFor(StringBuilder output, string line, int seconds)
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

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }

    // The backend stand-in as a process on a free port over a data folder, which is also the PlayFab
    // stand-in's folder: on start it writes the title data with its own address and serves the shipped
    // books and catalog (and any file a test puts under the folder's storage/).
    public sealed class BackendProcess : IDisposable
    {
        private readonly Process _process;

        public StringBuilder Log { get; } = new StringBuilder();
        public string Data { get; }
        public string Url { get; }

        public BackendProcess(string data)
        {
            Data = data;
            var port = Processes.FreePort();
            Url = $"http://127.0.0.1:{port}/";
            _process = Processes.Start("Backend.dll", new Dictionary<string, string>(), Log, "--port", port.ToString(), "--data", data);
            if (!Processes.WaitFor(Log, "[Backend] Serving", 60))
                throw new InvalidOperationException("The backend stand-in did not start: " + Log);
        }

        public void Dispose()
        {
            _process.Kill(true);
            _process.WaitForExit();
            _process.Dispose();
        }
    }
}
