/*
 * Each test gets its own temporary folder and reads through LocalFileProcessor.ReadLocalJsonAsync,
 * with a GS config for "books/<name>" rooted there. SetEncryption picks the form the file is
 * expected to have on disk. Read blocks on the player loop and returns the Res.
 */
using System.IO;
using System.Threading;
using Core.Api.Files.Download;
using Core.Common;
using UnityEngine;
using Xunit;

namespace Core.Tests
{
    // Downloaded JSON files are kept on disk encrypted or plain as their config says; a copy
    // found in the other form is still read and rewritten in the configured one.
    [Collection(PlayerLoop.Name)]
    public class LocalJsonFileTests
    {
        private const string Json = "{\"Items\":[{\"id\":1,\"name\":\"x\"}]}";
        /// <summary>
        /// The trailing slash lets the tests build file paths by plain string concatenation.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "tests-localjson-" + Path.GetRandomFileName()) + "/";

        public LocalJsonFileTests()
        {
            Directory.CreateDirectory(_dir);
            PlayerLoopRunner.InstallMainThreadContext();
        }

        private Res<string> Read(string fileName, bool encrypted) =>
            PlayerLoop.Await(LocalFileProcessor.ReadLocalJsonAsync(
                JsonFileUpdateConfig.ForGs("books/" + fileName, _dir).SetEncryption(encrypted), CancellationToken.None));

        [Fact]
        public void CopyInTheOtherFormIsReadAndRewrittenAsConfigured()
        {
            File.WriteAllText(_dir + "plain.json", Json);
            Assert.Equal(Json, Read("plain.json", encrypted: true).Unwrap());
            // After an encrypted read of a plain copy, the bytes on disk no longer match the text
            // but decrypt back to it; the next read with encryption off turns the file plain
            // again.
            var stored = File.ReadAllBytes(_dir + "plain.json");
            Assert.NotEqual(Json, System.Text.Encoding.UTF8.GetString(stored));
            Assert.Equal(Json, stored.DecryptStringFromBytes_Des().Unwrap());

            Assert.Equal(Json, Read("plain.json", encrypted: false).Unwrap());
            Assert.Equal(Json, File.ReadAllText(_dir + "plain.json"));
        }

        [Fact]
        public void DamagedOrMissingCopyFailsAndIsLeftAlone()
        {
            File.WriteAllText(_dir + "bad.json", "{\"Items\":[");

            // Truncated JSON fails in both modes, and the file keeps its content, so a failed read
            // does not overwrite it.
            Assert.True(Read("bad.json", encrypted: true).IsErr());
            Assert.True(Read("bad.json", encrypted: false).IsErr());
            Assert.Equal("{\"Items\":[", File.ReadAllText(_dir + "bad.json"));
            Assert.True(Read("missing.json", encrypted: true).IsErr());
        }
    }
}
