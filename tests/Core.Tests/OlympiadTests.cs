/*
 * These tests check the olympiad against a local backend. The constructor writes title data
 * holding one olympiad that starts three seconds from now and lasts two seconds. It also resolves
 * the PlayFab service, the title data and a time checker from a local session container, and
 * subscribes Record to the olympiad state signal; Dispose undoes all three. Each test first runs
 * the bootstrap through the player loop until it is no longer pending. It then wires an
 * OlympiadEvents to a state manager, a sync service or both, and fires one event. Recorded states
 * carry server-corrected time, so they can be compared with the olympiad's start and end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Core.Common;
using Core.Olympiad;
using Core.PF;
using Core.PF.TitleData;
using Core.PF.Util;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Internal;
using Xunit;

namespace Core.Tests
{
    // An olympiad from the title data runs on server-corrected time: standby until its start,
    // started until its end, then ended.
    [Collection(PlayerLoop.Name)]
    public class OlympiadTests : IDisposable
    {
        /// <summary>
        /// Each state the signal reports, in arrival order, paired with the corrected time at which
        /// Record saw it.
        /// </summary>
        private readonly List<(OlympiadStateChangedSignal.Status Status, DateTime At)> _states = new();
        private readonly PlayfabService _playfab;
        private readonly PlayfabTitleData _titleData;
        /// <summary>
        /// Lives on its own GameObject, which Dispose destroys.
        /// </summary>
        private readonly TimeChecker _timeChecker;

        public OlympiadTests()
        {
            var container = LocalSession.Container("olympiad");
            // File.WriteAllText does not create directories, so the data folder must exist before
            // the title data file is written.
            Directory.CreateDirectory(LocalBackend.DataFolder);

            // Olympiad times are written year-day-month in UTC, to the second.
            var start = DateTime.UtcNow.AddSeconds(3);
            // The three-second lead gives the bootstrap and time correction room to finish, so
            // Standby can be seen before Running. The end then falls two seconds after the start,
            // and the seconds-only format drops the fractions of both.
            File.WriteAllText(LocalBackend.TitleDataPath, JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                ["Language_V3"] = @"[{""LanguageCode"":""en""}]",
                ["S3Config_V2"] = @"{""Books"":{""Files"":{},""Sources"":{""main"":""""},""DefaultSource"":""main""},
                    ""Addressables"":{""Catalogs"":[],""Versions"":[{""Name"":""any"",""Match"":"".*"",""DefaultSource"":""main"",""Sources"":{""main"":""""}}]}}",
                ["Api"] = @"{""Endpoint"":""http://127.0.0.1:9/""}",
                ["Olympiads"] = JsonConvert.SerializeObject(new[]
                {
                    new { id = "o1", start = start.ToString("yyyy-dd-MM HH:mm:ss"), end = start.AddSeconds(2).ToString("yyyy-dd-MM HH:mm:ss"), cases = new[] { "s1" } }
                })
            }));

            _playfab = container.Resolve<PlayfabService>();
            _titleData = container.Resolve<PlayfabTitleData>();
            _timeChecker = container.InstantiateComponentOnNewGameObject<TimeChecker>();
            // xUnit builds a new instance for each test, so each test records into its own list;
            // Dispose removes the listener so later dispatches do not reach a finished instance.
            Supyrb.Signals.Get<OlympiadStateChangedSignal>().AddListener(Record);
        }

        public void Dispose()
        {
            Supyrb.Signals.Get<OlympiadStateChangedSignal>().RemoveListener(Record);
            UnityEngine.Object.Destroy(_timeChecker.gameObject);
            _playfab.Dispose();
        }

        /// <summary>
        /// Stamps with the corrected clock, not the machine clock, because the start and end checks
        /// below are made against that clock.
        /// </summary>
        private void Record(OlympiadStateChangedSignal.Status status) => _states.Add((status, _timeChecker.GetCorrectedTime()));

        [Fact]
        public void OlympiadStartsAndEndsOnCorrectedTime()
        {
            var bootstrap = _playfab.BootstrapAsync();
            // Waits for time correction as well as the bootstrap; otherwise Record could stamp
            // uncorrected times.
            Assert.True(PlayerLoop.RunUntil(() => bootstrap.Status != UniTaskStatus.Pending && _timeChecker.IsTimeCorrected));
            Assert.Equal(LoadSource.Net, _titleData.Source);
            var olympiad = Assert.Single(_titleData.Olympiads);
            var events = new OlympiadEvents();
            // Kept by no variable: the manager is reached only through the events and the time
            // checker it is given.
            new OlympiadStateManager(_timeChecker, events);

            events.InvokeStateManagerReset(olympiad);
            var clock = Stopwatch.StartNew();
            // Four states are expected, and the olympiad ends about five seconds after the
            // constructor ran, so eight seconds is ample. The wait is not asserted, so a short
            // sequence fails on the comparison below and shows which states did arrive.
            PlayerLoop.RunUntil(() => _states.Count >= 4 || clock.Elapsed.TotalSeconds > 8);

            Assert.Equal(new[]
            {
                OlympiadStateChangedSignal.Status.Pending, OlympiadStateChangedSignal.Status.Standby,
                OlympiadStateChangedSignal.Status.Running, OlympiadStateChangedSignal.Status.Ended
            }, _states.ConvertAll(s => s.Status));
            // Worked times: with construction at T, Standby comes before T+3s, Running between
            // T+3s and T+5s, and Ended at or after T+5s.
            Assert.True(_states[1].At < olympiad.Start);
            Assert.True(_states[2].At >= olympiad.Start && _states[2].At < olympiad.End);
            Assert.True(_states[3].At >= olympiad.End);
        }

        // A participant registered on this device is offered the olympiad's scenarios while it runs.
        [Fact]
        public void RunningOlympiadOffersItsScenarios()
        {
            var bootstrap = _playfab.BootstrapAsync();
            Assert.True(PlayerLoop.RunUntil(() => bootstrap.Status != UniTaskStatus.Pending && _timeChecker.IsTimeCorrected));
            var olympiad = Assert.Single(_titleData.Olympiads);
            // The participant must be stored locally before the sync service is built, so the
            // service finds them registered on this device.
            OlympiadDataSyncService.SetLocalData(OlympiadSystem.UserInfoKey,
                OlympiadUserInfo.GenerateNew("participant@example.org", olympiad.Id, olympiad.Organization, olympiad.Cases));
            var events = new OlympiadEvents();
            new OlympiadStateManager(_timeChecker, events);
            new OlympiadDataSyncService(_playfab, events);
            List<string> offered = null;
            var offeredAt = DateTime.MinValue;
            events.AvailableScenariosChanged += scenarios =>
            {
                // Empty lists are skipped, so only an offer that holds scenarios ends the wait
                // below.
                if (scenarios.Count == 0) return;
                offered = scenarios;
                offeredAt = _timeChecker.GetCorrectedTime();
            };

            events.InvokeStateManagerReset(olympiad);
            PlayerLoop.RunUntil(() => offered != null);
            events.InvokeStateManagerDisable();

            Assert.Equal(new[] { "s1" }, offered);
            // The offer must land inside the running window, not merely at some point.
            Assert.True(offeredAt >= olympiad.Start && offeredAt < olympiad.End);
        }

        // The email is changed on a device whose record is an older clean copy: the newer cloud record,
        // with the scenario played elsewhere, takes the new email and keeps its progress.
        [Fact]
        public void EmailChangeKeepsTheNewerCloudRecord()
        {
            var bootstrap = _playfab.BootstrapAsync();
            Assert.True(PlayerLoop.RunUntil(() => bootstrap.Status != UniTaskStatus.Pending));
            var olympiad = Assert.Single(_titleData.Olympiads);
            var older = OlympiadUserInfo.GenerateNew("participant@example.org", olympiad.Id, olympiad.Organization, olympiad.Cases);
            // The local record is the older clean copy; the cloud copy written below stands for
            // progress made on another device.
            older.Clean();
            OlympiadDataSyncService.SetLocalData(OlympiadSystem.UserInfoKey, older);
            // The JSON round trip yields a separate object, so marking s1 completed leaves the
            // local record untouched.
            var played = JsonConvert.DeserializeObject<OlympiadUserInfo>(JsonConvert.SerializeObject(older));
            played.ScenariosInfo["s1"].Completed = true;
            // Stores the played record under the same key the sync service reads.
            Assert.True(PlayerLoop.Await(PlayfabAdapter.A<UpdateUserDataRequest, UpdateUserDataResult>(new UpdateUserDataRequest
            {
                Data = new Dictionary<string, string> { [OlympiadSystem.UserInfoKey] = JsonConvert.SerializeObject(played) }
            }, PlayFabClientAPI.UpdateUserData)).IsOk());
            var events = new OlympiadEvents();
            new OlympiadDataSyncService(_playfab, events);
            OlympiadUserInfo changed = null;
            events.UserInfoChanged += info => changed = info;

            events.InvokeEmailChange("new@example.org");
            Assert.True(PlayerLoop.RunUntil(() => changed != null));

            Assert.Equal("new@example.org", changed.ParticipantEmail);
            // Progress survives: the result is the cloud record with the new email, not the local
            // record rewritten.
            Assert.True(changed.ScenariosInfo["s1"].Completed);
        }

        // The record that a sync stores in the cloud holds the participant's email: its owner reads it
        // back, another player reading the participant's user data gets nothing.
        [Fact]
        public void SyncedRecordIsNotReadableByOtherPlayers()
        {
            var bootstrap = _playfab.BootstrapAsync();
            Assert.True(PlayerLoop.RunUntil(() => bootstrap.Status != UniTaskStatus.Pending));
            var olympiad = Assert.Single(_titleData.Olympiads);
            OlympiadDataSyncService.SetLocalData(OlympiadSystem.UserInfoKey,
                OlympiadUserInfo.GenerateNew("participant@example.org", olympiad.Id, olympiad.Organization, olympiad.Cases));
            var events = new OlympiadEvents();
            new OlympiadDataSyncService(_playfab, events);
            OlympiadUserInfo synced = null;
            events.UserInfoChanged += info => synced = info;

            // The Started status is dispatched directly, with no state manager, to trigger a sync.
            Supyrb.Signals.Get<OlympiadStateChangedSignal>().Dispatch(OlympiadStateChangedSignal.Status.Started);
            Assert.True(PlayerLoop.RunUntil(() => synced != null));
            Assert.Equal("participant@example.org",
                PlayerLoop.Await(OlympiadDataSyncService.GetCloudData(OlympiadSystem.UserInfoKey)).ParticipantEmail);

            // The participant's id is read before logging in as another player.
            var participant = _playfab.AuthData.PlayFabId;
            Assert.True(PlayerLoop.Await(PlayfabAdapter.A<LoginWithCustomIDRequest, LoginResult>(
                new LoginWithCustomIDRequest { CustomId = "another-player", CreateAccount = true }, PlayFabClientAPI.LoginWithCustomID)).IsOk());
            Assert.True(PlayerLoop.Await(PlayfabAdapter.A<GetUserDataRequest, GetUserDataResult>(
                new GetUserDataRequest { PlayFabId = participant, Keys = new List<string> { OlympiadSystem.UserInfoKey } },
                PlayFabClientAPI.GetUserData)).IsOk(out var read));
            // The request succeeds but returns no entry, so the participant's record is not
            // visible to the other player.
            Assert.Empty(read.Data);
        }
    }
}
