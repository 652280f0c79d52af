/*
 * Supplies the manikin's norms and scan parameters from the provider's settings book. When the
 * provider is null or its book is absent or empty, it falls back to a hard-coded book, built once.
 */
using Core.Books;
using UnityEngine;

namespace Core.Bluetooth.CodeBase.Managers
{
    /// <summary>
    /// Reads the manikin's norms from the settings book (BraydenSettingsBase). Without a loaded
    /// book the built-in defaults of the book are used.
    /// </summary>
    public class ConfigManager
    {
        private readonly IBrydenSettingsProvider _provider;
        private BraydenSettingsBook _fallback;

        public ConfigManager(IBrydenSettingsProvider provider)
        {
            _provider = provider;
        }

        public BraydenSettingsBook Book
        {
            get
            {
                var book = _provider?.BraydenBook;
                // A book counts as loaded only if it has at least one norm parameter; an empty one
                // also falls back.
                if (book != null && book.BraydenSettingParametersByID.Count > 0)
                {
                    return book;
                }

                // The fallback is built lazily on first need and reused afterwards.
                if (_fallback == null)
                {
                    _fallback = new BraydenSettingsBook();
                    _fallback.InitHardcoded();
                }

                return _fallback;
            }
        }

        public float GetParameterValue(string id)
        {
            if (Book.BraydenSettingParametersByID.TryGetValue(id, out var parameter))
            {
                return parameter.CoefValue;
            }

            // An unknown id logs an error and gives 0, so a missing norm or count reads as 0.
            Debug.LogError($"[{nameof(ConfigManager)}] Unknown manikin parameter: {id}");
            return 0;
        }

        public string GetScanParameterValue(string id)
        {
            // Gives null for an unknown scan id; callers supply their own default.
            return Book.BleScanningParametersByID.TryGetValue(id, out var parameter) ? parameter.ParameterValue : null;
        }
    }
}
