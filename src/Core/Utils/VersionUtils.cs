using System;

namespace Core.Utils
{
    /// <summary>
    /// Utility class for handling Unity version strings and conversions
    /// </summary>
    public static class VersionUtils
    {
        /// <summary>
        /// Converts a Unity version string to a System.Version object
        /// Handles Unity version format (e.g., "2022.3.8f1")
        /// </summary>
        /// <param name="version">Unity version string</param>
        /// <returns>System.Version object</returns>
        public static Version ConvertVersion(string version)
        {
            char[] unityVersionIdentifiers = { 'a', 'b', 'f' };
            // The last marker is taken, so only the text after it is read as the phase number and
            // must be digits.
            int identifierLoc = version.LastIndexOfAny(unityVersionIdentifiers);
            
            if (identifierLoc != -1)
            {
                int multiplier = GetBuildVersionMultiplier(version[identifierLoc]);
                int phase = int.Parse(version.Substring(identifierLoc + 1));
                // For example "2022.3.8f1" becomes "2022.3.8.1001" and "2022.3.8b4" becomes
                // "2022.3.8.104", so final builds sort above beta and alpha while the phase number
                // stays below the weight gap.
                version = version.Substring(0, identifierLoc) + "." + (multiplier + phase).ToString();
            }
            
            // A label without a marker is parsed unchanged.
            return Version.Parse(version);
        }

        /// <summary>
        /// Gets the multiplier value for different Unity build types
        /// </summary>
        private static int GetBuildVersionMultiplier(char type)
        {
            int multiplier;
            
            // Weights grow alpha, beta, final.
            switch (type)
            {
                case ('a'):
                    multiplier = 10;
                    break;
                case ('b'):
                    multiplier = 100;
                    break;
                case ('f'):
                    multiplier = 1000;
                    break;
                default:
                    multiplier = 1;
                    break;
            }

            return multiplier;
        }
    }
}
