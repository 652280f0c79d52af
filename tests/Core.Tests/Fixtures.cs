using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.PF;
using Core.PF.TitleData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.Internal;
using UnityEngine;
using Xunit;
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

    // The test's own content in the backend stand-in's data folder (a DesktopStart prepare step), and what
    // a test reads of the program's objects.
    public static class Content
    {
        // A title data value beside the shipped ones, as the PlayFab stand-in keeps them: a string each.
        public static void SetTitleData(string data, string name, string value)
        {
            var file = Path.Combine(data, "titledata.json");
            var titleData = JObject.Parse(File.ReadAllText(file));
            titleData[name] = value;
            File.WriteAllText(file, titleData.ToString());
        }

        // Adds a book of the test's own to the title data's S3Config_V2 and puts its file in the storage.
        public static void AddBook(string data, string name, string path, string json)
        {
            var titleDataPath = Path.Combine(data, "titledata.json");
            var titleData = JsonNode.Parse(File.ReadAllText(titleDataPath)).AsObject();
            var s3Config = JsonNode.Parse((string)titleData["S3Config_V2"]).AsObject();
            s3Config["Books"]["Files"][name] = path;
            titleData["S3Config_V2"] = s3Config.ToJsonString();
            File.WriteAllText(titleDataPath, titleData.ToJsonString());
            // A book without content (null) is a folder of files the test puts there itself.
            if (json == null) Directory.CreateDirectory(Path.Combine(data, "storage", path));
            else Store(data, path.Replace("LangTag", "en"), json);
        }

        // A file that the backend serves from its storage.
        public static void Store(string data, string path, string text)
        {
            var file = Path.Combine(data, "storage", path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        // A check-up (a finding) of the books, as the runtime data makes it.
        public static CheckUpRef CheckUp(int id, string name, string details = null) =>
            new CheckUpRef(id, name, Opt<string>.None(), Opt<CheckUpStateRef>.None(), false, false,
                Opt<MediaFileRef>.None(), new List<string>(), details == null ? Opt<string>.None() : Opt<string>.Some(details),
                Opt<string>.None(), Opt<string>.None(), Opt<UnitDataReference>.None(), Opt<UnitData>.None());

        // A case of the selector at location 1 ("location"), development status 1 and scenario type 1 ("type").
        public static ScenarioSelectorData Case(string raw, string location, int type) => ScenarioSelectorData.From(
            JsonConvert.DeserializeObject<ScenarioSelectorDataRaw>(raw),
            JsonConvert.DeserializeObject<List<DevelopmentStatus>>(@"[{""id"":1,""status"":1}]"),
            JsonConvert.DeserializeObject<List<Location>>($@"[{{""id"":1,""location"":""{location}""}}]"),
            new List<ScenarioType> { new ScenarioType { Id = 1, Type = type } }, new List<ScenarioFilter>());

        public static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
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
            Url = $"http://127.0.0.1:{Processes.FreePort()}/";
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

        // The host (the start as a process) with the given settings and arguments, run until its log shows each
        // line in turn: its log.
        public static string RunHost(IDictionary<string, string> environment, string[] until, params string[] args)
        {
            var log = new StringBuilder();
            var host = Start("Host.dll", environment, log, args);
            try
            {
                foreach (var line in until)
                    Assert.True(WaitFor(log, line, 120), log.ToString());
                return log.ToString();
            }
            finally
            {
                host.Kill(true);
            }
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
