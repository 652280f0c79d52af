/*
 * Each test runs a LocalServer whose handler records the method, path and function key of every
 * call, then answers with the status and body the test chose. Application.absoluteURL is pointed
 * at that server, so a new ActivationService built on WebApiAccessProvider takes its address, key
 * and ticket from there. Dispose restores the previous URL and disposes the service and the
 * server.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Core.License;
using Core.Signals;
using Platform.Web;
using UnityEngine;
using Xunit;

namespace Core.Tests
{
    // The licence check asks the server named by the app's settings; nothing is granted without its approval.
    [Collection(PlayerLoop.Name)]
    public class LicenceTests : IDisposable
    {
        private readonly LocalServer _server;
        private readonly ConcurrentQueue<string> _calls = new ConcurrentQueue<string>();
        private readonly string _previousUrl = Application.absoluteURL;
        /// <summary>
        /// _status and _body are read on the server's thread for each request, so Start sets them
        /// before creating the service.
        /// </summary>
        private int _status;
        private string _body = "";
        private ActivationService _service;

        public LicenceTests()
        {
            PlayerLoopRunner.InstallMainThreadContext();
            _server = new LocalServer(context =>
            {
                _calls.Enqueue($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} {context.Request.Headers["x-functions-key"]}");
                LocalServer.Reply(context, _status, Encoding.UTF8.GetBytes(_body));
            });
            // The backend's address, key and session ticket as the app's settings carry them.
            Application.absoluteURL = $"http://localhost/?api={Uri.EscapeDataString(_server.Url + "licence")}&key=k1&ticket=t1";
        }

        public void Dispose()
        {
            _service?.Dispose();
            _server.Dispose();
            Application.absoluteURL = _previousUrl;
        }

        private ActivationService Start(int status, string body)
        {
            _status = status;
            _body = body;
            return _service = new ActivationService(new WebApiAccessProvider());
        }

        [Fact]
        public void RefusingServerGrantsNoPacks()
        {
            var service = Start(403, "{\"error\":\"forbidden\"}");
            IReadOnlyCollection<object> update = null;
            service.OnAvailableCallarixPacksUpdate += packs => update = packs;

            // Dispatching ApplicationInitializedSignal is what sets the pack request going;
            // exactly one POST to licence/packs carrying key k1 is expected.
            Supyrb.Signals.Get<ApplicationInitializedSignal>().Dispatch();

            Assert.True(PlayerLoop.RunUntil(() => update != null));
            // A refusal still raises the update, with an empty collection, and leaves Key null.
            Assert.Empty(update);
            Assert.Empty(service.AvailableCallarixPacks);
            Assert.Null(service.Key);
            Assert.Equal(new[] { "POST /licence/packs k1" }, _calls.ToArray());
        }

        [Fact]
        public void ActivationTheServerDoesNotApproveFailsAndGrantsNothing()
        {
            // A 200 reply whose Output.Success is false must still come back as an error carrying
            // Output.Message.
            var service = Start(200, "{\"Output\":{\"Success\":false,\"Message\":\"Unknown key\"}}");

            var res = PlayerLoop.Await(service.Activate("not-a-key"));

            Assert.True(res.IsErr(out var error));
            Assert.Equal("Unknown key", error.Message);
            Assert.Empty(service.AvailableCallarixPacks);
            Assert.Equal(new[] { "POST /licence/activate k1" }, _calls.ToArray());
        }
    }
}
