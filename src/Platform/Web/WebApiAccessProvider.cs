using System;
using System.Collections.Generic;
using Core.Common;
using JetBrains.Annotations;
using UnityEngine;

namespace Platform.Web
{
    /// <summary>
    /// The web build has no sign-in of its own: the page that hosts it passes the backend's
    /// address ("api"), key ("key") and the session ticket ("ticket") in its URL.
    /// </summary>
    [UsedImplicitly]
    public class WebApiAccessProvider : IApiAccessProvider
    {
        private readonly Opt<ApiAccess> _access;

        public WebApiAccessProvider()
        {
            var query = ParseQuery(Application.absoluteURL);
            query.TryGetValue("api", out var endpoint);
            query.TryGetValue("key", out var key);
            query.TryGetValue("ticket", out var ticket);
            if (!string.IsNullOrWhiteSpace(endpoint))
            {
                _access = new ApiAccess(endpoint.EndsWith("/") ? endpoint : endpoint + "/", key, ticket);
            }
        }

        // The page's URL carries the access, so it is known as soon as this is made.
        public bool Ready => true;
        public bool LoggedIn => _access.IsSomeAnd(a => !string.IsNullOrWhiteSpace(a.SessionTicket));
        public Opt<ApiAccess> GetApiAccess() => _access;

        private static Dictionary<string, string> ParseQuery(string url)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var start = url?.IndexOf('?') ?? -1;
            if (start < 0) return result;

            foreach (var pair in url.Substring(start + 1).Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = pair.IndexOf('=');
                if (eq <= 0) continue;
                result[Uri.UnescapeDataString(pair.Substring(0, eq))] = Uri.UnescapeDataString(pair.Substring(eq + 1));
            }

            return result;
        }
    }
}
