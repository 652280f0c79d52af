/*
 * Tests of how run statistics move from a guest to a signed-in account. Reports are added through
 * the statistics manager while signed in as the account or as a guest. The merge or move is then
 * started, and both copies are read back: the encrypted local file, decrypted with DES, and the
 * server's title player file, downloaded through its metadata. Polls tolerate files that are still
 * being written, and short wall-clock waits let uploads finish.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Core.Common;
using Core.PF;
using Core.Statistics;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Xunit;

namespace Core.Tests
{
    // Run statistics are kept encrypted per user and as a title player file; when a guest signs in,
    // the guest's runs are merged into the account's (or moved there when the account has none).
    [Collection(PlayerLoop.Name)]
    public class StatisticsTests : IDisposable
    {
        /// <summary>
        /// Three launches on consecutive days; T2 is reported both by the account and by the guest,
        /// to check that it is merged once.
        /// </summary>
        private static readonly DateTime T1 = new DateTime(2024, 3, 1, 9, 0, 0);
        private static readonly DateTime T2 = new DateTime(2024, 3, 2, 10, 0, 0);
        private static readonly DateTime T3 = new DateTime(2024, 3, 3, 11, 0, 0);

        private readonly Language _language;
        private readonly PlayfabService _playfab;
        private readonly StatisticsManager _statistics;

        public StatisticsTests()
        {
            var container = LocalSession.Container("stats");
            container.Bind<StatisticsManager>().AsSingle();
            _language = container.Resolve<Language>();
            // Statistics folders are per language, so a current language is needed before any path
            // is built.
            _language.SetLanguagesData(@"[{""LanguageCode"":""en""}]");
            _playfab = container.Resolve<PlayfabService>();
            _statistics = container.Resolve<StatisticsManager>();
            // The bootstrap leaves the session as a guest, which every test starts from.
            PlayerLoop.Await(_playfab.BootstrapAsync());
            Assert.True(_playfab.AuthData.IsAnonymous);
        }

        public void Dispose() => _playfab.Dispose();

        // Frames pass while the user reads the merge prompt (the sign-in's own sync settles).
        private static void Wait(double seconds)
        {
            // Wall-clock time, not frames; the result of RunUntil is ignored because only the
            // delay matters.
            var clock = Stopwatch.StartNew();
            PlayerLoop.RunUntil(() => clock.Elapsed.TotalSeconds > seconds);
        }

        private void Report(string id, DateTime launch, bool course = false) =>
            PlayerLoop.Await(_statistics.AddReport(id, new[] { "1" }, new StatisticsData.Item(launch), course));

        private StatisticsData Local(string userId)
        {
            // The folder for this language and user, plus the encrypted file name. The bytes are
            // decrypted to JSON and then deserialized.
            var path = DirectoryPath.GetStatisticsFolder(_language.CurrentLanguage, userId) + StatisticsManager.StatisticsEncryptedFilename;
            return JsonConvert.DeserializeObject<StatisticsData>(File.ReadAllBytes(path).DecryptStringFromBytes_Des().Unwrap());
        }

        private StatisticsData Server()
        {
            // The server copy must exist, found through its metadata, and its content is
            // downloaded from the URL it gives.
            Assert.True(PlayerLoop.Await(_playfab.GetTitlePlayerFileMeta(StatisticsManager.StatisticsFilename)).IsOk(out var meta));
            Assert.True(meta.IsSome(out var file));
            Assert.True(PlayerLoop.Await(_playfab.GetTitlePlayerFileContent(file.DownloadUrl)).IsOk(out var json));
            return JsonConvert.DeserializeObject<StatisticsData>(json);
        }

        // The file may be mid-write while polled.
        private static bool Settled(Func<bool> done)
        {
            try
            {
                // Any exception, such as a read of a half-written file, counts as not done yet.
                return done();
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Each run of one id as "date startTime" in stored order, for example "01/03/2024
        /// 09:00:00" for T1.
        /// </summary>
        private static string[] Starts(StatisticsData data, string id) =>
            data.scenarios.Single(t => t.id == id).items.Select(i => i.date + " " + i.startTime).ToArray();

        [Fact]
        public void GuestRunsAreMergedIntoTheSignedInAccountOnceEach()
        {
            Assert.True(PlayerLoop.Await(_playfab.Register("trainee", "trainee@example.org", "secret1", "secret1")).IsOk());
            // Kept so that the account's folder can be read after logging out and back in.
            var userId = _playfab.AuthData.PlayFabId;
            Report("s1", T1);
            Report("s1", T2);

            Assert.True(PlayerLoop.Await(_playfab.Logout()).IsOk());
            Assert.True(_playfab.AuthData.IsAnonymous);
            Report("s1", T2);
            Report("s1", T3);
            // The guest now has T2 and T3 for s1 plus the course c1, while the account holds T1
            // and T2.
            Report("c1", T3, course: true);
            Assert.True(StatisticsResolver.DoesAnonDataExist(_language));

            Assert.True(PlayerLoop.Await(_playfab.Login("trainee", "secret1")).IsOk());
            Wait(1);
            StatisticsResolver.MergeAfterLogin(_playfab, _language, userId).Forget();
            // The merge is done locally once the guest's course appears in the account's file; the
            // wait after it lets the upload reach the server.
            Assert.True(PlayerLoop.RunUntil(() => Settled(() => Local(userId).courses.Count == 1)));
            Wait(1);

            foreach (var merged in new[] { Local(userId), Server() })
            {
                // Newest first, with the shared T2 kept once: T3, T2, T1.
                Assert.Equal(new[] { "03/03/2024 11:00:00", "02/03/2024 10:00:00", "01/03/2024 09:00:00" }, Starts(merged, "s1"));
                Assert.Equal("c1", merged.courses.Single().id);
                // The first item's report name is built from the id and the newest launch, 11:00
                // on 3 March.
                Assert.Equal("s1_03-03-2024_11-00-00.html", merged.scenarios[0].items[0].pdfName);
            }
        }

        [Fact]
        public void NewAccountWithoutStatisticsTakesTheGuestFileOver()
        {
            Report("s1", T1);
            var guestFile = DirectoryPath.GetStatisticsFolder(_language.CurrentLanguage) + StatisticsManager.StatisticsEncryptedFilename;

            Assert.True(PlayerLoop.Await(_playfab.Register("newcomer", "newcomer@example.org", "secret1", "secret1")).IsOk());
            var userId = _playfab.AuthData.PlayFabId;
            StatisticsResolver.MoveAfterRegistration(_playfab, _language, userId).Forget();
            // The move is finished when the guest's file is gone.
            Assert.True(PlayerLoop.RunUntil(() => !File.Exists(guestFile)));
            Wait(1);

            Assert.False(StatisticsResolver.DoesAnonDataExist(_language));
            Assert.Equal(new[] { "01/03/2024 09:00:00" }, Starts(Local(userId), "s1"));
            Assert.Equal(new[] { "01/03/2024 09:00:00" }, Starts(Server(), "s1"));
        }
    }
}
