using System.Linq;

namespace Core.Common
{
    /// <summary>
    /// Joins path parts with '/', whatever the platform, so that paths also serve as keys and URLs.
    /// </summary>
    public static class UnixPath
    {
        public static string Combine(params string[] parts)
        {
            var result = string.Empty;
            foreach (var part in parts.Where(p => !string.IsNullOrEmpty(p)).Select(p => p.Replace('\\', '/')))
            {
                if (part.StartsWith("/") || result.Length == 0)
                    result = part;
                else
                    result = result.EndsWith("/") ? result + part : result + "/" + part;
            }

            return result;
        }
    }
}
