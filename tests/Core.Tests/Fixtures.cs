using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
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
}
