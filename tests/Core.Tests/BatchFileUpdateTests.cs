/*
 * Each test gets its own temp folder and a local HTTP server that plays both the file API at
 * "/file" and the download host for the files in _files. Update runs
 * JsonBatchFileUpdater.UpdateFiles to completion on the player loop. Every "/file" request body is
 * kept in _asked, so a test can read which timestamps the updater sent on each call. Tests change
 * _files between two updates to turn later downloads into 404s or new content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Core.Api.Files.Download;
using Core.Common;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Core.Tests
{
    // JSON files are updated in one batch: the file API says which remote files changed since the
    // local timestamps and where to fetch them; each is saved (encrypted or plain) and its
    // timestamp kept, and a failed download leaves the local copy and its timestamp alone.
    [Collection(PlayerLoop.Name)]
    public class BatchFileUpdateTests : IDisposable
    {
        private readonly LocalServer _server;
        private readonly string _url;
        /// <summary>
        /// The trailing slash matters because paths are built by plain concatenation, as in _dir +
        /// "a.json".
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "tests-batch-" + Path.GetRandomFileName()) + "/";
        /// <summary>
        /// Holds each "/file" request body in arrival order; index 0 is the first Update call,
        /// index 1 the second.
        /// </summary>
        private readonly List<JObject> _asked = new List<JObject>();
        /// <summary>
        /// Keys are URL paths with a leading slash, matching Request.Url.AbsolutePath of a
        /// download.
        /// </summary>
        private readonly Dictionary<string, string> _files = new Dictionary<string, string>
        {
            ["/a.json"] = "{\"Items\":[1]}",
            ["/b.json"] = "{\"Items\":[2]}",
        };

        public BatchFileUpdateTests()
        {
            // Set before the main thread context and the server are created, so the data folder
            // sits inside this test's temp folder.
            Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", _dir + "data");
            PlayerLoopRunner.InstallMainThreadContext();
            _server = new LocalServer(Answer);
            _url = _server.Url;
        }

        public void Dispose() => _server.Dispose();

        // The file API answers with a download link and time for each known file; files it does
        // not know come back empty.
        private void Answer(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath;
            string body = null;
            if (path == "/file")
            {
                var asked = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
                lock (_asked)
                    _asked.Add(asked);
                var batch = new JObject();
                foreach (var entry in asked["data"])
                {
                    var remote = (string)entry["remotePath"];
                    // "gone.json" comes back with a null link and time; the first test expects no
                    // local file for it and a batch that still succeeds.
                    batch[remote] = remote == "gone.json"
                        ? new JObject { ["Url"] = null, ["LastModified"] = null }
                        : new JObject { ["Url"] = _url + remote, ["LastModified"] = "t-" + remote };
                }
                body = new JObject { ["Batch"] = batch }.ToString();
            }
            else
            {
                // A path missing from _files leaves body null, which becomes a 404 below.
                _files.TryGetValue(path, out body);
            }

            LocalServer.Reply(context, body == null ? 404 : 200, Encoding.UTF8.GetBytes(body ?? "not found"));
        }

        private JsonFileUpdateConfig Config(string name) => JsonFileUpdateConfig.ForGs(name, _dir);

        private Res Update(params JsonFileUpdateConfig[] configs) => PlayerLoop.Await(JsonBatchFileUpdater.UpdateFiles(
            new ApiAccess(_url, "key", "ticket"), new List<JsonFileUpdateConfig>(configs), null, CancellationToken.None));

        /// <summary>
        /// Reads the lastModifiedOnLocal that request number call sent for one remote file.
        /// </summary>
        private string Asked(int call, string remote) =>
            (string)_asked[call]["data"].First(e => (string)e["remotePath"] == remote)["lastModifiedOnLocal"];

        [Fact]
        public void ChangedFilesAreSavedAndLaterAskedForWithTheirTimestamps()
        {
            var plain = Config("b.json").SetEncryption(false);
            Assert.True(Update(Config("a.json"), plain, Config("gone.json")).IsOk());

            // A file never fetched before is asked for with an empty timestamp.
            Assert.Equal("", Asked(0, "a.json"));
            Assert.Equal("{\"Items\":[1]}", File.ReadAllBytes(_dir + "a.json").DecryptStringFromBytes_Des().Unwrap());
            Assert.Equal("{\"Items\":[2]}", File.ReadAllText(_dir + "b.json"));
            Assert.False(File.Exists(_dir + "gone.json"));
            Assert.Equal("t-a.json", PlayerPrefs.GetString(LocalFileProcessor.GetUpdateTimestampPlayerPrefsKey("a.json")));

            // A frozen file already on disk is not asked for again.
            var frozen = Config("a.json");
            frozen.SetFrozen(true);
            Assert.True(Update(frozen, plain).IsOk());
            // Only b.json is in the second request; the frozen a.json already exists on disk from
            // the first update.
            Assert.Single(_asked[1]["data"]);
            Assert.Equal("t-b.json", Asked(1, "b.json"));
        }

        [Fact]
        public void MissingFileFailsTheBatchAndKeepsTheLocalCopy()
        {
            Assert.True(Update(Config("a.json"), Config("b.json")).IsOk());
            _files.Remove("/b.json");
            _files["/a.json"] = "{\"Items\":[3]}";
            File.WriteAllText(_dir + "b.json", "kept");
            PlayerPrefs.SetString(LocalFileProcessor.GetUpdateTimestampPlayerPrefsKey("b.json"), "old");

            // The 404 for b.json makes the whole batch an error, yet a.json is still saved with
            // its new content, as checked next.
            Assert.True(Update(Config("a.json"), Config("b.json")).IsErr());

            Assert.Equal("{\"Items\":[3]}", File.ReadAllBytes(_dir + "a.json").DecryptStringFromBytes_Des().Unwrap());
            Assert.Equal("kept", File.ReadAllText(_dir + "b.json"));
            Assert.Equal("old", PlayerPrefs.GetString(LocalFileProcessor.GetUpdateTimestampPlayerPrefsKey("b.json")));
        }
    }
}
