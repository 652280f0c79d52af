/*
 * Extension helpers that strip all whitespace and then read comma-separated values from between
 * angle brackets. When the pattern does not match, every returned value is an empty string.
 */
using System.Text.RegularExpressions;

namespace Modules.Type3.Common
{
    public static class Util
    {
        public static (string, string) Get2ValuesFromString(this string s)
        {
            // The groups are greedy, so extra commas stay in the first value: " < a, b, c > "
            // becomes "<a,b,c>" and yields ("a,b", "c").
            Match match = Regex.Match(Regex.Replace(s, @"\s+", ""), @"<(.*),(.*)>");

            var value1 = match.Groups[1].Value;
            var value2 = match.Groups[2].Value;
            return (value1, value2);
        }        
        
        public static (string, string, string) Get3ValuesFromString(this string s)
        {
            Match match = Regex.Match(Regex.Replace(s, @"\s+", ""), @"<(.*),(.*),(.*)>");

            var value1 = match.Groups[1].Value;
            var value2 = match.Groups[2].Value;
            var value3 = match.Groups[3].Value;
            return (value1, value2, value3);
        }
    }
}
