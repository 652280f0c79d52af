// Part of the local stand-in for the PlayFab backend, written from this program's callers. There are no
// PlayFab servers here: accounts, user data, title data and entity files live as JSON files and plain files
// in the folder named by the environment variable PLAYFAB_STANDIN_DATA (default: "playfab-standin" under
// Application.persistentDataPath). Each call is answered through its callbacks on the main thread in the
// player loop, never synchronously, as the real SDK answers from its update loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine;

namespace PlayFab.Internal
{
    public static class LocalBackend
    {
        public const string DataFolderVariable = "PLAYFAB_STANDIN_DATA";

        private static readonly object Gate = new object();
        private static string _sessionPlayFabId;
        private static string _sessionTicket;

        public static string DataFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable(DataFolderVariable);
                return string.IsNullOrWhiteSpace(folder)
                    ? Path.Combine(Application.persistentDataPath, "playfab-standin")
                    : folder;
            }
        }

        public static string TitleDataPath => Path.Combine(DataFolder, "titledata.json");

        // Runs the request against the local store now and hands its outcome to the callbacks on a later
        // main-thread turn of the player loop.
        internal static void Answer<T>(string api, Func<T> work, Action<T> resultCallback,
            Action<PlayFabError> errorCallback, object customData)
        {
            T result = default;
            PlayFabError error = null;
            try
            {
                lock (Gate)
                    result = work();
            }
            catch (Fault fault)
            {
                error = fault.Error;
            }
            catch (Exception e)
            {
                error = new PlayFabError { Error = PlayFabErrorCode.UnknownError, ErrorMessage = e.Message, HttpCode = 500, HttpStatus = "InternalServerError" };
            }

            if (error != null)
            {
                error.ApiEndpoint = api;
                error.CustomData = customData;
            }

            Post(() =>
            {
                if (error == null)
                    resultCallback?.Invoke(result);
                else if (errorCallback != null)
                    errorCallback(error);
                else
                    Debug.LogError(error.GenerateErrorReport());
            });
        }

        internal static void Post(Action action)
        {
            // If no main-thread context has been captured, the base SynchronizationContext queues
            // the action on the thread pool, so callbacks then run off the main thread, unlike in
            // the SDK.
            var context = PlayerLoopRunner.MainThreadContext ?? new SynchronizationContext();
            context.Post(_ => action(), null);
        }

        internal static Fault Error(PlayFabErrorCode code, string message, string field = null)
        {
            var error = new PlayFabError { Error = code, ErrorMessage = message, HttpCode = 400, HttpStatus = "BadRequest" };
            if (code == PlayFabErrorCode.NotAuthenticated)
            {
                error.HttpCode = 401;
                error.HttpStatus = "Unauthorized";
            }
            else if (code == PlayFabErrorCode.NotAuthorized)
            {
                error.HttpCode = 403;
                error.HttpStatus = "Forbidden";
            }
            if (field != null)
                error.ErrorDetails = new Dictionary<string, List<string>> { { field, new List<string> { message } } };
            return new Fault(error);
        }

        internal sealed class Fault : Exception
        {
            public readonly PlayFabError Error;
            public Fault(PlayFabError error) : base(error.ErrorMessage) => Error = error;
        }

        // --- session ---

        internal static AccountRecord SignedIn()
        {
            var account = _sessionPlayFabId == null ? null : Load(_sessionPlayFabId);
            if (account == null)
                throw Error(PlayFabErrorCode.NotAuthenticated, "This API method requires a logged-in player.");
            return account;
        }

        internal static string StartSession(AccountRecord account)
        {
            _sessionPlayFabId = account.PlayFabId;
            _sessionTicket = $"{account.PlayFabId}-{NewId(8)}";
            account.SessionTicket = _sessionTicket;
            return _sessionTicket;
        }

        // --- accounts ---

        private static string AccountsFolder => Path.Combine(DataFolder, "accounts");

        internal static AccountRecord Load(string playFabId)
        {
            if (string.IsNullOrEmpty(playFabId) || playFabId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return null;
            var path = Path.Combine(AccountsFolder, playFabId + ".json");
            return File.Exists(path) ? ReadJson<AccountRecord>(path) : null;
        }

        internal static List<AccountRecord> LoadAll()
        {
            if (!Directory.Exists(AccountsFolder))
                return new List<AccountRecord>();
            return Directory.GetFiles(AccountsFolder, "*.json").Select(ReadJson<AccountRecord>)
                .Where(a => a != null).ToList();
        }

        internal static void Save(AccountRecord account) =>
            WriteJson(Path.Combine(AccountsFolder, account.PlayFabId + ".json"), account);

        internal static AccountRecord Create()
        {
            var account = new AccountRecord { PlayFabId = NewId(8), EntityId = NewId(8), Created = DateTime.UtcNow };
            Save(account);
            return account;
        }

        internal static void SetPassword(AccountRecord account, string password)
        {
            var salt = RandomNumberGenerator.GetBytes(16);
            account.PasswordSalt = Convert.ToBase64String(salt);
            account.PasswordHash = Hash(salt, password);
        }

        internal static bool PasswordMatches(AccountRecord account, string password)
        {
            if (account.PasswordSalt == null || account.PasswordHash == null || password == null)
                return false;
            var expected = Convert.FromBase64String(account.PasswordHash);
            var actual = Convert.FromBase64String(Hash(Convert.FromBase64String(account.PasswordSalt), password));
            return CryptographicOperations.FixedTimeEquals(expected, actual);
        }

        private static string Hash(byte[] salt, string password)
        {
            var bytes = salt.Concat(Encoding.UTF8.GetBytes(password)).ToArray();
            return Convert.ToBase64String(SHA256.HashData(bytes));
        }

        private static string NewId(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes));

        // --- title data, recovery requests, entity files ---

        internal static Dictionary<string, string> TitleData() =>
            File.Exists(TitleDataPath) ? ReadJson<Dictionary<string, string>>(TitleDataPath) : null;

        internal static void RecordRecoveryRequest(object entry)
        {
            var path = Path.Combine(DataFolder, "recovery-emails.json");
            var list = File.Exists(path) ? ReadJson<List<object>>(path) ?? new List<object>() : new List<object>();
            list.Add(entry);
            WriteJson(path, list);
        }

        internal static string FilePath(AccountRecord account, string fileName) =>
            Path.Combine(DataFolder, "files", account.EntityId, fileName);

        internal static string UploadPath(AccountRecord account, string fileName) =>
            Path.Combine(DataFolder, "uploads", account.EntityId, fileName);

        internal static string FileUrl(string path) => new Uri(Path.GetFullPath(path)).AbsoluteUri;

        // --- JSON ---

        private static T ReadJson<T>(string path) => JsonConvert.DeserializeObject<T>(File.ReadAllText(path));

        private static void WriteJson(string path, object value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var temp = path + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(value, Formatting.Indented));
            File.Move(temp, path, true);
        }
    }
}
