// The backend stand-in's helpdesk (user-new-ticket, user-add-message, user-get-tickets), written from this
// program's callers (079 HelpdeskApi): each account's tickets are kept as a JSON array in
// helpdesk/<PlayFabId>.json, in the form of the caller's TicketDto and MessageDto. Ticket and message ids
// run on across all accounts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace Backend
{
    internal sealed class Helpdesk
    {
        private readonly string _folder;
        private readonly object _gate = new object();

        public Helpdesk(string folder)
        {
            _folder = folder;
        }

        // Answers "ticketId;messageId".
        public string NewTicket(string playFabId, JsonNode asked)
        {
            lock (_gate)
            {
                var tickets = Load(playFabId);
                var message = Message(asked);
                var ticket = new JsonObject
                {
                    ["Id"] = NextId(t => new[] { (int)t["Id"] }),
                    ["Closed"] = false,
                    ["UpdatedAt"] = (string)message["CreatedAt"],
                    ["Subject"] = (string)asked["Subject"],
                    ["SyncHash"] = (string)asked["SyncHash"],
                    ["Messages"] = new JsonArray(message)
                };
                tickets.Add(ticket);
                Save(playFabId, tickets);
                return $"{ticket["Id"]};{message["Id"]}";
            }
        }

        // Answers the message id; a ticket the account doesn't have is 404, a closed one 422.
        public (int, string) AddMessage(string playFabId, JsonNode asked)
        {
            lock (_gate)
            {
                var tickets = Load(playFabId);
                var ticket = tickets.FirstOrDefault(t => (int)t["Id"] == (int)asked["TicketId"]);
                if (ticket == null) return (404, "No such ticket");
                if ((bool)ticket["Closed"]) return (422, "The ticket is closed");
                var message = Message(asked);
                ticket["Messages"].AsArray().Add(message);
                ticket["UpdatedAt"] = (string)message["CreatedAt"];
                Save(playFabId, tickets);
                return (200, message["Id"].ToString());
            }
        }

        public JsonArray Tickets(string playFabId)
        {
            lock (_gate)
                return new JsonArray(Load(playFabId).ToArray());
        }

        public void Delete(string playFabId)
        {
            lock (_gate)
                if (File.Exists(PathOf(playFabId))) File.Delete(PathOf(playFabId));
        }

        // The message as the user sent it, dated by the client's time ("yyyy-MM-dd-HH-mm-ss-fff").
        private JsonObject Message(JsonNode asked)
        {
            var createdAt = DateTime.ParseExact((string)asked["ClientDateTime"], "yyyy-MM-dd-HH-mm-ss-fff", CultureInfo.InvariantCulture);
            return new JsonObject
            {
                ["Id"] = NextId(t => t["Messages"].AsArray().Select(m => (int)m["Id"])),
                ["Text"] = (string)asked["Text"],
                ["Attachment"] = (string)asked["AttachmentS3Key"],
                ["FromUser"] = true,
                ["CreatedAt"] = createdAt.ToString("s", CultureInfo.InvariantCulture),
                ["SyncHash"] = (string)asked["SyncHash"]
            };
        }

        private int NextId(Func<JsonNode, IEnumerable<int>> ids)
        {
            if (!Directory.Exists(_folder)) return 1;
            var all = Directory.EnumerateFiles(_folder, "*.json")
                .SelectMany(f => JsonNode.Parse(File.ReadAllText(f)).AsArray())
                .SelectMany(ids);
            return all.DefaultIfEmpty(0).Max() + 1;
        }

        private string PathOf(string playFabId) => Path.Combine(_folder, playFabId + ".json");

        private List<JsonNode> Load(string playFabId)
        {
            var path = PathOf(playFabId);
            return File.Exists(path)
                ? JsonNode.Parse(File.ReadAllText(path)).AsArray().Select(t => t.DeepClone()).ToList()
                : new List<JsonNode>();
        }

        private void Save(string playFabId, List<JsonNode> tickets)
        {
            Directory.CreateDirectory(_folder);
            File.WriteAllText(PathOf(playFabId), new JsonArray(tickets.Select(t => t.DeepClone()).ToArray()).ToJsonString());
        }
    }
}
