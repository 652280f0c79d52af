// The backend stand-in's server, written from this program's callers: each function the program calls at
// "{Endpoint}{function}" answers in the form its caller parses, and the storage (the bucket that the "file",
// "upload", "add" and "tts" functions give addresses in) is the data folder's storage/ folder, served at
// /storage/. A function call needs the title data's functions key; all but ping and the licence functions
// need the session ticket of an account in the PlayFab stand-in's data. The licence functions always refuse.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Backend
{
    internal sealed class Server
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _address;
        private readonly string _data;
        private readonly string _storage;
        private readonly string _functionsKey;
        private readonly Helpdesk _helpdesk;
        private readonly Dictionary<string, string> _uploads = new Dictionary<string, string>();

        private sealed class Reply
        {
            public int Status;
            public byte[] Body;
            public string ContentType;
        }

        public Server(string address, string data, string functionsKey)
        {
            _address = address;
            _data = data;
            _storage = Path.Combine(data, "storage");
            _functionsKey = functionsKey;
            _helpdesk = new Helpdesk(Path.Combine(data, "helpdesk"));
            _listener.Prefixes.Add(address);
            _listener.Start();
        }

        public void Run()
        {
            while (_listener.IsListening)
            {
                var context = _listener.GetContext();
                Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            Reply reply;
            var path = context.Request.Url.AbsolutePath.TrimStart('/');
            try
            {
                reply = path.StartsWith("storage/")
                    ? Storage(context.Request, Uri.UnescapeDataString(path.Substring("storage/".Length)))
                    : Function(context.Request, path);
            }
            catch (Exception e)
            {
                reply = Text(400, e.Message);
            }

            Console.WriteLine($"[Backend] {context.Request.HttpMethod} /{path} -> {reply.Status}");
            context.Response.StatusCode = reply.Status;
            context.Response.ContentType = reply.ContentType;
            context.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
            context.Response.Close();
        }

        private static Reply Text(int status, string text) =>
            new Reply { Status = status, Body = Encoding.UTF8.GetBytes(text), ContentType = "text/plain; charset=utf-8" };

        private static Reply Json(JsonNode json) =>
            new Reply { Status = 200, Body = Encoding.UTF8.GetBytes(json.ToJsonString()), ContentType = "application/json" };

        private static Reply Output(JsonNode output) => Json(new JsonObject { ["Output"] = output });

        private Reply Function(HttpListenerRequest request, string function)
        {
            if (request.Headers["x-functions-key"] != _functionsKey) return Text(401, "Unknown functions key");
            if (function == "ping") return Text(200, "");
            // The licence server grants nothing: no key is activated and no device has packs.
            if (function is "activate" or "packs")
                return Output(new JsonObject { ["Success"] = false, ["Message"] = "This licence server grants no licence" });

            var account = SignedIn(request.Headers["x-session-ticket"]);
            if (account == null) return Text(401, "No signed-in account holds this session ticket");
            var playFabId = (string)account["PlayFabId"];
            using var read = new MemoryStream();
            request.InputStream.CopyTo(read);
            var body = read.ToArray();

            switch (function)
            {
                // No table of addresses to countries is kept here: a caller's country is unknown, "XX".
                case "location":
                    return Text(200, "XX");
                case "file":
                    return Json(new JsonObject { ["Batch"] = FileBatch(JsonNode.Parse(body)["data"].AsArray()) });
                case "upload":
                    return Json(new JsonObject { ["Url"] = UploadAddress((string)JsonNode.Parse(body)["remotePath"]) });
                case "add":
                    var signed = new JsonObject();
                    foreach (var key in JsonNode.Parse(body)["keys"].AsArray().Select(k => (string)k).Distinct())
                        signed[key] = StorageAddress(key);
                    return Json(signed);
                case "delete-account":
                    return DeleteAccount(account, JsonNode.Parse(body));
                case "user-new-ticket":
                    return Text(200, _helpdesk.NewTicket(playFabId, JsonNode.Parse(body)));
                case "user-add-message":
                    var (status, text) = _helpdesk.AddMessage(playFabId, JsonNode.Parse(body));
                    return Text(status, text);
                case "user-get-tickets":
                    return Json(_helpdesk.Tickets(playFabId));
                case "olympiad-sync":
                    var info = JsonNode.Parse(body);
                    Write(Path.Combine(_data, "olympiad", Name((string)info["olympiadId"]), playFabId + ".json"), body);
                    return Text(200, "");
                case "llm":
                    return Output(Models.Chat(JsonNode.Parse(body)));
                case "tts":
                    var spoken = new JsonObject();
                    foreach (var phrase in JsonNode.Parse(body)["Requests"].AsArray())
                    {
                        var key = Name((string)phrase["Key"]);
                        Write(Path.Combine(_storage, "Speech", key), Models.Speech((string)phrase["Text"], (double?)phrase["Speed"] ?? 1));
                        spoken[key] = StorageAddress("Speech/" + key);
                    }
                    return Output(spoken);
                case "transcribe":
                    return Output(Models.Transcribe(body));
                default:
                    return Text(404, $"No function {function}");
            }
        }

        // Each asked file that the storage holds and that changed since the caller's copy, with its
        // address and time; a file the storage lacks comes back empty.
        private JsonObject FileBatch(JsonArray asked)
        {
            var batch = new JsonObject();
            foreach (var entry in asked)
            {
                var remotePath = (string)entry["remotePath"];
                var file = StoragePath(remotePath);
                if (!File.Exists(file))
                {
                    batch[remotePath] = new JsonObject { ["Url"] = null, ["LastModified"] = null };
                    continue;
                }

                var lastModified = File.GetLastWriteTimeUtc(file).ToString("o");
                if (lastModified == (string)entry["lastModifiedOnLocal"]) continue;
                batch[remotePath] = new JsonObject { ["Url"] = StorageAddress(remotePath), ["LastModified"] = lastModified };
            }
            return batch;
        }

        // A one-time address that takes a PUT of the file for this key.
        private string UploadAddress(string remotePath)
        {
            StoragePath(remotePath);
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            lock (_uploads)
                _uploads[token] = remotePath;
            return StorageAddress(remotePath) + "?token=" + token;
        }

        private Reply Storage(HttpListenerRequest request, string remotePath)
        {
            var file = StoragePath(remotePath);
            if (request.HttpMethod == "GET")
                return File.Exists(file)
                    ? new Reply { Status = 200, Body = File.ReadAllBytes(file), ContentType = "application/octet-stream" }
                    : Text(404, $"No file {remotePath}");
            if (request.HttpMethod != "PUT") return Text(405, "Only GET and PUT");

            var token = request.QueryString["token"] ?? "";
            lock (_uploads)
            {
                if (!_uploads.TryGetValue(token, out var allowed) || allowed != remotePath)
                    return Text(403, "This address was not given by upload");
                _uploads.Remove(token);
            }
            using var read = new MemoryStream();
            request.InputStream.CopyTo(read);
            Write(file, read.ToArray());
            return Text(200, "");
        }

        // The account goes from the PlayFab stand-in's data (so it can't sign in again) with its entity
        // files, and its helpdesk tickets go too.
        private Reply DeleteAccount(JsonNode account, JsonNode asked)
        {
            var playFabId = (string)account["PlayFabId"];
            var entityId = (string)account["EntityId"];
            if ((string)asked["PlayFabId"] != playFabId || (string)asked["EntityId"] != entityId)
                return Text(403, "The session's account is not the one asked to delete");

            File.Delete(Path.Combine(_data, "accounts", playFabId + ".json"));
            foreach (var folder in new[] { Path.Combine(_data, "files", entityId), Path.Combine(_data, "uploads", entityId) })
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            _helpdesk.Delete(playFabId);
            return Text(200, "");
        }

        // The PlayFab stand-in keeps the session ticket of each account's last sign-in in its record.
        private JsonNode SignedIn(string ticket)
        {
            var accounts = Path.Combine(_data, "accounts");
            if (string.IsNullOrEmpty(ticket) || !Directory.Exists(accounts)) return null;
            return Directory.EnumerateFiles(accounts, "*.json")
                .Select(f => JsonNode.Parse(File.ReadAllText(f)))
                .FirstOrDefault(a => (string)a["SessionTicket"] == ticket);
        }

        private string StoragePath(string remotePath)
        {
            var path = Path.GetFullPath(Path.Combine(_storage, remotePath ?? ""));
            if (!path.StartsWith(_storage + Path.DirectorySeparatorChar))
                throw new ArgumentException($"Not a storage path: {remotePath}");
            return path;
        }

        private string StorageAddress(string remotePath) =>
            _address + "storage/" + string.Join("/", remotePath.Split('/').Select(Uri.EscapeDataString));

        private static string Name(string name)
        {
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.StartsWith("."))
                throw new ArgumentException($"Not a file name: {name}");
            return name;
        }

        private static void Write(string path, byte[] bytes)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
        }
    }
}
