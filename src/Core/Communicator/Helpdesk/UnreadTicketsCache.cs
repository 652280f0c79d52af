using System;
using System.Collections.Generic;
using System.Linq;
using Core.Api.Helpdesk;
using Newtonsoft.Json;
using UnityEngine;

namespace Core.Communicator.Helpdesk
{
    public static class UnreadTicketsCache
    {
        private const string UnreadPlayerPrefsKey = "UNREAD_TICKETS_CACHE";
        private const string NotifyUnreadPlayerPrefsKey = "NOTIFY_UNREAD_TICKETS";

        public static bool ShouldNotify(List<TicketDto> tickets)
        {
            var unread = GetUnreadTickets(tickets);
            if (!unread.Any())
                return false;

            string notifyString = PlayerPrefs.GetString(NotifyUnreadPlayerPrefsKey, "");
            var saved = notifyString.Split("|", StringSplitOptions.None)
                .Where(token => !string.IsNullOrWhiteSpace(token))
                .Select(int.Parse)
                .ToList();
            if (unread.All(u => saved.Contains(u)))
                return false;

            return true;
        }

        public static void DismissNotification(List<TicketDto> tickets)
        {
            var unread = GetUnreadTickets(tickets);
            string saved = string.Join("|", unread);

            PlayerPrefs.SetString(NotifyUnreadPlayerPrefsKey, saved);
            PlayerPrefs.Save();
        }

        public static List<int> GetUnreadTickets(List<TicketDto> tickets)
        {
            var status = GetStatus();

            List<int> res = new();
            foreach (var ticket in tickets)
            {
                var lastMessage = ticket.Messages.Last();
                if (lastMessage.FromUser)
                    continue;

                if (!status.ContainsKey(ticket.Id))
                {
                    res.Add(ticket.Id);
                    continue;
                }

                if (lastMessage.SyncHash != status[ticket.Id])
                {
                    res.Add(ticket.Id);
                    continue;
                }
            }

            return res;
        }

        public static void OnTicketOpen(TicketDto ticket)
        {
            var lastMessage = ticket.Messages.Last();
            if (lastMessage.FromUser)
                return;

            var status = GetStatus();
            status[ticket.Id] = lastMessage.SyncHash;
            SaveStatus(status);
        }

        private static void SaveStatus(Dictionary<int, string> status)
        {
            try
            {
                string serialized = JsonConvert.SerializeObject(status);

                PlayerPrefs.SetString(UnreadPlayerPrefsKey, serialized);
                PlayerPrefs.Save();
            }
            catch (Exception e)
            {
                Debug.LogError($"[{nameof(UnreadTicketsCache)}] Failed to save status: {e.Message}");
                PlayerPrefs.DeleteKey(UnreadPlayerPrefsKey);
                PlayerPrefs.Save();
            }
        }

        private static Dictionary<int, string> GetStatus()
        {
            try
            {
                string db = PlayerPrefs.GetString(UnreadPlayerPrefsKey, "{}");

                return JsonConvert.DeserializeObject<Dictionary<int, string>>(db);
            }
            catch (Exception e)
            {
                Debug.LogError($"[{nameof(UnreadTicketsCache)}] Failed to load status: {e.Message}");
                PlayerPrefs.DeleteKey(UnreadPlayerPrefsKey);
                PlayerPrefs.Save();
                return new Dictionary<int, string>();
            }
        }
    }
}
