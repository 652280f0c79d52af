using System;
using System.Linq;
using Core.Common;
using Core.Signals;

namespace Core.DeepLinking
{
    /// <summary>
    /// Reads a link "scheme://kind/id[/launch][?mode=learning|selfcheck|exam]" where kind is case,
    /// lesson or cards. A case link with a mode (or "launch") starts the case, otherwise shows it.
    /// </summary>
    public static class DeepLinkParser
    {
        public static Opt<IDeepLinkConfig> Parse(string link)
        {
            if (string.IsNullOrWhiteSpace(link)) return Opt<IDeepLinkConfig>.None();
            // Surrounding whitespace goes first, then any quotes, so the link may arrive quoted.
            var text = link.Trim().Trim('"');
            var schemeEnd = text.IndexOf("://", StringComparison.Ordinal);
            if (schemeEnd < 0) return Opt<IDeepLinkConfig>.None();

            var rest = text.Substring(schemeEnd + 3);
            var query = string.Empty;
            var queryStart = rest.IndexOf('?');
            if (queryStart >= 0)
            {
                query = rest.Substring(queryStart + 1);
                rest = rest.Substring(0, queryStart);
            }

            // Empty segments are dropped, so "case//42" still yields case and 42. Each segment is
            // URL-unescaped.
            var parts = rest.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            if (parts.Length < 2) return Opt<IDeepLinkConfig>.None();

            var kind = parts[0].ToLowerInvariant();
            var id = parts[1];
            // The query's mode wins over the path. A third segment counts as the mode unless it is
            // "launch", so "case/42/self" means selfcheck.
            var mode = QueryValue(query, "mode") ?? (parts.Length > 2 && parts[2].ToLowerInvariant() != "launch" ? parts[2] : null);
            var launch = mode != null || parts.Skip(2).Any(p => p.Equals("launch", StringComparison.OrdinalIgnoreCase));

            switch (kind)
            {
                case "case":
                case "scenario":
                    if (!launch) return new DeepLinkCaseShowConfig(id);
                    // An unrecognised mode gives None rather than the default mode.
                    return ParseCaseMode(mode).Match(
                        m => Opt<IDeepLinkConfig>.Some(new DeepLinkCaseLaunchConfig(id, m)),
                        Opt<IDeepLinkConfig>.None);
                case "lesson":
                case "course":
                    return launch ? new DeepLinkLessonLaunchConfig(id) : new DeepLinkLessonShowConfig(id);
                case "cards":
                case "flashcards":
                    return launch ? new DeepLinkCardsLaunchConfig(id) : new DeepLinkCardsShowConfig(id);
                default:
                    return Opt<IDeepLinkConfig>.None();
            }
        }

        private static Opt<DeepLinkCaseLaunchConfig.CaseMode> ParseCaseMode(string mode)
        {
            // No mode (as with "case/42/launch") means learning.
            switch ((mode ?? "learning").ToLowerInvariant())
            {
                case "learning":
                case "launch":
                    return DeepLinkCaseLaunchConfig.CaseMode.Learning;
                case "selfcheck":
                case "self":
                    return DeepLinkCaseLaunchConfig.CaseMode.Selfcheck;
                case "exam":
                    return DeepLinkCaseLaunchConfig.CaseMode.Exam;
                default:
                    return Opt<DeepLinkCaseLaunchConfig.CaseMode>.None();
            }
        }

        private static string QueryValue(string query, string key)
        {
            foreach (var pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = pair.IndexOf('=');
                var name = eq < 0 ? pair : pair.Substring(0, eq);
                if (name.Equals(key, StringComparison.OrdinalIgnoreCase))
                    return eq < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(eq + 1));
            }

            return null;
        }
    }
}
