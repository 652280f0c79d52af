/*
 * Checks which load source a DbSourceLoader settles on and what it loads there, once the config's
 * Source leaves Undefined. Embedded JSON books written under StreamingAssets fill the gender list
 * and interface texts. A broken book raises NotAutonomousSignal and leaves the source Undefined. A
 * failing server load falls back to the cache, and a later connection signal reloads from the
 * server. Every test shares the Config and Language fields, drives the loader with
 * PlayerLoop.RunUntil and leaves it for Dispose to release.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Core.Books;
using Core.Books.V2.Source;
using Core.Common;
using Core.PF.TitleData;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Core.Tests
{
    // The reference books (V2 database) load at start from the source the title data names, with
    // the books shipped in the build as the embedded source.
    [Collection(PlayerLoop.Name)]
    public class BookDatabaseLoadingTests : IDisposable
    {
        private sealed class Config : IS3ConfigProvider
        {
            /// <summary>
            /// Names the gender and interface book files that the embedded repository reads.
            /// </summary>
            public S3Config S3Config { get; } = JsonConvert.DeserializeObject<S3Config>(
                @"{""Books"":{""Files"":{""Gender"":""LangTag/gender.json"",""Interface"":""LangTag/interface.json""}}}");
            /// <summary>
            /// Starts Undefined. Tests set it before or after building the loader, and the first
            /// test shows the loader still acts when it is set later.
            /// </summary>
            public LoadSource Source { get; set; } = LoadSource.Undefined;
        }

        private sealed class Access : IApiAccessProvider
        {
            public bool Ready => true;
            public bool LoggedIn => true;
            public Opt<ApiAccess> GetApiAccess() => Opt<ApiAccess>.None();
        }

        // A server that can be down; the cache always answers.
        private sealed class Repository : IDbSourceLoaderRepository
        {
            public bool ServerUp;
            public readonly List<LoadSource> Loads = new List<LoadSource>();

            public UniTask<Res> Load(LoadSource loadSource, DbSourceLoaderData data, CancellationToken cancellationToken)
            {
                Loads.Add(loadSource);
                // Only server loads can fail, and only while ServerUp is false. Every call is
                // recorded in Loads whatever its result.
                return UniTask.FromResult(loadSource == LoadSource.Server && !ServerUp ? Res.Err("server down") : Res.Ok());
            }
        }

        /// <summary>
        /// The random name gives each test instance its own root, so shipped books don't leak
        /// between tests.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "tests-books-" + Path.GetRandomFileName());
        private readonly Config _config = new Config();
        private readonly Language _language = new Language();
        private DbSourceLoader _loader;

        public BookDatabaseLoadingTests()
        {
            // Points the data root at the temp directory, so Application.streamingAssetsPath
            // resolves under it.
            Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", _root);
            Directory.CreateDirectory(Path.Combine(_root, "StreamingAssets"));
            PlayerLoopRunner.InstallMainThreadContext();
            _language.SetLanguagesData(@"[{""LanguageCode"":""en""}]");
        }

        /// <summary>
        /// The null check covers a test that fails before it assigns the loader.
        /// </summary>
        public void Dispose() => _loader?.Dispose();

        private void ShipBook(string name, string json)
        {
            // The en folder matches the one language code given to _language in the constructor.
            var path = Path.Combine(Application.streamingAssetsPath, "Embedded", "DB", "en", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, json);
        }

        [Fact]
        public void EmbeddedBooksFillTheDatabaseAndTheInterfaceTexts()
        {
            ShipBook("gender.json", @"{""Items"":[{""id"":1,""value"":0,""name"":""Male""},{""id"":2,""value"":1,""name"":""Female""}]}");
            ShipBook("interface.json", @"{""Items"":[{""id"":131,""name"":""Not done""}]}");
            _loader = new DbSourceLoader(new Access(), _config, _language, new EmbeddedDbSourceLoaderRepository(_config, _language));
            var updates = 0;
            _loader.OnUpdate += () => updates++;

            _config.Source = LoadSource.Cache;
            Assert.True(PlayerLoop.RunUntil(() => _loader.Source != LoadSource.Undefined));

            Assert.Equal(LoadSource.Cache, _loader.Source);
            // One successful load from the cache raises OnUpdate exactly once.
            Assert.Equal(1, updates);
            Assert.Equal(new[] { "Male", "Female" }, _loader.Data.GenderList.ConvertAll(g => g.Name));
            Assert.Equal("Not done", TextData.Get(131));
        }

        [Fact]
        public void DamagedEmbeddedBookLeavesTheAppNotStandAlone()
        {
            // The JSON is cut off, so this book can't be parsed.
            ShipBook("gender.json", @"{""Items"":[{""id"":1,");
            ShipBook("interface.json", @"{""Items"":[]}");
            var notStandAlone = 0;
            Action onNotStandAlone = () => notStandAlone++;
            Supyrb.Signals.Get<NotAutonomousSignal>().AddListener(onNotStandAlone);
            try
            {
                _config.Source = LoadSource.Cache;
                _loader = new DbSourceLoader(new Access(), _config, _language, new EmbeddedDbSourceLoaderRepository(_config, _language));
                Assert.True(PlayerLoop.RunUntil(() => notStandAlone > 0));
                // After the failed load the loader never reports a source.
                Assert.Equal(LoadSource.Undefined, _loader.Source);
            }
            finally
            {
                // Signals are looked up globally, so the listener must come off before other tests
                // dispatch.
                Supyrb.Signals.Get<NotAutonomousSignal>().RemoveListener(onNotStandAlone);
            }
        }

        [Fact]
        public void ServerDownFallsBackToCacheAndReloadsWhenConnected()
        {
            var repository = new Repository();
            _config.Source = LoadSource.Server;
            _loader = new DbSourceLoader(new Access(), _config, _language, repository);
            Assert.True(PlayerLoop.RunUntil(() => _loader.Source != LoadSource.Undefined));
            Assert.Equal(LoadSource.Cache, _loader.Source);
            // Trace: the server is down, so Load(Server) returns an error, then Load(Cache)
            // succeeds, giving two entries in this order.
            Assert.Equal(new[] { LoadSource.Server, LoadSource.Cache }, repository.Loads);

            repository.ServerUp = true;
            Supyrb.Signals.Get<ConnectionSignal>().Dispatch(true);
            Assert.True(PlayerLoop.RunUntil(() => _loader.Source == LoadSource.Server));
            // A second connection signal arrives while the source is already Server. After three
            // frames the count stays 3: the failed server load, the cache load and one server
            // reload.
            Supyrb.Signals.Get<ConnectionSignal>().Dispatch(true);
            PlayerLoopRunner.RunFrames(3);
            Assert.Equal(3, repository.Loads.Count);
        }
    }
}
