/*
 * Keeps on/off app settings as 0/1 integers in PlayerPrefs under fixed keys; Set saves at once,
 * then notifies listeners for the download and beta-test settings.
 */
using System;
using UnityEngine;

namespace Core.AppConfig
{
    public class AppConfig
    {
        /// <summary>
        /// The last two members share values with LoadingLog and LiteMode, so they read and write
        /// the same keys.
        /// </summary>
        public enum Type
        {
            LiteMode,
            DownloadAllowed,
            LoadingLog,
            BetaTest,
            OfflineMode,
            Mobile,
            DisplayLoadingLog = LoadingLog,
            IS_LITEGRAPHICS = LiteMode
        }

        public event Action<bool> OnDownloadAllowedChanged;
        public event Action<bool> OnBetaTestChanged;

        public bool Get(Type type)
        {
            // Whether this is a mobile build is a fact of the platform, not a stored setting.
            if (type == Type.Mobile) return Application.isMobilePlatform;
            // A missing key reads as 0, so it is false; any stored value other than 1 is also
            // false.
            return PlayerPrefs.GetInt(TypeToString(type), 0) == 1;
        }

        public void Set(Type type, bool val)
        {
            PlayerPrefs.SetInt(TypeToString(type), val ? 1 : 0);
            PlayerPrefs.Save();

            // Listeners hear every write, even an unchanged value. Setting Mobile stores a key
            // that Get never reads.
            switch (type)
            {
                case Type.DownloadAllowed:
                    OnDownloadAllowedChanged?.Invoke(val);
                    break;

                case Type.BetaTest:
                    OnBetaTestChanged?.Invoke(val);
                    break;
            }
        }

        private static string TypeToString(Type type)
        {
            switch (type)
            {
                case Type.LiteMode:
                    return "IsLiteGraphics";
                case Type.DownloadAllowed:
                    return "DOWNLOAD_CONFIRMATION_ALWAYS";
                case Type.LoadingLog:
                    return "SETTINGS_SHOW_LOADING_LOG";
                case Type.BetaTest:
                    return "IsBetaTest";
                case Type.OfflineMode:
                    return "IsOfflineMode";
                case Type.Mobile:
                    return "IsMobile";
            }

            // Reached only for a value outside the enum's members, such as a cast integer.
            throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
    }
}
